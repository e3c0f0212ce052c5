// 替身 (stand-in): 代替 eMule 下载引擎的原生包装 EmuleDownHelper (原 DLL 不在本仓库).
// 只有 013 调用的成员; 做真实的 HTTP 下载: 带 Range 续传写入 "<文件>.part",
// 下载地址记在 "<文件>.part.met", 完成后改名为最终文件名. 速度单位 KB/s, 0 不限速.
// 状态: 连接中/HTTP 出错重试 PS_READY, 下载中 PS_EMPTY, 完成 PS_COMPLETE, 出错 PS_ERROR, 暂停 PS_PAUSED.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Cloud.FileTransmit.EmuleDownLoad
{
    public static class EmuleDownHelper
    {
        private class PartTask
        {
            public uint Id;
            public string Url;
            public string FilePath;
            public volatile EPartFileStatus Status = EPartFileStatus.PS_PAUSED;
            public ulong Size;
            public ulong Received;
            public volatile bool Run;
            public int Gen;
            public Thread Worker;
            public HttpWebRequest Request;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<uint, PartTask> tasks = new Dictionary<uint, PartTask>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double nextFree;
        private static uint rateKB;
        private static uint bufferKB = 2048;

        public static void StarteMule()
        {
            // 同一服务器上同时下载多首歌, 放开 .NET 默认每主机 2 个连接的限制
            ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, 1000);
        }

        /// <summary>退出引擎: 停下全部任务</summary>
        public static void ExiteMule()
        {
            List<PartTask> all;
            lock (sync)
                all = tasks.Values.ToList();
            foreach (PartTask t in all)
                Halt(t);
        }

        public static void SetDownloadBuffer(uint kb) { bufferKB = kb; }

        public static void SetDownloadRate(uint kbPerSecond) { rateKB = kbPerSecond; }

        public static void GetTaskCount(ref uint running, ref uint queued)
        {
            lock (sync)
            {
                running = (uint)tasks.Values.Count(t => t.Run);
                queued = (uint)tasks.Values.Count(t => t.Status == EPartFileStatus.PS_PAUSED);
            }
        }

        public static bool CreateTask(string url, string savePath, ref uint taskId, bool startNow)
        {
            try
            {
                string path = Path.Combine(savePath, Path.GetFileName(new Uri(url).LocalPath));
                Directory.CreateDirectory(savePath);
                File.WriteAllText(path + ".part.met", url);
                taskId = Add(url, path, startNow);
                return taskId != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>0 成功; 没有 .part.met (地址) 时 1</summary>
        public static int ContinueTaskFromPartFile(string finalPath, ref uint taskId, bool startNow)
        {
            try
            {
                string url = File.ReadAllText(finalPath + ".part.met").Trim();
                taskId = Add(url, finalPath, startNow);
                return taskId != 0 ? 0 : 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public static EmuleResult GetTaskInfo(uint id, ref EPartFileStatus status, ref ulong size, ref ulong received)
        {
            lock (sync)
            {
                PartTask t;
                if (!tasks.TryGetValue(id, out t))
                    return EmuleResult.TASKID_ERROR;
                status = t.Status;
                size = t.Size;
                received = t.Received;
                return EmuleResult.OPERATION_SUCCESS;
            }
        }

        public static EmuleResult PauseTask(uint id)
        {
            PartTask t = Find(id);
            if (t == null)
                return EmuleResult.TASKID_ERROR;
            Halt(t);
            return EmuleResult.OPERATION_SUCCESS;
        }

        public static EmuleResult StopTask(uint id)
        {
            return PauseTask(id);
        }

        public static EmuleResult ResumeTask(uint id)
        {
            PartTask t = Find(id);
            if (t == null)
                return EmuleResult.TASKID_ERROR;
            Start(t);
            return EmuleResult.OPERATION_SUCCESS;
        }

        public static EmuleResult DeleteTask(uint id, bool deletePartFiles)
        {
            PartTask t = Find(id);
            if (t == null)
                return EmuleResult.TASKID_ERROR;
            Halt(t);
            lock (sync)
                tasks.Remove(id);
            if (deletePartFiles)
            {
                File.Delete(t.FilePath + ".part");
                File.Delete(t.FilePath + ".part.met");
            }
            return EmuleResult.OPERATION_SUCCESS;
        }

        private static PartTask Find(uint id)
        {
            PartTask t;
            lock (sync)
                return tasks.TryGetValue(id, out t) ? t : null;
        }

        /// <summary>同一文件已有任务时沿用它; 任务号 1..1000, 满了返回 0</summary>
        private static uint Add(string url, string path, bool startNow)
        {
            PartTask t;
            lock (sync)
            {
                t = tasks.Values.FirstOrDefault(x => x.FilePath == path);
                if (t == null)
                {
                    uint id = 1;
                    while (tasks.ContainsKey(id)) id++;
                    if (id > 1000)
                        return 0;
                    t = new PartTask { Id = id, FilePath = path };
                    tasks[id] = t;
                }
                t.Url = url;
                FileInfo part = new FileInfo(path + ".part");
                t.Received = part.Exists ? (ulong)part.Length : 0;
            }
            if (startNow)
                Start(t);
            return t.Id;
        }

        private static void Start(PartTask t)
        {
            lock (sync)
            {
                if (t.Run || t.Status == EPartFileStatus.PS_COMPLETE)
                    return;
                t.Run = true;
                t.Status = EPartFileStatus.PS_READY;
                int gen = ++t.Gen;
                t.Worker = new Thread(() => Work(t, gen)) { IsBackground = true };
                t.Worker.Start();
            }
        }

        private static void Halt(PartTask t)
        {
            Thread worker;
            lock (sync)
            {
                t.Run = false;
                worker = t.Worker;
                if (t.Request != null)
                    t.Request.Abort();
            }
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join(5000);
            if (t.Status != EPartFileStatus.PS_COMPLETE)
                t.Status = EPartFileStatus.PS_PAUSED;
        }

        private static void Work(PartTask t, int gen)
        {
            string part = t.FilePath + ".part";
            while (t.Run && t.Gen == gen)
            {
                try
                {
                    long have = File.Exists(part) ? new FileInfo(part).Length : 0;
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(t.Url);
                    if (have > 0)
                        req.AddRange(have);
                    lock (sync)
                    {
                        if (!t.Run) return;
                        t.Request = req;
                    }
                    ulong total;
                    using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    {
                        // 服务器不支持 Range 时从头下载
                        if (res.StatusCode != HttpStatusCode.PartialContent)
                            have = 0;
                        total = res.ContentLength < 0 ? 0 : (ulong)(have + res.ContentLength);
                        t.Size = total;
                        t.Received = (ulong)have;
                        t.Status = EPartFileStatus.PS_EMPTY;
                        int buffer = (int)Math.Max(4096, Math.Min(bufferKB * 1024L, 16 << 20));
                        using (Stream input = res.GetResponseStream())
                        using (FileStream fs = new FileStream(part, have > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read, buffer))
                        {
                            byte[] b = new byte[64 * 1024];
                            int n;
                            while (t.Run && (n = input.Read(b, 0, b.Length)) > 0)
                            {
                                fs.Write(b, 0, n);
                                t.Received += (ulong)n;
                                Throttle(n);
                            }
                        }
                    }
                    if (!t.Run)
                        return;
                    if (total > 0 && t.Received < total)
                        throw new IOException("connection closed at " + t.Received + "/" + total);
                    File.Delete(t.FilePath);
                    File.Move(part, t.FilePath);
                    File.Delete(t.FilePath + ".part.met");
                    t.Size = t.Received;
                    t.Status = EPartFileStatus.PS_COMPLETE;
                    t.Run = false;
                    return;
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError && t.Run)
                {
                    // 416: .part 已不小于文件, 从头再下; 其余 HTTP 错误保持"连接中"稍后重试,
                    // 由 EmuleDownLoader 在状态 0 时检查链接 (404/403 即链接失效)
                    HttpWebResponse res = (HttpWebResponse)ex.Response;
                    if (res.StatusCode == (HttpStatusCode)416)
                        File.Delete(part);
                    else
                    {
                        t.Status = EPartFileStatus.PS_READY;
                        for (int i = 0; i < 20 && t.Run; i++)
                            Thread.Sleep(100);
                    }
                    res.Close();
                }
                catch (Exception)
                {
                    if (t.Run && t.Gen == gen)
                    {
                        t.Status = EPartFileStatus.PS_ERROR;
                        t.Run = false;
                    }
                    return;
                }
            }
        }

        /// <summary>全部任务共用的限速</summary>
        private static void Throttle(int bytes)
        {
            uint rate = rateKB;
            if (rate == 0)
                return;
            double wait;
            lock (clock)
            {
                double now = clock.Elapsed.TotalSeconds;
                nextFree = Math.Max(nextFree, now) + bytes / (rate * 1024.0);
                wait = nextFree - now;
            }
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
    }
}
