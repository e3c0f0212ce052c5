/*
 * Serializable pair of integer states, SqlState and RedisState, both starting at 0.
 */
using System;

namespace Cloud.ShowModels.local
{
    [Serializable]
   public class LocalDataState
    {
        public int SqlState{ get; set; }
        public int RedisState { get; set; }
    }
}
