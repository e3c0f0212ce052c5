using System;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// Data holder only; Version and Date stay strings, with no format checked or parsed here.
    /// </summary>
    public class MaterialInfo
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 保存路径
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// 文件版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 时间日期
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public int FileType { get; set; }

        public int ID { get; set; }
    }
}
