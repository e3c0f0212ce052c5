/*
 * Click tally pairing click_ktvid and click_mediano with a click time and a count.
 */
using System;

namespace Cloud.ShowModels.local
{
    public class MediaClick
    {
        public int click_ktvid { get; set; }
        public DateTime click_times { get; set; }
        public int click_mediano { get; set; }
        public int click_count { get; set; }
    }
}
