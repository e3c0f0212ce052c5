namespace Cloud.UpdateSong
{
    /// <summary>
    /// 视频源服务器信息
    /// </summary>
    public class VideoServer
    {
        /// <summary>
        /// 服务器IP
        /// </summary>
        public string VideoIP { get; set; }

        /// <summary>
        /// 分组ID
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// 是否主源视频
        /// </summary>
        public int IsMain { get; set; }
    }


}
