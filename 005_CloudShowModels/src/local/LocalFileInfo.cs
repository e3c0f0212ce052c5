/*
 * A plain local-file record with an int Id, a string No, a file name, a group id and a download
 * count.
 */
namespace Cloud.ShowModels.local
{
    public class LocalFileInfo
    {
        public int Id { get; set; }

        public string No 
        {
            get;

            set;
        }

        public string FileName { get; set; }

        public int GroupId { get; set; }


        public int DownCount { get; set; }

      
    }
}
