/*
 * Holds one song's record as settable properties with no logic; nothing here validates or links
 * the values.
 */
namespace Cloud.UpdateSong
{
    public class MusicInfo
    {
        public int MusicId { get; set; }

        public string SongNumber { get; set; }

        public int groupid { get; set; }

        public string name { get; set; }

        public string actor { get; set; }

        public int isreplace { get; set; }

        public string savepath { get; set; }

        public bool Ischangedriver { get; set; }
    }
}
