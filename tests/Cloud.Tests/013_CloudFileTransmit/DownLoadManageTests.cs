using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.EmuleDownLoad;
using Xunit;

namespace Cloud.Tests.FileTransmit
{
    /// <summary>
    /// eMule 引擎 (stubs 的替身) 经 DownLoadManage 下载本机 HttpListener 上的歌曲.
    /// 服务器先发前一半, 之后等 gate 才发余下的; 带 Range 的请求发余下部分 (206).
    /// </summary>
    public class DownLoadManageTests : IDisposable
    {
        readonly HttpListener server = new HttpListener();
        readonly string prefix;
        readonly string dir = Path.Combine(Path.GetTempPath(), "ft-test-" + Guid.NewGuid().ToString("N"));
        readonly byte[] song = new byte[600 * 1024];
        readonly ManualResetEventSlim gate = new ManualResetEventSlim();
        string range;

        public DownLoadManageTests()
        {
            new Random(12).NextBytes(song);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server.Prefixes.Add(prefix);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            DownLoadManage.Instance.AppType = 1;
            DownLoadManage.Instance.InitDownEngine(DownLoadEngine.FlashDown);
        }

        void Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext c;
                try { c = server.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(c));
            }
        }

        void Answer(HttpListenerContext c)
        {
            try
            {
                if (c.Request.Url.AbsolutePath != "/ab12.mpg")
                    c.Response.StatusCode = 404;
                else if (c.Request.HttpMethod == "GET" && c.Request.Headers["Range"] != null)
                {
                    range = c.Request.Headers["Range"];
                    int from = int.Parse(range.Substring(6).TrimEnd('-'));
                    gate.Set();
                    c.Response.StatusCode = 206;
                    c.Response.Headers["Content-Range"] = string.Format("bytes {0}-{1}/{2}", from, song.Length - 1, song.Length);
                    c.Response.ContentLength64 = song.Length - from;
                    c.Response.OutputStream.Write(song, from, song.Length - from);
                }
                else if (c.Request.HttpMethod == "GET")
                {
                    c.Response.ContentLength64 = song.Length;
                    c.Response.OutputStream.Write(song, 0, song.Length / 2);
                    c.Response.OutputStream.Flush();
                    gate.Wait(60000);
                    c.Response.OutputStream.Write(song, song.Length / 2, song.Length - song.Length / 2);
                }
                c.Response.Close();
            }
            catch (Exception) { }
        }

        static void WaitFor(Func<bool> ok, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !ok(); i++)
                Thread.Sleep(100);
        }

        DownLoaderAbs Add(string name, int id)
        {
            var info = new MusicDownLoadInfo { MusicNo = name, MusicID = id, FileType = "1", MusicSize = song.Length };
            return DownLoadManage.Instance.AddTask(dir, prefix + name, info, -1, 1);
        }

        [Fact]
        public void SongDownloadsPausesAndResumesFromPartFile()
        {
            DownLoadManage m = DownLoadManage.Instance;
            DownLoaderAbs dl = Add("ab12.mpg", 12);
            var done = new ManualResetEventSlim();
            DownLoadHandler h = (s, a) => { if (a == dl) done.Set(); };
            m.OnDownComplete += h;
            try
            {
                Assert.Equal(1, m.ContinueTask(dl));
                string file = Path.Combine(dir, "ab12.mpg");
                WaitFor(() => dl.RecSize == (ulong)song.Length / 2, 20);
                Assert.Equal(EmuleResult.OPERATION_SUCCESS, m.PauseTask(dl));
                Assert.Equal("暂停", dl.ShowStatus);

                Assert.Equal(1, m.ContinueTask(dl));
                Assert.True(done.Wait(30000));
                Assert.Equal("bytes=" + song.Length / 2 + "-", range);
                Assert.Equal(song, File.ReadAllBytes(file));
                Assert.DoesNotContain(dl, m.DownList);
            }
            finally
            {
                m.OnDownComplete -= h;
            }
        }

        /// <summary>释放下载对象 (客户端退出时 DownLoadManage 逐个释放) 也停下引擎里的任务</summary>
        [Fact]
        public void DisposeStopsTheEngineTask()
        {
            DownLoadManage m = DownLoadManage.Instance;
            DownLoaderAbs dl = Add("ab12.mpg", 14);
            try
            {
                Assert.Equal(1, m.ContinueTask(dl));
                WaitFor(() => dl.RecSize == (ulong)song.Length / 2, 20);
                dl.Dispose();
                EPartFileStatus status = EPartFileStatus.PS_EMPTY;
                ulong size = 0, received = 0;
                Assert.Equal(EmuleResult.OPERATION_SUCCESS, EmuleDownHelper.GetTaskInfo((uint)dl.TaskId, ref status, ref size, ref received));
                Assert.Equal(EPartFileStatus.PS_PAUSED, status);
            }
            finally
            {
                m.DeleteDown(dl, 1);
            }
        }

        /// <summary>引擎对 404 保持"连接中", 加载器查链接后报失效, Url 清空; 删除任务去掉残片</summary>
        [Fact]
        public void DeadLinkIsReportedFailedAndDeleteRemovesPartFiles()
        {
            DownLoadManage m = DownLoadManage.Instance;
            DownLoaderAbs dl = Add("gone.mpg", 13);
            var failed = new ManualResetEventSlim();
            DownLoadHandler h = (s, a) => { if (a == dl) failed.Set(); };
            m.OnDownFaild += h;
            try
            {
                Assert.Equal(1, m.ContinueTask(dl));
                Assert.True(failed.Wait(20000));
                Assert.Equal("", dl.Url);
                m.DeleteDown(dl, 1);
                Assert.False(File.Exists(Path.Combine(dir, "gone.mpg.part.met")));
                Assert.DoesNotContain(dl, m.DownList);
            }
            finally
            {
                m.OnDownFaild -= h;
            }
        }

        public void Dispose()
        {
            gate.Set();
            server.Close();
            try { Directory.Delete(dir, true); }
            catch (Exception) { }
        }
    }
}
