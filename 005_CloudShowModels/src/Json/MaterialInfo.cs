/*
 * Serializable description of one material file: id, file and display names, save path, version,
 * type, creation date, state and base URL.
 */
using System;

namespace Cloud.ShowModels.Json
{
    [Serializable]
    public class MaterialInfo
    {
        public int id { get; set; }
        public string filename { get; set; }
        public string name { get; set; }
        public string savepath { get; set; }
        public string version { get; set; }
        public int type { get; set; }//1:屏幕闲时;2:机顶盒;3:手动广告;4:机顶盒闲时
        public DateTime cdate { get; set; }
        public int state { get; set; }
        public string baseurl { get; set; }
    }
}
