using System;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 机顶盒型号类
    /// </summary>
    [Serializable]
    public class StbType
    {
        /// <summary>
        /// '机顶盒型号表id'
        /// </summary>
        public int typeid { get; set; }
        /// <summary>
        /// 机顶盒型号
        /// </summary>
        public string typename { get; set; }

        /// <summary>
        /// 是否高清安卓机顶盒型号
        /// </summary>
        public int ish265 { get; set; }

        /// <summary>
        /// 是否能同步mp3
        /// </summary>
        public int isdownmp3 { get; set; }
    }
}
