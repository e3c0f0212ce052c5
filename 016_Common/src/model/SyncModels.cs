namespace Common.model
{
    /// <summary>
    /// 服务器上文件的信息
    /// </summary>
    public class remotefileinfo
    {
        public long length { get; set; }
    }

    /// <summary>
    /// 同步结果, code 为 1 表示成功
    /// </summary>
    public class sync_res
    {
        public int code { get; set; }

        public string msg { get; set; }
    }
}
