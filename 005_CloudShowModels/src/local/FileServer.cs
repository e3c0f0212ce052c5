/*
 * A plain file-server entry; ismain is an int flag rather than a bool.
 */
namespace Cloud.ShowModels.local
{
    public class FileServer
    {
        public int groupid { get; set; }
        public string ip { get; set; }
        public int ismain { get; set; }
    }
}
