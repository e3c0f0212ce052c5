/*
 * Describes one media file by number, file name, server group id, download path and an int state
 * code; it has no behaviour.
 */
namespace Cloud.ShowModels.local
{
    public class Cloud_PartLoseFile
    {
        public string MediaFile_No { get; set; }

        public string MediaFile_FileName { get; set; }

        public int MediaFile_ServerGroupId { get; set; }

        public string MediaFile_FileDownPath { get; set; }


        public int MediaFile_State { get; set; }

      
    }
}
