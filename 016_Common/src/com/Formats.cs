using System;

namespace Common.com
{
    /// <summary>
    /// 字节数格式化, 如 1.5 MB
    /// </summary>
    public static class ByteFormat
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public static string ToString(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " B" : size.ToString("0.##") + " " + Units[unit];
        }
    }

    /// <summary>
    /// 歌名按语种转换; 语种表不在本系统内, 原样返回
    /// </summary>
    public static class EncodingConvert
    {
        public static string Convert(string text, string languageType)
        {
            return text;
        }
    }

    public enum EDataBaseType
    {
        SqlServer = 1,
        MySql = 2
    }

    public enum Operation
    {
        Null = 0,
        Update = 1,
        Add = 2,
        DownLoad = 3
    }

    public static class EnumExtensions
    {
        public static int AsInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// 会话消息框; 服务进程无桌面, 消息写入日志
    /// </summary>
    public static class Interop
    {
        public static void ShowMessageBox(string message, string title, int style, int timeout, bool wait)
        {
            ClassLoger.Info(title, message);
        }
    }
}
