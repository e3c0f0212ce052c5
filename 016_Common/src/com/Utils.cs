using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.com
{
    public static class Utils
    {
        /// <summary>
        /// 加密锁号 (USB 加密锁的授权数据; 无加密锁时为空)
        /// </summary>
        public static string DogName = "";

        /// <summary>
        /// 加密锁服务器
        /// </summary>
        public static string DogServer = "";

        /// <summary>
        /// 加密锁授权用户数
        /// </summary>
        public static int MaxUser = 0;

        private static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 当前 Unix 时间戳(秒)
        /// </summary>
        public static long GetUnixTime()
        {
            return (long)(DateTime.UtcNow - UnixStart).TotalSeconds;
        }

        /// <summary>
        /// Unix 时间戳(秒)转本地时间
        /// </summary>
        public static DateTime UnixToDateTime(long time)
        {
            return UnixStart.AddSeconds(time).ToLocalTime();
        }

        /// <summary>
        /// 文件 MD5 (十六进制)
        /// </summary>
        public static string GetFileMD5(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(fs));
            }
        }

        internal static string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// 请求参数
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
