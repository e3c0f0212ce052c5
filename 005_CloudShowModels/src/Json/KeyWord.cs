using System;

namespace Cloud.ShowModels.Json
{
    /// <summary>
    /// 应用关键词类型
    /// </summary>
    [Serializable]
    public class KeyWord
    {
        /// <summary>
        /// 男/女/me
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 简拼
        /// </summary>
        public string jianpin { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 搜索总量
        /// </summary>
        public int dcount { get; set; }

        /// <summary>
        /// 0,普通SEARCH1关键词;1语种;2歌星;3歌名;4搜索;9推荐
        /// </summary>
        public int type { get; set; }
    }
}
