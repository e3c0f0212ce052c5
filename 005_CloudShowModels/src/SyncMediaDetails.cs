using System;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 同步媒体详情
    /// </summary>
    public class SyncMediaDetails
    {
        /// <summary>
        /// 媒体名称
        /// </summary>
        public string Media_Name { set; get; }
        /// <summary>
        /// 媒体编号
        /// </summary>
        public string Media_SerialNo { set; get; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string Music_No { set; get; }
        /// <summary>
        /// 媒体版本
        /// </summary>
        public float Music_Version { set; get; }
        /// <summary>
        /// 媒体版本日期
        /// </summary>
        public DateTime Music_VersionDate { set; get; }
        /// <summary>
        /// 当前本地版本
        /// </summary>
        public float LocalVersion { set; get; }
        /// <summary>
        /// 文件操作
        /// </summary>
        public int Operation { set; get; }
        /// <summary>
        /// 是否替换计划
        /// </summary>
        public bool Music_IsReplace { set; get; }
    }
}
