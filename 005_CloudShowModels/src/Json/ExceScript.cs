/*
 * Serializable record pairing a script string with its id and state.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class ExceScript
    {
        public int id { get; set; }
        public string script { get; set; }
        public int state { get; set; }
    }
}
