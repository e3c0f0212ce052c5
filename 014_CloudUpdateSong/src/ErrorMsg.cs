using System;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// ServerMain only logs Type 0; any other value ends its work loop.
    /// </summary>
    public class ErrorMsg
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 错误类型
        /// 0=记录日志
        /// 1=关闭服务
        /// </summary>
        public int Type { get; set; }
    }
}
