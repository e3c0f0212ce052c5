/*
 * Describes one deletable media file: a numeric song id, a string song number, an int file type
 * code and the file name.
 */
namespace Cloud.ShowModels.local
{
    public class CanDelete
    {
        public int MusicId { get; set; }

        public string MusicNo { get; set; }

        public int FileType { get; set; }

        public string FileName { get; set; }

        
    }
}
