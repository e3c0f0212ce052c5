/*
 * Registers one media file with its id, number, display name, file name, registration time and
 * group id.
 */
using System;

namespace Cloud.ShowModels.local
{
    public class MediaFiles
    {
        public int MediaID { get; set; }

        public int MediaNo { get; set; }

        public string MediaName { get; set; }

        public string MediaFileName { get; set; }

        public DateTime MediaFiles_RegisterTime { get; set; }

        public int GroupId { get; set; }
    }
}
