namespace Cloud.FileTransmit.MLSManage
{
    /// <summary>
    /// MLS 伴唱转码所用 ffmpeg (Thunderffmpeg.exe) 所在目录, 由引擎 (004 KtvManage) 在 MLS 条件满足时设置
    /// </summary>
    public class FfmpegManage
    {
        private static FfmpegManage _int;
        public static FfmpegManage Int
        {
            get
            {
                if (_int == null)
                {
                    _int = new FfmpegManage();
                }
                return _int;
            }
        }

        public string FfmpergClientFile { get; set; }
    }
}
