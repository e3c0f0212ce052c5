using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.EmuleDownLoad;
using Common.com;

namespace Cloud.FileTransmit.p2pDown
{
    /// <summary>
    /// P2P(BT)下载: 种子取 SeedUrl (没有时取 Url), http 地址先存到 SavePath/t/MusicNo.torrent (006 的种子目录);
    /// p2pDownHelper.BTDown 起 BT 客户端 (p2pShareSetting.ClientSave) 下载到 SavePath.
    /// 每 2 秒按磁盘上的文件长度更新进度, 长度达到 MusicSize 即完成;
    /// 客户端起不来或未完成就退出, 引发 p2pDownError.
    /// </summary>
    public class p2pDownLoader : DownLoaderAbs
    {
        private p2pShareSetting setting;
        private object locker = new object();
        private bool isDispose;
        private Timer _timer;
        private DateTime lastTime;

        public p2pDownLoader(string url, string savePath, MusicDownLoadInfo mi, p2pShareSetting p2psetting, p2pDownControlModel p2pdowncontrol)
            : base(url, savePath, mi)
        {
            setting = p2psetting;
            DownType = 2;
        }

        public override event DownLoadHandler DownLoadComplete;
        public override event DownLoadHandler DownLoadFailed;
        public override event DownLoadHandler DownUrlUnValid;
        public override event DownLoadHandler DownAlwayed;
        public override event DownLoadHandler p2pDownError;

        public override bool IsHasDownEvent() { return DownLoadComplete != null; }
        public override bool IsHasDownFailedEvent() { return DownLoadFailed != null; }
        public override bool IsHasDownUrlUnValid() { return DownUrlUnValid != null; }
        public override bool IsHasDownAlwayed() { return DownAlwayed != null; }
        public override bool IsHasp2pDownError() { return p2pDownError != null; }

        private string FilePath
        {
            get { return Path.Combine(SavePath, MusicInfo.MusicNo); }
        }

        public override EmuleResult DownloadToFile(bool isDownNow)
        {
            lock (locker)
            {
                if (isDispose)
                    return EmuleResult.OPERATION_ERROR;
                if (File.Exists(FilePath) && new FileInfo(FilePath).Length == MusicInfo.MusicSize)
                {
                    Tstatus = EPartFileStatus.PS_COMPLETE;
                    Rate = 0;
                    if (DownLoadComplete != null)
                        DownLoadComplete(this, this);
                    return EmuleResult.FILE_EXISTS;
                }
                if (!isDownNow)
                    return EmuleResult.OPERATION_SUCCESS;
                string seed = string.IsNullOrEmpty(SeedUrl) ? Url : SeedUrl;
                if (seed.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    string local = Path.Combine(SavePath, "t", MusicInfo.MusicNo + ".torrent");
                    seed = HttpUtils.Ins.DownFile(seed, local) ? local : null;
                }
                CmdPid = seed == null ? -1 : new p2pDownHelper().BTDown(setting.ClientSave, SavePath, seed,
                    setting.connectNum, setting.ShareThreadNum, setting.downspeed, setting.uploadspeed);
                if (CmdPid <= 0)
                {
                    Failed();
                    return EmuleResult.OPERATION_ERROR;
                }
                TaskId = CmdPid;
                P2PState = 1;
                IsInit = true;
                FileSize = (ulong)MusicInfo.MusicSize;
                RecSize = 0;
                Tstatus = EPartFileStatus.PS_EMPTY;
                lastTime = DateTime.Now;
                _timer = new Timer(Compute, null, 2000, 2000);
                return EmuleResult.OPERATION_SUCCESS;
            }
        }

        private void Compute(object state)
        {
            bool complete = false, failed = false;
            lock (locker)
            {
                if (isDispose || Tstatus != EPartFileStatus.PS_EMPTY)
                    return;
                ulong have = File.Exists(FilePath) ? (ulong)new FileInfo(FilePath).Length : 0;
                DateTime now = DateTime.Now;
                Rate = have > RecSize ? (have - RecSize) / (now - lastTime).TotalMilliseconds : 0;
                lastTime = now;
                RecSize = have;
                if (have == (ulong)MusicInfo.MusicSize)
                {
                    Kill();
                    TaskId = 0;
                    Tstatus = EPartFileStatus.PS_COMPLETE;
                    complete = true;
                }
                else if (!Alive())
                {
                    Kill();
                    failed = true;
                }
            }
            if (complete && DownLoadComplete != null)
                DownLoadComplete(this, this);
            if (failed)
                Failed();
        }

        private void Failed()
        {
            P2PState = 0;
            Rate = 0;
            Tstatus = EPartFileStatus.PS_Failed;
            ClassLoger.Info("p2pDownLoader", "P2P下载失败", MusicInfo.MusicNo);
            if (p2pDownError != null)
                p2pDownError(this, this);
        }

        private bool Alive()
        {
            try
            {
                return !Process.GetProcessById(CmdPid).HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>停计时器并结束 BT 客户端</summary>
        private void Kill()
        {
            if (_timer != null)
                _timer.Dispose();
            P2PState = 0;
            Rate = 0;
            try
            {
                if (Alive())
                    Process.GetProcessById(CmdPid).Kill();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("p2pDownLoader", "Kill()" + ex.Message);
            }
        }

        public override EmuleResult ContinueTask()
        {
            lock (locker)
            {
                if (Tstatus == EPartFileStatus.PS_EMPTY && Alive())
                    return EmuleResult.OPERATION_SUCCESS;
                return DownloadToFile(true);
            }
        }

        public override EmuleResult StopTask()
        {
            lock (locker)
            {
                Kill();
                Tstatus = EPartFileStatus.PS_PAUSED;
                return EmuleResult.OPERATION_SUCCESS;
            }
        }

        public override EmuleResult DeleteTask(bool isdeleteFile)
        {
            lock (locker)
            {
                StopTask();
                TaskId = 0;
                // BT 客户端直接写最终文件, 未下完的就是残片
                if (isdeleteFile && File.Exists(FilePath) && new FileInfo(FilePath).Length != MusicInfo.MusicSize)
                    File.Delete(FilePath);
                return EmuleResult.OPERATION_SUCCESS;
            }
        }

        public override void Dispose()
        {
            lock (locker)
            {
                if (Tstatus != EPartFileStatus.PS_PAUSED)
                    StopTask();
                isDispose = true;
            }
        }
    }
}
