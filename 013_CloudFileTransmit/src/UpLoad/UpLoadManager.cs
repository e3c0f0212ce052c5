namespace Cloud.FileTransmit.UpLoad
{
    /// <summary>
    /// 上传管理: 上传缓冲区大小 (字节), 0 时 UpLoadInfo 用 100K
    /// </summary>
    public class UpLoadManager
    {
        private static readonly UpLoadManager _instance = new UpLoadManager();

        public static UpLoadManager Instance
        {
            get { return _instance; }
        }

        private UpLoadManager() { }

        public int BufferCount { get; set; }
    }
}
