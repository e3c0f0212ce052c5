using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Cloud.FileTransmit.UpLoad
{
    /// <summary>
    /// 会员上传歌曲 (010 UploadMusicViewModel): 一次一个文件, 以 HTTP PUT 按 UpLoadInfo.BufferCount 分块写到
    /// 上传服务器 host + 远程目录 + 文件名, 用事件报告添加、进度、状态、完成、停止和错误 (sender 为 UpLoadInfo).
    /// 原上传服务器的协议不在代码中, 这里用普通的 PUT.
    /// </summary>
    public class MemberUploadManager
    {
        private static readonly MemberUploadManager _instance = new MemberUploadManager();

        public static MemberUploadManager Instance
        {
            get { return _instance; }
        }

        private MemberUploadManager() { }

        private string _host = "";
        private int _uploadType;
        private volatile bool _stop;
        private int _active;

        public event MyEventHandler OnAddEvent;
        public event MyEventHandler OnComplete;
        public event MyEventHandler OnStateChange;
        public event MyEventHandler OnStop;
        public event MyEventHandler OnError;
        public event UpLoadDataHandler OnUpLoadData;

        /// <summary>
        /// 正在上传的文件数
        /// </summary>
        public int ActiveCount
        {
            get { return _active; }
        }

        public void Init(string host, int uploadType)
        {
            _host = host.EndsWith("/") ? host : host + "/";
            _uploadType = uploadType;
        }

        /// <summary>
        /// 停止正在上传的文件
        /// </summary>
        public void Stop()
        {
            _stop = true;
        }

        /// <summary>
        /// 开始上传 localPath 到远程目录 remotePath (记在 UpLoadInfo.UserName)
        /// </summary>
        public void AddUpLoad(string localPath, string remotePath)
        {
            FileInfo fi = new FileInfo(localPath);
            UpLoadInfo info = new UpLoadInfo { FileName = fi.Name, FilePath = localPath, UserName = remotePath, FileSize = fi.Length, UploadType = _uploadType, Btime = DateTime.Now };
            info.OnStateChange += (s, e) => { if (OnStateChange != null) OnStateChange(s, e); };
            info.State = UpLoadState.Wait;
            if (OnAddEvent != null)
            {
                OnAddEvent(info, new MyEventArgs { State = info.State, FileName = info.FileName, FilePath = localPath });
            }
            _stop = false;
            Interlocked.Increment(ref _active);
            new Thread(() => Run(info)) { IsBackground = true }.Start();
        }

        private void Run(UpLoadInfo info)
        {
            MyEventArgs args = new MyEventArgs { FileName = info.FileName, FilePath = info.FilePath };
            try
            {
                info.State = UpLoadState.Conn;
                string url = _host + (info.UserName ?? "").Replace('\\', '/').Trim('/') + "/" + Uri.EscapeDataString(info.FileName);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "PUT";
                req.ContentLength = info.FileSize;
                req.AllowWriteStreamBuffering = false;
                req.Timeout = 30000;
                Stopwatch sw = Stopwatch.StartNew();
                long lastMs = 0, lastSize = 0;
                using (FileStream fs = File.OpenRead(info.FilePath))
                using (Stream rs = req.GetRequestStream())
                {
                    info.State = UpLoadState.Run;
                    byte[] buf = new byte[info.BufferCount];
                    int n;
                    while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                    {
                        if (_stop)
                        {
                            req.Abort();
                            throw new OperationCanceledException();
                        }
                        rs.Write(buf, 0, n);
                        info.ReadySize += n;
                        // 速度以 字节/毫秒 计 (UpLoadInfo.ComSpeed 换成 kb/s)
                        long ms = Math.Max(sw.ElapsedMilliseconds, 1);
                        info.Aspeed = (double)info.ReadySize / ms;
                        info.Cspeed = (double)(info.ReadySize - lastSize) / Math.Max(ms - lastMs, 1);
                        lastMs = ms;
                        lastSize = info.ReadySize;
                        if (OnUpLoadData != null)
                        {
                            OnUpLoadData(info, new UpLoadArgs { State = info.State, FileName = info.FileName, FilePath = info.FilePath, Already = info.ReadySize, Aspeed = info.GetAspeed, Cspeed = info.GetCspeed });
                        }
                    }
                }
                using (req.GetResponse()) { }
                info.Etime = DateTime.Now;
                info.Times = (info.Etime - info.Btime).TotalSeconds;
                info.State = UpLoadState.Complete;
                args.State = info.State;
                args.Already = info.ReadySize;
                if (OnComplete != null)
                {
                    OnComplete(info, args);
                }
            }
            catch (Exception ex)
            {
                args.Already = info.ReadySize;
                if (_stop)
                {
                    info.State = UpLoadState.Stop;
                    args.State = info.State;
                    if (OnStop != null)
                    {
                        OnStop(info, args);
                    }
                }
                else
                {
                    info.ErrorMessage = ex.Message;
                    info.State = UpLoadState.Error;
                    args.State = info.State;
                    args.Error = ex;
                    if (OnError != null)
                    {
                        OnError(info, args);
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _active);
            }
        }
    }
}
