// 替身: 厂商云平台 (EndPoint.* 的 *.aspx 服务, api/open/v1/log.cloud-api.example) 与 Linux 点播盒 API (端口 8888).
// 只回答作业调用的操作, 形状按调用方解析的 JsonResult {code,msg,result:{total,matches}} / JsonT {code,msg,result};
// 回答由数据目录 (data/*.json, data/media) 与调用方写入的状态 (状态目录 state.json) 算出. 不校验签名.
// 用法: mono CloudStandIn.exe [--data DIR] [--state DIR] [--ports 80,8888]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Common.com;

namespace Cloud.StandIn
{
    /// <summary>一次请求: 路径, 查询参数 (UTF-8 解码), 正文</summary>
    public class Req
    {
        public HttpListenerContext Ctx;
        public string Path;
        public NameValueCollection Query;
        public string Body;

        public string Q(string name) { return Query[name] ?? ""; }

        public int I(string name, int def = 0) { return ValidHelper.TryToInt(Query[name], def); }
    }

    public partial class Server
    {
        readonly Catalog C;
        readonly State S;
        readonly Dictionary<string, Func<Req, object>> ops = new Dictionary<string, Func<Req, object>>(StringComparer.OrdinalIgnoreCase);

        public Server(Catalog c, State s)
        {
            C = c;
            S = s;
            Register();
        }

        static void Main(string[] args)
        {
            string Arg(string name, string def)
            {
                int i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : def;
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string data = Arg("--data", Path.Combine(baseDir, "..", "stubs", "CloudStandIn", "data"));
            string state = Arg("--state", Path.Combine(System.IO.Path.GetTempPath(), "cloud-standin"));
            var server = new Server(Catalog.Load(data), State.Load(state));
            var listener = new HttpListener();
            foreach (string port in Arg("--ports", "80,8888").Split(','))
                listener.Prefixes.Add("http://*:" + port.Trim() + "/");
            listener.Start();
            Console.WriteLine("CloudStandIn: data {0}, state {1}, ports {2}", data, state, Arg("--ports", "80,8888"));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => server.Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var r = new Req { Ctx = ctx, Path = ctx.Request.Url.AbsolutePath };
            try
            {
                r.Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query, Encoding.UTF8);
                Console.WriteLine("{0:HH:mm:ss} {1} {2}:{3}{4} op={5}", DateTime.Now, ctx.Request.HttpMethod, ctx.Request.Url.Host, ctx.Request.Url.Port, r.Path, r.Q("op"));
                string file = r.Path.TrimStart('/');
                if (ctx.Request.HttpMethod == "PUT")
                {
                    Upload(r, Uri.UnescapeDataString(file));
                    return;
                }
                using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    r.Body = sr.ReadToEnd();
                if (file.StartsWith("media/", StringComparison.OrdinalIgnoreCase))
                {
                    Media(r, file.Substring(6));
                    return;
                }
                string key = file.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? file.ToLowerInvariant() + "/" + r.Q("op") : "/" + file;
                Func<Req, object> op;
                object result = ops.TryGetValue(key, out op) ? op(r) : null;
                if (result == null)
                    Send(ctx, 404, "text/plain", "no such operation: " + key);
                else if (result is string)
                    Send(ctx, 200, "text/plain; charset=utf-8", (string)result);
                else
                    Send(ctx, 200, "application/json; charset=utf-8", JsonHelper.SerializeObject(result));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error {0}: {1}", r.Path, ex);
                try { Send(ctx, 500, "application/json; charset=utf-8", JsonHelper.SerializeObject(Fail(-99, ex.Message))); }
                catch { }
            }
        }

