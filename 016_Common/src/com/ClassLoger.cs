using System;
using System.IO;
using System.Text;

namespace Common.com
{
    /// <summary>
    /// 按月分目录的文件日志: LogPath\yyyyM\yyyyMMdd_级别.log
    /// </summary>
    public static class ClassLoger
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 日志级别, 大于0时才写 DEBUG 日志
        /// </summary>
        public static int LogLevel { get; set; }

        /// <summary>
        /// 日志根目录
        /// </summary>
        public static string LogPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"); }
        }

        public static void Info(string logger, params string[] msg)
        {
            Write("INFO", logger, msg);
        }

        public static void DEBUG(string logger, params string[] msg)
        {
            if (LogLevel > 0)
                Write("DEBUG", logger, msg);
        }

        public static void Fail(string logger, params string[] msg)
        {
            Write("FAIL", logger, msg);
        }

        public static void Error(string logger, params string[] msg)
        {
            Write("ERROR", logger, msg);
        }

        public static void Error(string logger, Exception ex)
        {
            Write("ERROR", logger, ex.ToStr());
        }

        public static void Error(string logger, string msg, Exception ex)
        {
            Write("ERROR", logger, msg, ex.ToStr());
        }

        private static void Write(string level, string logger, params string[] msg)
        {
            try
            {
                DateTime now = DateTime.Now;
                string dir = Path.Combine(LogPath, now.Year.ToString() + now.Month.ToString());
                StringBuilder sb = new StringBuilder();
                sb.Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" [").Append(level).Append("] ").Append(logger);
                if (msg != null)
                {
                    foreach (string m in msg)
                        sb.Append(" | ").Append(m);
                }
                sb.AppendLine();
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + "_" + level + ".log"), sb.ToString(), Encoding.UTF8);
                }
            }
            catch
            {
            }
        }
    }

    public static class ComLoggerName
    {
        public const string CloudClient = "CloudClient";
    }
}
