/*
 * Holds the client's settings: local paths, data-server address and login, download limits and
 * time windows, startup and window-close behaviour, the set-top box name, and version and library
 * type. Each non-auto property setter stores its value and then raises a change notification with
 * the property's own name through the base class's OnPropertyChanged, whether or not the value
 * changed. STBID, Version, IsMemoryUser, SyncOftenSong and PushMusicList are auto-properties and
 * announce nothing. QiniuUploadKey carries an upload token, key and download URL, and
 * ServerClientSetting carries one push-down count; both are marked [Serializable].
 */
using System;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.ShowModels
{
    public class ShowCloudSettingInfo : BaseModel
    {
        /// <summary>
        /// MainPath and FromPath start as empty strings rather than null, so they can be read
        /// before being loaded; MoviePath has no initializer and starts null, and the int and bool
        /// settings start at 0 and false except IsNormal and IsAlwayDown, which start true.
        /// </summary>
        private string _localPath = "";
        private bool _isNormal = true;//是否为标清格式,标清默认选中
        private string _localPath2 = "";
        private int _pagesize;
        private int _datasyntime;

        public int Datasyntime
        {
            get { return _datasyntime; }
            set
            {
                // No equality check precedes the notification, so assigning the same value still
                // announces it; every non-auto setter in this class follows this pattern.
                _datasyntime = value;
                this.OnPropertyChanged("Datasyntime");
            }
        }
        private string _dataseverip;
        private string _user;
        private string _pwd;
        private int _maxjob;
        private int _downSpeed;
        private bool _isAutoStart;//是否开机启动
        private bool _loginStart;//直接登录并自动下载
        private string _downLoadPath;
        private int _deleteTimeout;//删除任务文件超时时间
        private bool _minToTask;//最小化到任务栏
        private bool _exitToTask;//关闭时最小化到任务栏
        private bool _exitApp;//关闭程序
        private string _stbName;//点播机名
        private int _startTime;//定时开始
        private int _endTime;//定时结束
        private string _hostIp;
        private string _serverType;//版本类型
        private int _depotType;//曲库类型
        private string _servermodel;
        private bool _isautopath;
        private int _downbtime;
        private int _downetime;
        private string _moviepath;

        public bool IsAutoPath
        {
            get { return _isautopath; }
            set
            {
                _isautopath = value;
                this.OnPropertyChanged("IsAutoPath");
            }

        }
        public string ServerModel
        {
            get { return _servermodel; }
            set { _servermodel = value; this.OnPropertyChanged("ServerModel"); }
        }

        public bool IsNormal
        {
            get { return _isNormal; }
            set
            {
                _isNormal = value;
                this.OnPropertyChanged("IsNormal");
            }
        }

        public int PageSize
        {
            get { return _pagesize; }
            set { _pagesize = value; this.OnPropertyChanged("PageSize"); }
        }

        public string DataServerIp
        {
            get { return _dataseverip; }
            set { _dataseverip = value; this.OnPropertyChanged("DataServerIp"); }
        }

        public string UserId
        {
            get { return _user; }
            set { _user = value; this.OnPropertyChanged("UserId"); }
        }

        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; this.OnPropertyChanged("Password"); }
        }

        public int MaxJob
        {
            get { return _maxjob; }
            set { _maxjob = value; this.OnPropertyChanged("MaxJob"); }
        }

        public int DownSpeed
        {
            get { return _downSpeed; }
            set { _downSpeed = value; this.OnPropertyChanged("DownSpeed"); }
        }

        public bool IsAutoStart
        {
            get { return _isAutoStart; }
            set { _isAutoStart = value; this.OnPropertyChanged("IsAutoStart"); }
        }

        public int DeleteTimeOut
        {
            get { return _deleteTimeout; }
            set { _deleteTimeout = value; this.OnPropertyChanged("DeleteTimeOut"); }
        }
        public bool MinToTask
        {
            get { return _minToTask; }
            set { _minToTask = value; this.OnPropertyChanged("MinToTask"); }
        }

        public bool ExitToTask
        {
            get { return _exitToTask; }
            set { _exitToTask = value; this.OnPropertyChanged("ExitToTask"); }
        }

        public bool ExitApp
        {
            get { return _exitApp; }
            set { _exitApp = value; this.OnPropertyChanged("ExitApp"); }
        }

        /// <summary>
        /// Auto-property, so unlike STBName beside it a change to STBID raises no notification.
        /// </summary>
        public int STBID { get; set; }
        public string STBName
        {
            get { return _stbName; }
            set { _stbName = value; this.OnPropertyChanged("STBName"); }
        }
        /// <summary>
        /// Backed by _localPath, not a field named after the property; FromPath below is backed by
        /// _localPath2, so a change to either field name must follow this pairing.
        /// </summary>
        public string MainPath
        {
            get
            {
                return _localPath;
            }
            set
            {
                _localPath = value;
                this.OnPropertyChanged("MainPath");
            }
        }
        public string FromPath
        {
            get
            {
                return _localPath2;
            }
            set
            {
                _localPath2 = value;
                this.OnPropertyChanged("FromPath");
            }
        }
        public string MoviePath
        {
            get
            {
                return _moviepath;
            }
            set
            {
                _moviepath = value;
                this.OnPropertyChanged("MoviePath");
            }
        }
        public int StartTime
        {
            get { return _startTime; }
            set { _startTime = value; this.OnPropertyChanged("StartTime"); }
        }

        public int EndTime
        {
            get { return _endTime; }
            set { _endTime = value; this.OnPropertyChanged("EndTime"); }
        }

        public int DownBTime
        {
            get { return _downbtime; }
            set
            {
                _downbtime = value;
                this.OnPropertyChanged("DownBTime");
            }
        }

        public int DownETime
        {
            get { return _downetime; }
            set
            {
                _downetime = value;
                this.OnPropertyChanged("DownETime");
            }
        }

        public string HostIp
        {
            get { return _hostIp; }
            set { _hostIp = value; this.OnPropertyChanged("HostIp"); }
        }

        public string DownLoadPath
        {
            get { return _downLoadPath; }
            set { _downLoadPath = value; this.OnPropertyChanged("DownLoadPath"); }
        }

        public string ServerType
        {
            get { return _serverType; }
            set { _serverType = value; this.OnPropertyChanged("ServerType"); }
        }

        /// <summary>
        /// Written on one line but behaves like the other setters: store, then notify with
        /// "DepotType".
        /// </summary>
        public int DepotType { get { return _depotType; } set { _depotType = value; this.OnPropertyChanged("DepotType"); } }
        //直接登录并自动下载
        public bool LoginStart
        {
            get { return _loginStart; }
            set { _loginStart = value; this.OnPropertyChanged("LoginStart"); }
        }

        private bool _isalwayDown = true;
        public bool IsAlwayDown
        {
            get { return _isalwayDown; }
            set { _isalwayDown = value; this.OnPropertyChanged("IsAlwayDown"); }
        }

        /// <summary>
        /// A string here, whereas MusicArgs.Version is a float; like IsMemoryUser, SyncOftenSong
        /// and PushMusicList, it is an auto-property and raises no notification.
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        public bool IsMemoryUser
        {
            get;
            set;
        }

        public string SyncOftenSong { get; set; }

        public string PushMusicList { get; set; }

        protected override string[] ValidatedProperties()
        {
            throw new NotImplementedException();
        }
        protected override string GetValidationError(string propertyName)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 七牛上传key
    /// </summary>
    [Serializable]
    public class QiniuUploadKey
    {
        public string token { get; set; }
        public string skey { get; set; }
        public string FileDownUrl { get; set; }
    }
    /// <summary>
    /// ServerClientSetting
    /// </summary>
    [Serializable]
    public class ServerClientSetting
    {
        public int PushDownNumber { get; set; }
    }
}
