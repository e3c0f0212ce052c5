using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.EmuleDownLoad;
using Cloud.FileTransmit.ThunderDown;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 客户端下载队列: 向 013 DownLoadManage 添加任务 (调用方传空地址时向云平台取下载地址),
    /// 并显示引擎 (CloudEngine) 经 21453 端口推来的下载队列与状态
    /// </summary>
    public class EmuleDownViewModel : ViewModelBase
    {
        private static EmuleDownViewModel _instance;
        public static EmuleDownViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EmuleDownViewModel();
                }
                return _instance;
            }
        }

        private DownAccess _dal = new DownAccess();
        private MusicAccess _musicaccess = new MusicAccess();
        private MovieAccess _movieaccess = new MovieAccess();

        /// <summary>
        /// 添加下载任务; 取不到下载地址时不入队, 返回 null
        /// </summary>
        public DownLoaderAbs AddTask(string savePath, string url, MusicDownLoadInfo info, bool isauto, int index = -1)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = GetUrl(info);
            }
            if (string.IsNullOrEmpty(url) || url == "error")
            {
                ClassLoger.Info("CloudClient", "EmuleDownViewModel.AddTask", "取不到下载地址:" + info.MusicNo + "," + info.MusicID);
                return null;
            }
            DownLoaderAbs dl = DownLoadManage.Instance.AddTask(savePath, url, info, index);
            if (isauto)
            {
                DownLoadManage.Instance.ContinueTask(dl);
            }
            return dl;
        }

        /// <summary>
        /// 下载地址: 电影 (FileType 3) 取片花/正片文件, 其余取歌曲/素材/任务的下载链接
        /// </summary>
        private string GetUrl(MusicDownLoadInfo info)
        {
            if (info.FileType == "3")
            {
                Movie_file file = _movieaccess.GetMovieFile(info.MusicID, Global.Instance.StoreId).FirstOrDefault(a => a.Type == info.MovieType);
                return file == null ? null : file.URL;
            }
            string msg;
            MusicLink link = _musicaccess.GetMusicUrl(info.MusicNo, info.Music_Type, info.FileType, out msg, ValidHelper.ToStr(info.OpType));
            return link == null ? null : link.Music_Link;
        }

        /// <summary>
        /// 由下载记录 (Cloud_DownFile) 生成下载器, 用于完成列表的显示和删除
        /// </summary>
        public DownLoaderAbs GetLoader(DownFile item)
        {
            MusicDownLoadInfo info = new MusicDownLoadInfo()
            {
                ID = item.id, MusicNo = item.musicno, MusicName = item.caption, SingName = item.singer, Language = item.language,
                Musictype = item.theme, MusicVersion = item.version, MusicID = item.musicid, MusicDate = item.versiondate,
                AddDate = item.addtime, CompleteDate = item.downtime, Hot = item.hot, IsR = item.isreplace, MusicSize = item.musicsize,
                Md5Code = item.md5, FileType = item.filetype, MovieType = item.movietype, OpType = item.music_optype
            };
            DownLoaderAbs dl;
            if (DownLoadManage.Instance.Engine == DownLoadEngine.EmuleEngine)
            {
                dl = new EmuleDownLoader(item.url, item.downpath, info);
            }
            else
            {
                dl = new ThunderDownLoader(item.url, item.downpath, info);
            }
            dl.FileSize = (ulong)Math.Max(item.filesize, 0);
            dl.RecSize = (ulong)Math.Max(item.recsize, 0);
            dl.Tstatus = (EPartFileStatus)item.tstatus;
            return dl;
        }

        private double _currentStatus;
        /// <summary>
        /// 引擎的下载总速度
        /// </summary>
        public double CurrentStatus
        {
            get { return _currentStatus; }
            set { _currentStatus = value; OnPropertyChanged("CurrentStatus"); }
        }

        public void DownLoadCurrentStatus(double status)
        {
            CurrentStatus = status;
        }

        private List<MusicDownLoadInfo> _cloudDownList = new List<MusicDownLoadInfo>();
        /// <summary>
        /// 引擎的下载队列 (每次推送整体替换)
        /// </summary>
        public List<MusicDownLoadInfo> CloudDownList
        {
            get { return _cloudDownList; }
            set { _cloudDownList = value; OnPropertyChanged("CloudDownList"); }
        }

        /// <summary>
        /// 引擎推来的下载队列 (JSON; 空串为空队列)
        /// </summary>
        public void CloudDownSpeed(string key)
        {
            CloudDownList = string.IsNullOrEmpty(key) ? new List<MusicDownLoadInfo>() : JsonHelper.DeserializeObject<List<MusicDownLoadInfo>>(key);
        }

        /// <summary>
        /// 引擎下好一个文件: savetype 1 只记入数据库, 2 只从下载队列移去, 3 两者都做
        /// </summary>
        public void CloudDownSaveInfo(string key, string MusicNo, int OpType, int savetype)
        {
            if (savetype == 1 || savetype == 3)
            {
                _dal.Update(MusicNo, Guid.Empty, 1);
            }
            if (savetype == 2 || savetype == 3)
            {
                CloudDownList = CloudDownList.Where(a => a.MusicNo != MusicNo).ToList();
            }
        }

        /// <summary>
        /// 从引擎队列的显示中删去一首
        /// </summary>
        public void CommonDelete(int musicno)
        {
            CloudDownList = CloudDownList.Where(a => a.MusicID != musicno).ToList();
        }

        /// <summary>
        /// 引擎启动时删去推送 (OpType 1) 和实时 (OpType 2) 下载的显示
        /// </summary>
        public void CommonDeleteAlway()
        {
            CloudDownList = CloudDownList.Where(a => a.OpType != 1 && a.OpType != 2).ToList();
        }

        private int _engineState;
        /// <summary>
        /// 引擎登录后开始下载: 0 首次登录, 1 登录失败后恢复
        /// </summary>
        public int EngineState
        {
            get { return _engineState; }
            set { _engineState = value; OnPropertyChanged("EngineState"); }
        }

        public void EngineStart(int beginDown)
        {
            EngineState = beginDown;
        }
    }
}
