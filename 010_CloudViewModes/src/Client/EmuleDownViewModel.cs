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
using System.Windows.Input;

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
                url = GetUrl(info, info.MusicNo);
            }
            if (string.IsNullOrEmpty(url) || url == "error")
            {
                ClassLoger.Info("CloudClient", "EmuleDownViewModel.AddTask", "取不到下载地址:" + info.MusicNo + "," + info.MusicID);
                return null;
            }
            // AppType 0 (WPF 客户端) 经窗口线程改队列; 没有 WPF 窗口线程的宿主 (AppType 1) 直接改, 同 DownLoadManage 下载完成时的做法
            DownLoaderAbs dl = DownLoadManage.Instance.AddTask(savePath, url, info, index, DownLoadManage.Instance.AppType);
            if (isauto)
            {
                DownLoadManage.Instance.ContinueTask(dl);
            }
            return dl;
        }

        /// <summary>
        /// 下载地址: 电影 (FileType 3) 取片花/正片文件, 其余按编号 no 取歌曲/素材/任务的下载链接
        /// (客户端以 MusicNo, 引擎 004 EmuleDown 以 MusicID)
        /// </summary>
        public string GetUrl(MusicDownLoadInfo info, string no)
        {
            if (info.FileType == "3")
            {
                Movie_file file = _movieaccess.GetMovieFile(info.MusicID, Global.Instance.StoreId).FirstOrDefault(a => a.Type == info.MovieType);
                return file == null ? null : file.URL;
            }
            string msg;
            MusicLink link = _musicaccess.GetMusicUrl(no, info.Music_Type, info.FileType, out msg, ValidHelper.ToStr(info.OpType));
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

        /// <summary>
        /// 下载队列里的任务账号异常 ("NotValid") 或套餐用完 ("NoMoneyNoHappy"), 转给主窗口
        /// </summary>
        public event NotValidHandler OnNotValidHandler;

        private bool _engineStarted;

        /// <summary>
        /// 客户端下载引擎 (启动窗口第 1 步, 引擎已由 InitDownEngine 选定): 接上 DownLoadManage 的事件, 只接一次
        /// </summary>
        public void StartEngine()
        {
            if (_engineStarted)
            {
                return;
            }
            _engineStarted = true;
            DownLoadManage.Instance.OnDownComplete += new DownLoadHandler(Instance_OnDownComplete);
            DownLoadManage.Instance.OnNotValidHandler += new NotValidHandler((sender, args) =>
            {
                if (OnNotValidHandler != null)
                {
                    OnNotValidHandler(sender, args);
                }
            });
        }

        /// <summary>
        /// 下完一个文件: 下载记录 (Cloud_DownFile) 记为完成; 歌曲 (FileType "0") 写入 KTV 曲库, 同引擎推送下载完成时 (004 PushMusic.DownComplete)
        /// </summary>
        private void Instance_OnDownComplete(object sender, DownLoaderAbs args)
        {
            try
            {
                _dal.Update(args.MusicInfo.MusicNo, args.MusicInfo.ID, 1);
                args.MusicInfo.MusicPath = System.IO.Path.Combine(args.SavePath, args.MusicInfo.MusicNo);
                if (args.MusicInfo.FileType == "0")
                {
                    _musicaccess.AddMedias(ValidHelper.ToStr(args.MusicInfo.MusicID), ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID,
                        args.MusicInfo.MusicPath, args.MusicInfo.MusicNo, args.MusicInfo.Music_Type, 1);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "EmuleDownViewModel.DownComplete()" + ex.Message);
            }
        }

        /// <summary>
        /// 启动时把未下完的下载记录 (Cloud_DownFile, MusicType 0) 以暂停装回下载队列 (全部开始时开始); 返回装入的个数
        /// </summary>
        public object Load()
        {
            int n = 0;
            try
            {
                foreach (DownFile item in _dal.GetDownList(0))
                {
                    if (!DownLoadManage.Instance.DownAbsDict.Values.Any(a => a.MusicInfo.ID == item.id))
                    {
                        DownLoaderAbs dl = GetLoader(item);
                        dl.Tstatus = EPartFileStatus.PS_PAUSED;
                        DownLoadManage.Instance.LoadTask(dl, DownLoadManage.Instance.AppType);
                        n++;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "EmuleDownViewModel.Load()" + ex.Message);
            }
            return n;
        }

        private RelayCommand _autoStartDown;
        /// <summary>
        /// 开始下载队列里未在下载的任务 (到同时下载上限为止); 下载地址已失效的先重新取
        /// </summary>
        public ICommand AutoStartDown
        {
            get
            {
                if (_autoStartDown == null)
                {
                    _autoStartDown = new RelayCommand(param =>
                    {
                        foreach (DownLoaderAbs dl in DownLoadManage.Instance.DownList.ToList())
                        {
                            if (dl.Tstatus == EPartFileStatus.PS_READY || dl.Tstatus == EPartFileStatus.PS_EMPTY)
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(dl.Url))
                            {
                                string url = GetUrl(dl.MusicInfo, dl.MusicInfo.MusicNo);
                                dl.Url = url == "error" ? null : url;
                            }
                            if (DownLoadManage.Instance.ContinueTask(dl) == 2)
                            {
                                break;
                            }
                        }
                    });
                }
                return _autoStartDown;
            }
        }

        private RelayCommand _stopAll;
        /// <summary>
        /// 暂停下载队列里的全部任务
        /// </summary>
        public ICommand StopAll
        {
            get
            {
                if (_stopAll == null)
                {
                    _stopAll = new RelayCommand(param =>
                    {
                        foreach (DownLoaderAbs dl in DownLoadManage.Instance.DownList.ToList())
                        {
                            DownLoadManage.Instance.PauseTask(dl);
                        }
                    });
                }
                return _stopAll;
            }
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