        static void Send(HttpListenerContext ctx, int status, string type, string text)
        {
            byte[] b = new UTF8Encoding(false).GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        /// <summary>上传 (会员上传与七牛分块上传): PUT 的原始字节存到状态目录 uploads/ 下的同一路径; 带 Content-Range 的块写在其起始位置</summary>
        void Upload(Req r, string name)
        {
            if (name.Contains(".."))
            {
                Send(r.Ctx, 400, "text/plain", "bad path");
                return;
            }
            string path = Path.Combine(Path.GetDirectoryName(S.FilePath), "uploads", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string range = r.Ctx.Request.Headers["Content-Range"] ?? "";
            long from = range.StartsWith("bytes ") ? ValidHelper.TryToLong(range.Substring(6).Split('-')[0], 0) : 0;
            using (var fs = new FileStream(path, from > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            {
                fs.Position = from;
                r.Ctx.Request.InputStream.CopyTo(fs);
            }
            Send(r.Ctx, 200, "application/json; charset=utf-8", JsonHelper.SerializeObject(JT("/" + name)));
        }

        /// <summary>data/media 下的文件: GET/HEAD, ETag 为 MD5, 支持 Range (bytes=a-b, a-, -n)</summary>
        void Media(Req r, string name)
        {
            var res = r.Ctx.Response;
            string path = C.MediaPath(name);
            if (name.Contains("..") || !File.Exists(path))
            {
                Send(r.Ctx, 404, "text/plain", "not found");
                return;
            }
            long len = new FileInfo(path).Length, from = 0, to = len - 1;
            string range = r.Ctx.Request.Headers["Range"];
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes="))
            {
                string[] p = range.Substring(6).Split(',')[0].Split('-');
                if (p[0].Length == 0)
                    from = Math.Max(0, len - ValidHelper.TryToLong(p[1], 0));
                else
                {
                    from = ValidHelper.TryToLong(p[0], 0);
                    if (p[1].Length > 0) to = Math.Min(to, ValidHelper.TryToLong(p[1], to));
                }
                if (from > to)
                {
                    res.AddHeader("Content-Range", "bytes */" + len);
                    Send(r.Ctx, 416, "text/plain", "");
                    return;
                }
                res.StatusCode = 206;
                res.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, len));
            }
            res.ContentType = "application/octet-stream";
            res.AddHeader("Accept-Ranges", "bytes");
            res.AddHeader("ETag", "\"" + C.Md5(name) + "\"");
            res.ContentLength64 = to - from + 1;
            if (r.Ctx.Request.HttpMethod != "HEAD")
            {
                using (var fs = File.OpenRead(path))
                {
                    fs.Seek(from, SeekOrigin.Begin);
                    byte[] buf = new byte[65536];
                    long left = to - from + 1;
                    int n;
                    while (left > 0 && (n = fs.Read(buf, 0, (int)Math.Min(buf.Length, left))) > 0)
                    {
                        res.OutputStream.Write(buf, 0, n);
                        left -= n;
                    }
                }
            }
            res.Close();
        }

        void On(string key, Func<Req, object> f) { ops[key] = f; }

        static Dictionary<string, object> Reply(int code, string msg, object result)
        {
            return new Dictionary<string, object> { { "code", code }, { "msg", msg }, { "result", result } };
        }

        /// <summary>JsonT: {code:1, result}</summary>
        static Dictionary<string, object> JT(object result) { return Reply(1, "", result); }

        static Dictionary<string, object> Fail(int code, string msg) { return Reply(code, msg, null); }

        /// <summary>JsonResult: 全部条目 total, 第 index 页 (从 1 起, size≤0 为全部) 作 matches</summary>
        static Dictionary<string, object> JR<T>(IEnumerable<T> all, int index = 1, int size = 0, int code = 1)
        {
            var list = all.ToList();
            var page = size > 0 ? list.Skip(Math.Max(0, index - 1) * size).Take(size).ToList() : list;
            return Reply(code, "", new Dictionary<string, object> { { "total", list.Count }, { "matches", page } });
        }

        /// <summary>修改状态并存盘</summary>
        T Change<T>(Func<T> f)
        {
            lock (S)
            {
                T t = f();
                S.Save();
                return t;
            }
        }
    }
}
