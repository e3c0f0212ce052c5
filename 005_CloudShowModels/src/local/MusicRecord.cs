/*
 * Serializable record of a song number with its id, state, save path and group id.
 */
using System;

namespace Cloud.ShowModels.local
{
    [Serializable]
    public class MusicRecord
    {
        public int R_Id { get; set; }

        public string R_No { get; set; }

        public int R_State { get; set; }

        public string R_MusicSavePath { get; set; }

        public int R_GroupId { get; set; }
    }
}
