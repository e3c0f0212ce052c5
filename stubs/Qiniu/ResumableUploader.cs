// 替身 (stand-in): 代替七牛 C# SDK 的厂商改版 (Qiniu.IO.ResumableUploader.UploadFile_Muisc, 不在 NuGet).
// 把文件按块 (ChunkUnit × 128KB) HTTP PUT 到 <上传主机>/<saveKey>, 每块带
// "Content-Range: bytes a-b/总长" 与 "Authorization: UpToken <token>"; 已传字节数记在 recordFile, 重试时接着传.
// 上传主机取 appSettings "QiniuUpHost", 缺省 http://upload.cloud-api.example (云端替身服务器).
// RefCode 为最后一块的 HTTP 状态码; 连不上服务器时为 -1.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using Qiniu.Http;
using Qiniu.IO.Model;

namespace Qiniu.Http
{
    public class HttpResult
    {
        public int RefCode { get; set; }
    }
}

namespace Qiniu.IO.Model
{
    public enum ChunkUnit
    {
        U1024K = 8
    }
}

namespace Qiniu.IO
{
    public class ResumableUploader
    {
        private readonly int chunkSize;

        public ResumableUploader(bool uploadFromCdn, ChunkUnit chunkUnit)
        {
            chunkSize = (int)chunkUnit * 128 * 1024;
        }

        public HttpResult UploadFile_Muisc(string localFile, string saveKey, string token, string recordFile, int maxTries)
        {
            string host = ConfigurationManager.AppSettings["QiniuUpHost"] ?? "http://upload.cloud-api.example";
            string url = host.TrimEnd('/') + "/" + Uri.EscapeDataString(saveKey);
            HttpResult result = new HttpResult { RefCode = -1 };
            using (FileStream fs = File.OpenRead(localFile))
            {
                long offset = 0;
                if (File.Exists(recordFile))
                    long.TryParse(File.ReadAllText(recordFile).Trim(), out offset);
                if (offset < 0 || offset > fs.Length)
                    offset = 0;
                byte[] buffer = new byte[chunkSize];
                do
                {
                    fs.Position = offset;
                    int n = fs.Read(buffer, 0, (int)Math.Min(chunkSize, fs.Length - offset));
                    result.RefCode = -1;
                    for (int tries = 0; tries < Math.Max(1, maxTries) && !IsOk(result.RefCode); tries++)
                        result.RefCode = Put(url, token, buffer, n, offset, fs.Length);
                    if (!IsOk(result.RefCode))
                        return result;
                    offset += n;
                    File.WriteAllText(recordFile, offset.ToString());
                } while (offset < fs.Length);
            }
            File.Delete(recordFile);
            return result;
        }

        private static bool IsOk(int code)
        {
            return code >= 200 && code < 300;
        }

        private static int Put(string url, string token, byte[] data, int count, long offset, long total)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "PUT";
                req.Timeout = 30000;
                req.Headers["Authorization"] = "UpToken " + token;
                req.Headers["Content-Range"] = total == 0 ? "bytes */0"
                    : string.Format("bytes {0}-{1}/{2}", offset, offset + count - 1, total);
                req.ContentLength = count;
                using (Stream s = req.GetRequestStream())
                    s.Write(data, 0, count);
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    return (int)res.StatusCode;
            }
            catch (WebException ex)
            {
                HttpWebResponse res = ex.Response as HttpWebResponse;
                return res != null ? (int)res.StatusCode : -1;
            }
        }
    }
}
