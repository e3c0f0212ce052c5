using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;

namespace Cloud.Foundations
{
    public static class Common
    {
        /// <summary>
        /// 客户端当前版本
        /// </summary>
        public static string CurrentVersion { get; set; }

        /// <summary>
        /// 剩余空间最大的驱动器 (默认下载目录)
        /// </summary>
        public static string GetMaxDriver()
        {
            DriveInfo best = DriveInfo.GetDrives()
                .Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                .OrderByDescending(d => d.AvailableFreeSpace)
                .FirstOrDefault();
            return best == null ? AppDomain.CurrentDomain.BaseDirectory : best.Name;
        }

        /// <summary>
        /// 下载验证码图片, key 为服务端在响应头 ValidKey 中给出的验证码标识
        /// </summary>
        public static Image DownPic(string url, out string key)
        {
            key = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream rs = response.GetResponseStream())
                {
                    key = response.Headers["ValidKey"] ?? "";
                    MemoryStream ms = new MemoryStream();
                    rs.CopyTo(ms);
                    ms.Position = 0;
                    return Image.FromStream(ms);
                }
            }
            catch
            {
                return null;
            }
        }
    }

    public static class MemoryUser
    {
        /// <summary>
        /// 安装目录 (以目录分隔符结尾)
        /// </summary>
        public static string FilePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
