/*
 * A plain download record: musicid is an int while musicno is a string, alongside name, actor,
 * save path and version text.
 */
namespace Cloud.ShowModels.local
{
    public class DownInfo
    {
        public int id { get; set; }
        public int musicid { get; set; }
        public string musicno { get; set; }
        public string name { get; set; }
        public string actor { get; set; }
        public string savepath { get; set; }
        public string version { get; set; }

    }
}
