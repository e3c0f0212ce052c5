using System;

namespace Cloud.ShowModels.Json
{
    /// <summary>
    /// Music_No is text here but an int in AnsyMusic and Music. An unset Music_State is 0, which is
    /// neither of the documented values.
    /// </summary>
    [Serializable]
    public class MusicLink
    {
        /// <summary>
        /// 歌曲编码
        /// </summary>
        public string Music_No { get; set; }

        /// <summary>
        /// 资源类型.
        /// </summary>
        public int Music_Type { get; set; }

        /// <summary>
        /// 资源链接.
        /// </summary>
        public string Music_Link { get; set; }

        /// <summary>
        /// 资源版本.
        /// </summary>
        public double Music_Version { get; set; }

        /// <summary>
        /// 授权日期.
        /// </summary>
        public string Music_Date { get; set; }

        /// <summary>
        /// 状态：1 有效， 2 无效
        /// </summary>
        public int Music_State { get; set; }

        /// <summary>
        /// 资源路径
        /// </summary>
        public string Music_Path { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long Music_Size { get; set; }

        /// <summary>
        /// 编码格式
        /// </summary>
        public string Coding_Standard { get; set; }

        /// <summary>
        /// 种子链接
        /// </summary>
        public string SeedUrl { get; set; }

        /// <summary>
        /// 链接类型
        /// </summary>
        public int Url_Type { get; set; }

        /// <summary>
        /// Kept as given; nothing here checks its length or case.
        /// </summary>
        public string Music_md5 { get; set; }
    }
}
