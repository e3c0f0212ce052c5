namespace Cloud.UpdateSong
{
    /// <summary>
    /// Settings holder only; StartTime and EndTime are plain ints with no range checked here.
    /// </summary>
    public class CloudSetting
    {
        /// <summary>
        /// 压歌服务地址
        /// </summary>
        public string AppAddress { get; set; }

        /// <summary>
        /// 下载计划任务开始时间
        /// </summary>
        public int StartTime { get; set; }

        /// <summary>
        /// 下载计划任务结束时间
        /// </summary>
        public int EndTime { get; set; }

        /// <summary>
        /// 资源路径
        /// </summary>
        public string ServerPath { get; set; }
    }
}
