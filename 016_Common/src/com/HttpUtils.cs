using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Common.com
{
    /// <summary>
    /// HttpWebRequest 封装: 返回响应正文, 出错返回 null
    /// </summary>
    public class HttpUtils
    {
        private static readonly HttpUtils ins = new HttpUtils();

        public static HttpUtils Ins
        {
            get { return ins; }
        }

        private string userAgent = "CloudClient";
        private string sign = "";

        public void InitHttpUtils(string userAgent, string sign)
        {
            this.userAgent = userAgent;
            this.sign = sign;
        }

        public string GET(string url, int timeout = 5000, CookieContainer cookie = null)
        {
            try
            {
                HttpWebRequest request = Create(url, "GET", timeout, cookie);
                return Read(request);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("HttpUtils.GET", url, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// GET url?param
        /// </summary>
        public string GET(string url, string param, int timeout = 5000, CookieContainer cookie = null)
        {
            return GET(Join(url, param), timeout, cookie);
        }

        public string POST(string url, string data, int timeout = 5000, CookieContainer cookie = null)
        {
            return POST(url, Encoding.UTF8.GetBytes(data ?? ""), timeout, cookie);
        }

        public string POST(string url, byte[] data, int timeout = 5000, CookieContainer cookie = null)
        {
            try
            {
                HttpWebRequest request = Create(url, "POST", timeout, cookie);
                request.ContentType = "application/x-www-form-urlencoded";
                data = data ?? new byte[0];
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
                return Read(request);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("HttpUtils.POST", url, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// POST 正文到 url?param
        /// </summary>
        public string POST(string url, string param, byte[] data, int timeout = 5000, CookieContainer cookie = null)
        {
            return POST(Join(url, param), data, timeout, cookie);
        }

        /// <summary>
        /// 下载文件到 savePath (先写临时文件, 完成后改名)
        /// </summary>
        public bool DownFile(string url, string savePath, bool showProgress = false)
        {
            string tmp = savePath + ".tmp";
            try
            {
                string dir = Path.GetDirectoryName(savePath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                HttpWebRequest request = Create(url, "GET", 60000, null);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream rs = response.GetResponseStream())
                using (FileStream fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                {
                    rs.CopyTo(fs);
                }
                if (File.Exists(savePath))
                    File.Delete(savePath);
                File.Move(tmp, savePath);
                return true;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("HttpUtils.DownFile", url, ex.Message);
                try { File.Delete(tmp); }
                catch { }
                return false;
            }
        }

        public string UrlEncode(string str)
        {
            return Uri.EscapeDataString(str ?? "");
        }

        /// <summary>
        /// 参数串 k=v&amp;... 加签名 sign (按参数名排序后连同 key 取 MD5)
        /// </summary>
        public string ParamSign(List<Parameter> paras, string key = "")
        {
            var sorted = paras.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
            string raw = string.Join("&", sorted.Select(p => p.Name + "=" + p.Value.ToStr()));
            string query = string.Join("&", sorted.Select(p => p.Name + "=" + UrlEncode(p.Value.ToStr())));
            using (MD5 md5 = MD5.Create())
            {
                string signature = Utils.ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(raw + (key ?? ""))));
                return query + "&sign=" + signature;
            }
        }

        private static string Join(string url, string param)
        {
            if (string.IsNullOrEmpty(param))
                return url;
            return url + (url.Contains("?") ? "&" : "?") + param;
        }

        private HttpWebRequest Create(string url, string method, int timeout, CookieContainer cookie)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.UserAgent = userAgent;
            if (cookie != null)
                request.CookieContainer = cookie;
            return request;
        }

        private static string Read(HttpWebRequest request)
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
