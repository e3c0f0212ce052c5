using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Cloud.DataAccess;
using Cloud.DownEngine.op;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.EmuleDownLoad;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.DownEngine.DownManage
{
    /// <summary>
    /// 引擎的下载控制, 在 013 DownLoadManage 之上: 加任务 (调用方传空地址时向云平台取下载地址), 暂停/继续全部,
    /// 并把下载完成/失败交给对应的工作: 电影 (FileType 3) 给 PushMovie, 实时点歌 (OpType 2) 给 AlwayDown,
    /// 推送 (OpType 1) 给 PushMusic, 客户端的下载 (OpType 0) 报给客户端 (21453)
    /// </summary>
    public class EmuleDown
    {
        private static EmuleDown _instance;
        private static object locker = new object();
        public static EmuleDown Instance
        {
            get
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new EmuleDown();
                    }
                }
                return _instance;
            }
        }

        private IISAccess _iisaccess = new IISAccess();

        private EmuleDown()
        {
            // 引擎不是 WPF 程序 (Mono 下没有 Dispatcher): 队列在调用线程上改
            DownLoadManage.Instance.AppType = 1;
            DownLoadManage.Instance.OnDownComplete += DownComplete;
            DownLoadManage.Instance.OnDownFaild += DownFaild;
        }

        public ObservableCollection<DownLoaderAbs> DownloadList
        {
            get { return DownLoadManage.Instance.DownList; }
        }

        /// <summary>
        /// 取不到用户信息时 StopTask 暂停全部下载, 登录后 StartTask 恢复
        /// </summary>
        public bool MusicDownStop { get; private set; }

        /// <summary>
        /// 添加下载任务, index 0 排在最前; 取不到下载地址时不入队, 返回 null
        /// </summary>
        public DownLoaderAbs AddTask(string savePath, string url, MusicDownLoadInfo info, bool isauto, int index, int isserver)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = GetUrl(info);
            }
            if (string.IsNullOrEmpty(url) || url == "error")
            {
                ClassLoger.Info("CloudEngine", "EmuleDown.AddTask", "取不到下载地址:" + info.MusicID);
                return null;
            }
            // 文件以链接中的文件名保存, 下载器以 MusicNo 为文件名 (续传、已下完的判断)
            info.MusicNo = Path.GetFileName(new Uri(url).LocalPath);
            DownLoaderAbs dl = DownLoadManage.Instance.AddTask(savePath, url, info, index, isserver);
            dl.AddTaskTime = Utils.GetUnixTime();
            if (isauto && !MusicDownStop)
            {
                DownLoadManage.Instance.ContinueTask(dl);
            }
            return dl;
        }

        /// <summary>
        /// 下载地址: 同客户端 (EmuleDownViewModel), 按编号 (MusicID) 取
        /// </summary>
        private string GetUrl(MusicDownLoadInfo info)
        {
            return EmuleDownViewModel.Instance.GetUrl(info, ValidHelper.ToStr(info.MusicID));
        }

        /// <summary>
        /// 开始 (或继续) 一个任务, 没有地址的先取地址
        /// </summary>
        private int Start(DownLoaderAbs dl)
        {
            if (string.IsNullOrEmpty(dl.Url))
            {
                dl.Url = GetUrl(dl.MusicInfo);
                if (string.IsNullOrEmpty(dl.Url) || dl.Url == "error")
                {
                    return 0;
                }
            }
            return DownLoadManage.Instance.ContinueTask(dl);
        }

        /// <summary>
        /// 引擎启动时重新加入上次未下完的实时下载 (IISAccess.AddDown 记下的下载信息)
        /// </summary>
        public void AlwayLoad(List<string> downlist)
        {
            foreach (string json in downlist)
            {
                MusicDownLoadInfo info = JsonHelper.DeserializeObject<MusicDownLoadInfo>(json);
                AddTask(ClientSettingHelper.Setting.DownLoadPath, "", info, true, -1, 1);
            }
        }

        /// <summary>
        /// 已在队列的歌曲又被实时点播: 转为实时下载 (OpType 2) 并开始
        /// </summary>
        public void CountinueAlway(string key)
        {
            DownLoaderAbs dl = DownLoadManage.Instance.DownAbsDict[key];
            dl.MusicInfo.OpType = 2;
            Start(dl);
        }

        public void CloudDownStart(string serialno)
        {
            Start(DownLoadManage.Instance.DownAbsDict[serialno + "_0"]);
        }

        public void CloudMovieDownStart(string serialno, int movietype)
        {
            Start(DownLoadManage.Instance.DownAbsDict[serialno + "_" + movietype + "_3"]);
        }

        /// <summary>
        /// 删除编号的任务 (isremove 时移出队列), 并从实时下载记录和客户端显示中删去
        /// </summary>
        public void CloudDelete(string no, bool isremove)
        {
            foreach (DownLoaderAbs dl in DownloadList.Where(a => ValidHelper.ToStr(a.MusicInfo.MusicID) == no).ToList())
            {
                DownLoadManage.Instance.DeleteDown(dl, 1, isremove);
            }
            _iisaccess.RemoveDown(no);
            LoginAPI.Ins.EngineCommonDelete(ValidHelper.TryToInt(no, -1));
        }

        /// <summary>
        /// 有实时点歌 (OpType 2) 在下载时按 speed 限速 (0 不限), 否则恢复账号的限速
        /// </summary>
        public void DownSingleSpeedManage(int speed)
        {
            if (DownloadList.ToList().Any(a => a.MusicInfo.OpType == 2 && (a.Tstatus == EPartFileStatus.PS_READY || a.Tstatus == EPartFileStatus.PS_EMPTY)))
            {
                DownLoadManage.Instance.SetSpeedLimit(speed);
            }
            else if (KtvManage.Ins.SpeedLimit > 0)
            {
                DownLoadManage.Instance.SetSpeedLimit(KtvManage.Ins.SpeedLimit);
            }
        }

        /// <summary>
        /// 继续全部暂停中的任务 (同时下载数到上限后, 其余的等下次)
        /// </summary>
        public void StartTask()
        {
            MusicDownStop = false;
            foreach (DownLoaderAbs dl in DownloadList.Where(a => a.Tstatus == EPartFileStatus.PS_PAUSED).ToList())
            {
                if (Start(dl) == 2)
                {
                    break;
                }
            }
        }

        public void StopTask()
        {
            MusicDownStop = true;
            foreach (DownLoaderAbs dl in DownloadList.ToList())
            {
                DownLoadManage.Instance.PauseTask(dl);
            }
        }

        /// <summary>
        /// 客户端退出: 删去客户端的下载 (OpType 0)
        /// </summary>
        public void StopCloudClinetDown()
        {
            foreach (DownLoaderAbs dl in DownloadList.Where(a => a.MusicInfo.OpType == 0).ToList())
            {
                DownLoadManage.Instance.DeleteDown(dl, 1);
            }
        }

        private void DownComplete(object sender, DownLoaderAbs args)
        {
            try
            {
                args.MusicInfo.MusicPath = Path.Combine(args.SavePath, args.MusicInfo.MusicNo);
                if (args.MusicInfo.FileType == "3")
                {
                    PushMovie.Instance.DownComplete(args);
                }
                else if (args.MusicInfo.OpType == 2)
                {
                    AlwayDown.Ins.DownComplete(args);
                }
                else if (args.MusicInfo.OpType == 1)
                {
                    PushMusic.Ins.DownComplete(args);
                }
                else
                {
                    LoginAPI.Ins.MusicDownSaveInfo(ValidHelper.ToStr(args.MusicInfo.ID), ValidHelper.ToStr(args.MusicInfo.MusicID), args.MusicInfo.OpType, 3);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "EmuleDown.DownComplete", ex.Message);
            }
        }

        /// <summary>
        /// 链接失效: 任务移出队列, 交给对应的工作 (电影的推送记录留给 PushMovie 下次再试)
        /// </summary>
        private void DownFaild(object sender, DownLoaderAbs args)
        {
            try
            {
                DownLoadManage.Instance.DeleteDown(args, 1);
                if (args.MusicInfo.FileType == "3")
                {
                    return;
                }
                if (args.MusicInfo.OpType == 2)
                {
                    _iisaccess.RemoveDown(ValidHelper.ToStr(args.MusicInfo.MusicID));
                    AlwayDown.Ins.DownFailed(args, "下载链接失效");
                }
                else if (args.MusicInfo.OpType == 1)
                {
                    PushMusic.Ins.DownFailed();
                }
                else
                {
                    LoginAPI.Ins.EngineCommonDelete(args.MusicInfo.MusicID);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "EmuleDown.DownFaild", ex.Message);
            }
        }
    }
}
