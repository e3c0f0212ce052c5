/*
 * Backs a music-upload screen: the user picks a local song file, it is checked through
 * IDataErrorInfo, queued on the shared MemberUploadManager, and progress events from that manager
 * are copied into bindable properties. One shared instance is reached through Instance or
 * GetInstance, and its private constructor subscribes to the manager's events before initialising
 * it. When the manager reports an added upload, the file name is split into song name, singer,
 * language and theme, and the stored path is recorded. AddUploadMusic builds its database record
 * from those values, so that event has to arrive before saving. A completed upload is passed on
 * through UploadCompleteEvent.
 */
using System;
using Cloud.Foundations;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;
using Cloud.FileTransmit.UpLoad;
using Cloud.DataAccess;
using System.Windows;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Cloud.ShowModels;
using System.Windows.Controls;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// Implementing IDataErrorInfo lets WPF bindings ask for a per-property message through the
    /// indexer and a whole-object message through Error.
    /// </summary>
    public class UploadMusicViewModel : ViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// The shared instance, created on first use by either Instance or GetInstance.
        /// </summary>
        private static UploadMusicViewModel _instance;

        #region 属性

        private RelayCommand _openCommand;
        private OpenFileDialog _fileDialog;
        private string _filepath;
        private RelayCommand _uploadCommand;
        private string _errormsg;
        private string _speed;
        private string _ready;
        /// <summary>
        /// Created in the constructor and used both to look up the remote upload path and to save
        /// the finished record.
        /// </summary>
        private UploadMusicAccess _umAccess;
        private long _filesize;
        private long _readysize;
        private RelayCommand _addUplaodMusicCommand;
        private string _uploadmusicName;
        private string _uploadmusicSinger;
        private string _uploadmusicLanguage;
        private string _uploadmusicTheme;
        /// <summary>
        /// Last state reported by the manager; StopUpload reads it to decide whether to stop.
        /// </summary>
        private UpLoadState _ustate;
        private RelayCommand _stopUploadCommand;
        /// <summary>
        /// Raised with no arguments when the manager reports completion.
        /// </summary>
        public event UpLoadComplete UploadCompleteEvent;
        public event EventHandler<TipArgs> OnShowTip;

        public static UploadMusicViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UploadMusicViewModel();
                }
                return UploadMusicViewModel._instance;
            }
        }
        private static Grid _grid2;
        private static StackPanel _sp3;
        /// <summary>
        /// The first call only creates the instance and keeps grid2 and sp3, leaving visibility
        /// untouched. Later calls pick the view from the manager's ActiveCount: zero or less shows
        /// grid1, otherwise grid2 is shown, and sp3 is collapsed in both cases.
        /// </summary>
        public static UploadMusicViewModel GetInstance(Grid grid1,Grid grid2,StackPanel sp3)
        {
            if (_instance == null)
            {
                _instance = new UploadMusicViewModel();
                 _grid2 = grid2;
                 _sp3 = sp3;
            }
            else if (MemberUploadManager.Instance.ActiveCount <= 0)
            {
                grid1.Visibility = Visibility.Visible;
                grid2.Visibility = Visibility.Collapsed;
                sp3.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid1.Visibility = Visibility.Collapsed;
                grid2.Visibility = Visibility.Visible;
                sp3.Visibility = Visibility.Collapsed;
            }
            return UploadMusicViewModel._instance;
        }
        public UpLoadState UState
        {
            get { return _ustate; }
            set
            {
                _ustate = value;
                OnPropertyChanged("UState");
            }
        }
        public string Ready
        {
            get { return _ready; }
            set
            {
                _ready = value;
                OnPropertyChanged("Ready");
            }
        }
        
          
        /// <summary>
        /// Raises a change only when the value really differs. Bindings validate it through the
        /// indexer, which runs ValidationFile.
        /// </summary>
        public string FilePath
        {
            get { return _filepath; }
            set
            {
                if (_filepath != value)
                {
                    _filepath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public string ErrorMsg
        {
            get { return _errormsg; }
            set
            {
                _errormsg = value;
                OnPropertyChanged("ErrorMsg");
            }
        }

        /// <summary>
        /// Recomputed on each read, so the file-existence check runs again every time.
        /// </summary>
        public bool IsValid
        {
            get { return this.Error == null; }
        }

        private Visibility _isVisible = Visibility.Collapsed;

        public Visibility IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }

        }

        public string Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public long FileSize
        {
            get { return _filesize; }
            set
            {
                _filesize = value;
                OnPropertyChanged("FileSize");
            }
        }

        public long ReadySize
        {
            get { return _readysize; }
            set
            {
                _readysize = value;
                OnPropertyChanged("ReadySize");
            }
        }

        public string UploadMusicName
        {
            get { return _uploadmusicName; }
            set
            {
                _uploadmusicName = value;
                OnPropertyChanged("UploadMusicName");
            }
        }
        public string UplaodMusicSinger
        {
            get { return _uploadmusicSinger; }
            set
            {
                _uploadmusicSinger = value;
                OnPropertyChanged("UplaodMusicSinger");
            }
        }
        public string UplaodMusicLanguage
        {
            get { return _uploadmusicLanguage; }
            set
            {
                _uploadmusicLanguage = value;
                OnPropertyChanged("UplaodMusicLanguage");
            }
        }
        public string UploadMusicTheme
        {
            get { return _uploadmusicTheme; }
            set
            {
                _uploadmusicTheme = value;
                OnPropertyChanged("UploadMusicTheme");
            }
        }

        //切换界面
        private bool _flag;

        /// <summary>
        /// Set true when an upload is queued and false when UploadFile refuses one.
        /// </summary>
        public bool Flag
        {
            get { return _flag; }
            set
            {
                _flag = value;
                OnPropertyChanged("Flag");
            }
        }
        /// <summary>
        /// 停止上传
        /// </summary>
        public ICommand StopUploadCommand
        {
            get
            {
                if (_stopUploadCommand == null)
                {
                    _stopUploadCommand = new RelayCommand(param => this.StopUpload());
                }
                return _stopUploadCommand;
            }
        }

        #endregion

        #region 构造

        /// <summary>
        /// 构造函数
        /// </summary>
        private UploadMusicViewModel()
        {
            Flag = false;
            _umAccess = new UploadMusicAccess();
            // All handlers are attached before Init is called on the manager.
            MemberUploadManager.Instance.OnAddEvent += new MyEventHandler(Instance_OnAddEvent);
            MemberUploadManager.Instance.OnComplete += new MyEventHandler(Instance_OnComplete);
            MemberUploadManager.Instance.OnStateChange += new MyEventHandler(Instance_OnStateChange);
            MemberUploadManager.Instance.OnStop += new MyEventHandler(Instance_OnStop);
            MemberUploadManager.Instance.OnUpLoadData += new UpLoadDataHandler(Instance_OnUpLoadData);
            MemberUploadManager.Instance.OnError += new MyEventHandler(Instance_OnError);
            MemberUploadManager.Instance.Init(ManageHelper.UploadHost, 0);
        }

        void Instance_OnError(object sender, MyEventArgs e)
        {
        }

        /// <summary>
        /// The sender is cast to UpLoadInfo, and its raw sizes, formatted speed, formatted progress
        /// and state are copied into the bound properties. Ready reads like "已完成:" + ready + "/" +
        /// total, using the manager's own formatting.
        /// </summary>
        void Instance_OnUpLoadData(object sender, UpLoadArgs e)
        {
            UpLoadInfo o = (UpLoadInfo)sender;
            FileSize = o.FileSize;
            ReadySize = o.ReadySize;
            Speed = "上传速度：" + o.GetCspeed;
            Ready = "已完成:" + o.GetReadySize + "/" + o.GetSize;
            UState = o.State;                     
        }
        /// <summary>
        /// 停止上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Instance_OnStop(object sender, MyEventArgs e)
        {
        }

        /// <summary>
        /// Performs the same refresh as a data update, so a state change also refreshes the
        /// progress text.
        /// </summary>
        void Instance_OnStateChange(object sender, MyEventArgs e)
        {
            UpLoadInfo o = (UpLoadInfo)sender;
            FileSize = o.FileSize;
            ReadySize = o.ReadySize;
            Speed = "上传速度：" + o.GetCspeed;
            Ready = "已完成:" + o.GetReadySize + "/" + o.GetSize;
            UState = o.State;  
        }

        /// <summary>
        /// A null sender is ignored. Otherwise the progress fields are refreshed and the song
        /// details are taken from the uploaded file name.
        /// </summary>
        void Instance_OnAddEvent(object sender, MyEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            UpLoadInfo o = (UpLoadInfo)sender;
            FileSize = o.FileSize;
            ReadySize = o.ReadySize;
            Speed = "上传速度：" + o.GetCspeed;
            Ready = "已完成:" + o.GetReadySize + "/" + o.GetSize;
            UState = o.State;
            // RemoveEmptyEntries drops empty pieces, so "A--B-C-D.mp3" still yields four parts.
            string[] ss = o.FileName.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            #region 赋值
            UploadMusicName = ss[0];
            UplaodMusicSinger = ss[1];
            UplaodMusicLanguage = ss[2];
            // For "Love-Tom-Chinese-Pop.mp3" the parts give name Love, singer Tom, language
            // Chinese, and theme "Pop", the text before the last dot.
            UploadMusicTheme = ss[3].Substring(0,ss[3].LastIndexOf('.'));
            // Becomes the Upload_Path of the saved record, for example
            // "user1\Love-Tom-Chinese-Pop.mp3". It stays "" until an add event arrives.
            savepath = o.UserName + "\\" + o.FileName;
            #endregion
        }
        void Instance_OnComplete(object sender, MyEventArgs e)
        {
            OnUpload();
        }
        /// <summary>
        /// Raises the event only when something has subscribed.
        /// </summary>
        private void OnUpload()
        {
            if (this.UploadCompleteEvent != null)
            {
                this.UploadCompleteEvent();
            }
        }

        #endregion

        #region 命令

        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {

                    _openCommand = new RelayCommand(param => this.OpenFile());

                }
                return _openCommand;
            }
        }

        public ICommand UploadCommand
        {
            get
            {
                if (_uploadCommand == null)
                {
                    _uploadCommand = new RelayCommand(param => this.UploadFile());
                }
                return _uploadCommand;
            }
        }
        /// <summary>
        /// 保存信息
        /// </summary>
        public ICommand AddUploadMusicCommand
        {
            get
            {
                if (_addUplaodMusicCommand == null)
                {
                    _addUplaodMusicCommand = new RelayCommand(param => this.AddUploadMusic());
                }
                return _addUplaodMusicCommand;
            }
        }        

        #endregion

        #region 方法
        /// <summary>
        /// Does nothing unless the last reported state is UpLoading, so a second stop request has
        /// no effect.
        /// </summary>
        private void StopUpload()
        {
            if (UState == UpLoadState.UpLoading)
            {
                //暂停上传
                MemberUploadManager.Instance.Stop();
            }
        }
        private string savepath = "";
        /// <summary>
        /// Builds the record from values filled in by Instance_OnAddEvent and by the progress
        /// events, along with the current user and store. An exception and a false result both end
        /// with the same on-screen message, and only the exception is logged. On success nothing
        /// visible changes here.
        /// </summary>
        private void AddUploadMusic()
        {
            bool success = false;
            ShowUploadMusic uploadmusic = new ShowUploadMusic();
            uploadmusic.Upload_Name = UploadMusicName;
            uploadmusic.Upload_Path = savepath;
            uploadmusic.Upload_Size = FileSize;
            uploadmusic.Upload_Theme = UploadMusicTheme;
            uploadmusic.Upload_Uid = Global.Instance.UID;
            uploadmusic.Upload_Language = UplaodMusicLanguage;
            // Uses local time at the moment of saving, not the time the upload finished.
            uploadmusic.Upload_Date = DateTime.Now;
            uploadmusic.Upload_Singer = UplaodMusicSinger;
            try
            {
                // A false result is shown to the user below.
                success = _umAccess.AddUploadMusic(uploadmusic, Global.Instance.StoreId);
            }
            catch (Exception ex)
            {
                // A failure is logged and a message is shown on screen.
                Common.com.ClassLoger.Error("CloudClient", "UploadMusicViewModel.AddUploadMusic()" + ex.Message);
                this.ErrorMsg = "保存失败";
                IsVisible = Visibility.Visible;
                return;
            }
            if (!success)
            {
                this.ErrorMsg = "保存失败";
                IsVisible = Visibility.Visible;
            }
        }
        /// <summary>
        /// The dialog is created once and reused, so it reopens in the folder last used. Cancelling
        /// leaves FilePath unchanged.
        /// </summary>
        private void OpenFile()
        {
            if (this._fileDialog == null)
            {
                this._fileDialog = new OpenFileDialog();
            }
            // Restricts the picker to .mpg, .wma, .mp3 and .ts files.
            this._fileDialog.Filter = "雷石歌曲格式(*.mpg;*.wma;*.mp3;*.ts)|*.mpg;*.wma;*.mp3;*.ts";
            if (this._fileDialog.ShowDialog() == DialogResult.OK)
            {
                this.FilePath = this._fileDialog.FileName;
            }
        }

        /// <summary>
        /// Refuses when no user is signed in, then validates FilePath before asking the data layer
        /// for the target path and queueing the file. Progress afterwards arrives only through the
        /// manager's events.
        /// </summary>
        private void UploadFile()
        {
            // A UID of zero or less returns without setting any error text.
            if (Global.Instance.UID <= 0)
            {
                Flag = false;
                return;
            }
            if (this.IsValid)
            {
                IsVisible = Visibility.Collapsed;
                Flag = true;
                //获取目标路径
                string rpath =  _umAccess.GetUploadPath(Global.Instance.UID, Global.Instance.StoreId);
               MemberUploadManager.Instance.AddUpLoad(this.FilePath, rpath);                
            }
            else
            {
                Flag = false;
                // Shows only the first failing message that Error returns.
                this.ErrorMsg = this.Error;
                IsVisible = Visibility.Visible;
            }
        }


        /// <summary>
        /// 获取验证的属性列表
        /// </summary>
        protected string[] ValidatedProperties()
        {
            // FilePath is the only property that Error checks.
            return new string[] { "FilePath" };
        }

        /// <summary>
        /// 属性值验证器
        /// </summary>
        protected string GetValidationError(string propertyName)
        {
            string error = "";
            switch (propertyName)
            {
                case "FilePath":
                    error = ValidationFile();
                    break;
            }
            return error;
        }

        /// <summary>
        /// Checks run in order: empty, then missing file, then name pattern, and only the first
        /// failure is reported.
        /// </summary>
        private string ValidationFile()
        {
            string error = "";
            if (string.IsNullOrEmpty(FilePath))
            {
                error = "文件不能为空";
            }
            else if (!File.Exists(FilePath))
            {
                error = "文件不存在";
            }
            else
            {
                // Expects four dash-separated word runs, then any single character (the dot is
                // unescaped), then more word characters. "Love-Tom-Chinese-Pop.mp3" matches, while
                // "Love-Tom-Chinese.mp3" does not.
                Regex rex = new Regex(@"^\w+-\w+-\w+-\w+.\w+$");
                // If the path has no backslash, LastIndexOf gives -1, so the whole path is tested.
                string filename = FilePath.Substring(FilePath.LastIndexOf("\\") + 1);
                var result = rex.Match(filename);
                if (!result.Success)
                {
                    error = "文件名的格式 歌曲名-歌星名-语言+文件类型";
                }
            }
            return error;
        }
        #endregion

        #region  IDataErrorInfo 成员

        /// <summary>
        /// Returns the first non-empty message across ValidatedProperties, or null when every
        /// property passes. IsValid relies on that null.
        /// </summary>
        public string Error
        {
            get
            {
                foreach (string propertyName in this.ValidatedProperties())
                {
                    string error = this.GetValidationError(propertyName);
                    if (!string.IsNullOrEmpty(error))
                    {
                        return error;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns "" rather than null for a valid property, so bindings show no error.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                return this.GetValidationError(propertyName);
            }
        }

        #endregion
    }
}
