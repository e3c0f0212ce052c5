using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cloud.Nginx;
using Xunit;

namespace Cloud.Tests.Nginx
{
    /// <summary>
    /// 在自己的 AppDomain 中运行 nginx.exe 的请求处理: iniAns 与 404 页按 BaseDirectory + 文件名 找文件,
    /// 测试宿主给的 BaseDirectory 不以分隔符结尾 (httpsrv.ini / MIME.ini 随工程引用复制到测试程序目录)
    /// </summary>
    public class NginxHost : MarshalByRefObject
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public string Start(string wwwroot)
        {
            RequestProcessor.aSrvInfo = new SrvInfo { wwwroot = wwwroot };
            listener.Start();
            return listener.LocalEndpoint.ToString();
        }

        /// <summary>如 Program 的监听循环: 一个 ClientSocketThread 线程接下一个连接</summary>
        public void AcceptOne()
        {
            new Thread(new ClientSocketThread { tcpl = listener }.HandleThread) { Name = "t", IsBackground = true }.Start();
        }
    }

    public class NginxTests
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "nginx-test-" + Guid.NewGuid().ToString("N"));
        static readonly NginxHost Host;
        static readonly string EndPoint;

        static NginxTests()
        {
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            File.WriteAllText(Path.Combine(Root, "www", "8001234.mpg"), "hello ktv song");
            File.WriteAllText(Path.Combine(Root, "www", "wrong.html"), "wrong request page");
            File.WriteAllText(Path.Combine(Root, "secret.txt"), "secret");
            File.WriteAllText(Path.Combine(Root, "www", "hello.cgi"), "#!/bin/sh\necho \"cgi says $1\"\n");
            Process.Start("chmod", "+x " + Path.Combine(Root, "www", "hello.cgi")).WaitForExit();
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar };
            AppDomain domain = AppDomain.CreateDomain("nginx", null, setup);
            Host = (NginxHost)domain.CreateInstanceAndUnwrap(typeof(NginxHost).Assembly.FullName, typeof(NginxHost).FullName);
            EndPoint = Host.Start(Path.Combine(Root, "www"));
        }

        /// <summary>一次连接上依次发出请求, 每个回应按 Content-Length 读完</summary>
        static string[] Exchange(params string[] requests)
        {
            Host.AcceptOne();
            string[] replies = new string[requests.Length];
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, int.Parse(EndPoint.Split(':')[1]));
                client.ReceiveTimeout = 10000;
                NetworkStream ns = client.GetStream();
                for (int i = 0; i < requests.Length; i++)
                {
                    byte[] req = Encoding.ASCII.GetBytes(requests[i] + "\r\n\r\n");
                    ns.Write(req, 0, req.Length);
                    StringBuilder head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)ns.ReadByte());
                    string h = head.ToString();
                    int at = h.IndexOf("Content-Length: ") + 16;
                    byte[] body = new byte[int.Parse(h.Substring(at, h.IndexOf("\r\n", at) - at))];
                    for (int n = 0; n < body.Length; )
                        n += ns.Read(body, n, body.Length - n);
                    replies[i] = h + Encoding.UTF8.GetString(body);
                }
            }
            return replies;
        }

        [Fact]
        public void Get_returns_the_file_and_keep_alive_serves_a_range_on_the_same_connection()
        {
            string[] r = Exchange("GET /8001234.mpg HTTP/1.1\r\nConnection: Keep-Alive",
                                  "GET /8001234.mpg HTTP/1.1\r\nRange: bytes=6-8");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", r[0]);
            Assert.Contains("Content-Type: video/mpeg\r\n", r[0]);
            Assert.EndsWith("\r\n\r\nhello ktv song", r[0]);
            Assert.StartsWith("HTTP/1.1 206 Partial Content\r\n", r[1]);
            Assert.Contains("Content-Range: Bytes 6-8/14\r\n", r[1]);
            Assert.EndsWith("\r\n\r\nktv", r[1]);
        }

        /// <summary>Range 的终点超过文件: 发出文件余下的部分, 然后关闭连接 (不在读不到数据时空转)</summary>
        [Fact]
        public void Range_past_the_end_sends_the_rest_of_the_file_and_closes()
        {
            Host.AcceptOne();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, int.Parse(EndPoint.Split(':')[1]));
                client.ReceiveTimeout = 10000;
                NetworkStream ns = client.GetStream();
                byte[] req = Encoding.ASCII.GetBytes("GET /8001234.mpg HTTP/1.1\r\nRange: bytes=6-100\r\n\r\n");
                ns.Write(req, 0, req.Length);
                Assert.EndsWith("\r\n\r\nktv song", new StreamReader(ns, Encoding.ASCII).ReadToEnd());
            }
        }

        [Fact]
        public void Missing_file_returns_the_404_page()
        {
            string r = Exchange("GET /nosuch.mp4 HTTP/1.1")[0];
            Assert.StartsWith("HTTP/1.0 404 Not Found\r\n", r);
            Assert.EndsWith(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "index.html")), r);
        }

        [Fact]
        public void Dot_dot_path_gets_the_wrong_request_page_not_the_file()
        {
            string r = Exchange("GET /../secret.txt HTTP/1.1")[0];
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", r);
            Assert.EndsWith("\r\n\r\nwrong request page", r);
        }

        [Fact]
        public void Encoded_dot_dot_is_redirected_to_the_wrong_request_page()
        {
            string r = Exchange("GET /%2e%2e/secret.txt HTTP/1.1")[0];
            Assert.StartsWith("HTTP/1.1 302 Found\r\n", r);
            Assert.Contains("Location: http://" + EndPoint + "/wrong.html\r\n", r);
            Assert.EndsWith("\r\n\r\nwrong request page", r);
        }

        [Fact]
        public void Cgi_script_in_the_folder_answers_its_output()
        {
            string r = Exchange("GET /hello.cgi?x=1 HTTP/1.1")[0];
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", r);
            Assert.Contains("Content-Type: text/html\r\n", r);
            Assert.EndsWith("\r\n\r\ncgi says x=1\n", r);
        }
    }
}
