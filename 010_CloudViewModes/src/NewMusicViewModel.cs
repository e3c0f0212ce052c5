/*
 * Drives a WPF view of newly available cloud music. It loads a filtered, paged song list and a set
 * of song-count summaries, and queues chosen songs for download. QueryMusic runs GetMusic through
 * AnsyHelper and passes the page to helper_Executed, which fills Musics and raises LoadComplete.
 * QueryMusicInfo runs GetCount, which refreshes the shared ShowMusicCommon counters and raises
 * GetCountComplete. Each download path checks the local count of queued tasks against a cap of 100
 * before handing songs to DownLoadHelper.Instance.Add, and down_Executed turns the integer result
 * into a message. The filter properties, IsLoading and the IsChecked flag on each ShowMusic are
 * the state these paths share.
 */
using Cloud.CustomerControl;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.UpLoad;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Cloud.ViewModes.Client;

namespace Cloud.ViewModes
{
  /// <summary>
  /// Every filter property is read when a query or download runs, not when it is set. Changing one
  /// has no effect until the next QueryCommand or DownLoadAllCommand.
  /// </summary>
  public class NewMusicViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Reads the local download-task count and the cloud song details. It is created once in
        /// the constructor and used by every query and download path.
        /// </summary>
        MusicAccess _musicAccess;
        Visibility _isLoading;

        private ObservableCollection<ShowMusic> _musics;
        private string _keyword;
        private int _pageIndex;
        private int _pagecount;
        private ShowMusic _selectedItem;
        RelayCommand _queryCommand;
        RelayCommand _checkAllMusicCommand;
        RelayCommand _checkAll;
        RelayCommand _downLoad;
        RelayCommand _singleDownCmd;
        RelayCommand _downLoadAll;
        /// <summary>
        /// Holds the single instance. The constructor is private, so Instance is the only way to
        /// get one.
        /// </summary>
        private static NewMusicViewModel _instance;
        DateTime _btime;
        DateTime _etime;
        int _hotsort;
        /// <summary>
        /// _musicType and _newsong start at -1 and go unchanged into the GetList filters until
        /// something sets them.
        /// </summary>
        int _musicType = -1;
        string _lname;
        string _themename;
        bool _flag;
        int _newsong = -1;
        /// <summary>
        /// Creates the view model on the first read, which also starts both initial queries from
        /// the constructor. Later reads return the same object.
        /// </summary>
        public static NewMusicViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NewMusicViewModel();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Filter defaults are set before the two queries start, because GetMusic reads them.
        /// PageIndex 1 lets the first result set PageCount and raise LoadComplete, and the date
        /// range from 1 January 1970 to now excludes no song by date. Both queries are only started
        /// here; their results arrive later through the helper_Executed handlers.
        /// </summary>
        private NewMusicViewModel()
        {
            Flag = false;
            PageIndex = 1;
            _musicAccess = new MusicAccess();
           
            ETime = DateTime.Now;
            BTime = new DateTime(1970, 1, 1);
            HotSort = 0;
            ColdState = Visibility.Hidden;
            QueryMusicInfo();
            QueryMusic();
        }

        public bool Flag
        {
            get
            {
                return _flag;
            }
            set
            {
                _flag = value;
                OnPropertyChanged("Flag");
            }
        }

        public string Lname
        {
            get
            {
                return _lname;
            }
            set
            {
                _lname = value;
                OnPropertyChanged("Lname");
            }
        }

        public string ThemeName
        {
            get
            {
                return _themename;
            }
            set
            {
                _themename = value;
                OnPropertyChanged("ThemeName");
            }
        }
        public Visibility IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Returns the shared ShowMusicCommon counters that GetCount fills. The setter discards the
        /// value and only raises the change notification, so bindings re-read the shared instance.
        /// </summary>
        public ShowMusicCommon MusicCommon
        {
            get
            {
                return ShowMusicCommon.Instance;
            }
            set
            {
                OnPropertyChanged("MusicCommon");
            }
        }

        public string KeyWord
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
                OnPropertyChanged("KeyWord");
            }
        }

        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                _pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// Taken from client settings on each read and passed to GetList by GetMusic.
        /// </summary>
        public int PageSize
        {
            get
            {
                return ClientSettingHelper.Setting.PageSize;
            }
        }

        /// <summary>
        /// Set from GetList's count only when page 1 loads, so moving to later pages keeps the
        /// first page's value.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pagecount;
            }
            set
            {
                _pagecount = value;
                OnPropertyChanged("PageCount");
            }
        }
        public ObservableCollection<ShowMusic> Musics
        {
            get
            {
                return _musics;
            }
            set
            {
                _musics = value;
                OnPropertyChanged("Musics");
            }
        }

        public ShowMusic SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        public DateTime BTime
        {
            get
            {
                return _btime;
            }
            set
            {
                _btime = value;
                OnPropertyChanged("BTime");
            }
        }

        public DateTime ETime
        {
            get
            {
                return _etime;
            }
            set
            {
                _etime = value;
                OnPropertyChanged("ETime");
            }
        }

        /// <summary>
        /// HotSort, Status and NewSong are stored without change notification. They only take
        /// effect when GetMusic next runs.
        /// </summary>
        public int HotSort
        {
            get
            {
                return _hotsort;
            }
            set
            {
                _hotsort = value;
            }
        }
      
        private int _status;
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int NewSong
        {
            get { return _newsong; }
            set { _newsong = value; }
        }

        #region 查询后选中的翻唱乐曲
       
        /// <summary>
        /// Holds the songs staged for download from the query result. Each DownColdMusic or
        /// DownColdMusicALL call replaces it with a new collection.
        /// </summary>
        private ObservableCollection<ShowMusic> _downcoldmusics;
        RelayCommand _downcoldCommand;
        RelayCommand _downcoldALLCommand;
        private Visibility _coldstate;
        //查询后选中的单选或checkbox多选下载
        public ICommand DownColdMusicCommand
        {
            get
            {
                if (_downcoldCommand == null)
                {
                    _downcoldCommand = new RelayCommand(param => this.DownColdMusic());
                }
                return _downcoldCommand;
            }
        }
        //查询后选中的选中下载
        public ICommand DownColdMusicALLCommand
        {
            get
            {
                if (_downcoldALLCommand == null)
                {
                    _downcoldALLCommand = new RelayCommand(param => this.DownColdMusicALL());
                }
                return _downcoldALLCommand;
            }
        }
        /// <summary>
        /// Shown by the staging paths once DownColdMusics is filled. Hidden by the constructor and
        /// by the direct download paths.
        /// </summary>
        public Visibility ColdState
        {
            get
            {
                return _coldstate;
            }
            set
            {
                _coldstate = value;
                OnPropertyChanged("ColdState");
            }
        }
        public ObservableCollection<ShowMusic> DownColdMusics
        {
            get
            {
                return _downcoldmusics;
            }
            set
            {
                _downcoldmusics = value;
                OnPropertyChanged("DownColdMusics");
            }
        }
        /// <summary>
        /// Runs only if fewer than 100 tasks are queued. With no SelectedItem, every checked song
        /// in Musics is staged and ColdState is left as it is. With a SelectedItem whose Operation
        /// is "2" or "3", the call goes to DownSingle instead of staging. Otherwise only the
        /// selected song is staged, every check in Musics is cleared and ColdState is shown.
        /// </summary>
        private void DownColdMusic()
        {

            //下载任务数量 查询本地数据库
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return; ;
            }
            // Replaced before either branch, so an earlier staging is dropped even when nothing
            // new gets added.
            DownColdMusics = new ObservableCollection<ShowMusic>();
            if (null == SelectedItem)  //判断选中单个还是集合
            {
                if (Musics == null)
                {
                    return;
                }
                foreach (var music in Musics)
                {
                    if (music.IsChecked)
                    {
                        DownColdMusics.Add(music);
                    }
                }

            }
            else//单个
            {
                if (SelectedItem.Operation == "3" || SelectedItem.Operation == "2")
                {
                    DownSingle();
                    return;
                }
                SelectedItem.IsChecked = false;
                DownColdMusics.Add(SelectedItem);
                foreach (var musicList in Musics)
                {
                    musicList.IsChecked = false;
                }
                ColdState = Visibility.Visible;
            }


        }
        /// <summary>
        /// Stages the checked songs whose Operation is "0", but only as many as fit under the cap
        /// of 100 queued tasks. The local count is read once and then raised for each qualifying
        /// song. With 97 queued and five qualifying songs checked, three are staged and the last
        /// two are unchecked and left out. Every song that is not staged ends unchecked, so the
        /// page shows no selection afterwards.
        /// </summary>
        private void DownColdMusicALL()
        {
            if (Musics == null)
            {
                return;
            }
            // Checked before the cap, so an empty selection is reported first.
            if (Musics.Where(s => s.IsChecked).Count() == 0)
            {
                ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return;
            }
            int downing = 0;
            //下载任务数量 查询本地数据库
            downing = _musicAccess.GetDownFileNumber();
            if (downing >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return; ;
            }
            DownColdMusics = new ObservableCollection<ShowMusic>();
            // By this point the staging list is already empty, so a UID of zero or less leaves
            // nothing staged.
            if (Global.Instance.UID <= 0 || Musics == null)
            {
                return;
            }
            else
            {
                foreach (var music in Musics)
                {
                    if (music.IsChecked && music.Operation == "0")
                    {
                        if (music.IsChecked)
                        {
                            if (downing >= 100)
                            {
                                music.IsChecked = false;
                            }
                            else
                            {
                                music.IsChecked = false;
                                DownColdMusics.Add(music);
                            }
                            downing++;
                        }
                    }
                    else
                    {
                        music.IsChecked = false;
                    }
                }
                ColdState = Visibility.Visible;
            }
        }
        //查询后选中的全选
        private void CheckColdMusic()
        {
            if (DownColdMusics == null || DownColdMusics.Count == 0)
            {
                return;
            }
            bool flag = false;
            foreach (var music in DownColdMusics)
            {
                if (music.IsChecked)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                foreach (var musicList in DownColdMusics)
                {
                    musicList.IsChecked = false;
                }
            }
            else
            {
                foreach (var musicList in DownColdMusics)
                {
                    musicList.IsChecked = true;
                }
            }
        }
  
        #endregion 

        

        //----------------方法------------------
        //下载
        private void DownLoadMusic()
        {
            if (Global.Instance.UID <= 0 || Musics == null||Musics.Count==0)
            {
                return;
            }
            if (Musics.Where(s => s.IsChecked).Count() == 0)
            {
                ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return;
            }
            ColdState = Visibility.Hidden;
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += new Asynandler<int>(down_Executed);
            int downing = 0;
            //下载任务数量 查询本地数据库
            downing = _musicAccess.GetDownFileNumber();
            if (downing >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return; ;
            }
            IsLoading = Visibility.Visible;
            // Every song on the page gets ClientBury 1, checked or not.
            foreach (var music in Musics)
            {
                music.ClientBury = 1;  //点击次数
                if (music.IsChecked && music.Operation == "0")
                {
                    if (downing >= 100)
                    {
                        music.IsChecked = false;
                    }
                    downing++;
                }
                else
                {
                    music.IsChecked = false;
                }
            }
            // The whole page is passed with type 1, and the selection travels only as the
            // IsChecked flags set above. Add's result goes to down_Executed.
            helper.AsynDo(DownLoadHelper.Instance.Add, Musics, 1);
        }
        //单首下载
        private void DownSingle()
        {
            bool IsDown = true; ;
            if (Global.Instance.UID <= 0 || SelectedItem == null)
            {
                return;
            }
            if (SelectedItem.Operation == "2")
            {
                return;
            }
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                return;
            }
            if (SelectedItem.Operation == "3" && CustomBox.Show("您下载过该歌曲,您确认要重复下载？", "提示", CustomBoxButtons.OkCancel, CustomBoxIcon.Info, (Window)ManageHelper.MainWindow) != MessageBoxResult.OK)
            {
                IsDown = false;
            }
            if (IsDown)
            {
                IsLoading = Visibility.Visible;
                ColdState = Visibility.Hidden;
                var _downList = new ObservableCollection<ShowMusic>();

                SelectedItem.IsSinger = true;
                SelectedItem.Operation = "0";
                SelectedItem.ClientBury = 1;

                _downList.Add(SelectedItem);
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += new Asynandler<int>(down_Executed);
                helper.AsynDo(AnsyDown, _downList, 1);
            }
        }

        //查询
        RelayCommand _queryMusicInfoCommand;
        /// <summary>
        /// Reruns QueryMusic with the current filter and page values. It leaves the counters alone;
        /// QueryMusicInfoCommand refreshes those.
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param => QueryMusic());
                }
                return _queryCommand;
            }
        }

        //更新新歌全选
        public ICommand CheckAllMusicCommand
        {
            get
            {
                if (_checkAllMusicCommand == null)
                {
                    _checkAllMusicCommand = new RelayCommand(param => CheckColdMusic());
                }
                return _checkAllMusicCommand;
            }
        }
        //新歌全选
        public ICommand CheckAll
        {
            get
            {
                if (_checkAll == null)
                {
                    _checkAll = new RelayCommand(param => Check());
                }
                return _checkAll;
            }
        }
      
        //下载
        public ICommand DownLoad
        {
            get
            {
                if (_downLoad == null)
                {
                    _downLoad = new RelayCommand(param => this.DownLoadMusic());
                }
                return _downLoad;
            }
        }
        //单个下载
        public ICommand SingleDownCmd
        {
            // Unlike the cached commands above, this getter builds a new RelayCommand on every
            // read, and DownLoadAllCommand does the same.
            get
            {
                _singleDownCmd = new RelayCommand(param => DownSingle());
                return _singleDownCmd;
            }
        }

        //更新下载
        public ICommand DownLoadAllCommand
        {
            get
            {
                _downLoadAll = new RelayCommand(param => DownLoadAll());
                return _downLoadAll;
            }
        }
       
        //查询最新歌曲数量
        public ICommand QueryMusicInfoCommand
        {
            get
            {
                if (_queryMusicInfoCommand == null)
                {
                    _queryMusicInfoCommand = new RelayCommand(param => this.QueryMusicInfo());
                }
                return _queryMusicInfoCommand;
            }
        }
       
        public int MusicType
        {
            get { return _musicType; }
            set { _musicType = value; OnPropertyChanged("MusicType"); }
        }

        #region 加载完成事件
   
        /// <summary>
        /// Lets a caller raise LoadComplete again on demand with the current PageCount. Nothing is
        /// raised while PageCount is 0 or less, or while no one has subscribed.
        /// </summary>
        public void ShowPage()
        {
            if (loadCompleteHandler != null && PageCount > 0)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// Keeps a single subscriber: add only takes effect while no handler is attached, so a
        /// second subscription is ignored until the first is removed.
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                if (loadCompleteHandler == null)
                {
                    loadCompleteHandler += value;
                }
            }
            remove
            {
                loadCompleteHandler -= value;
            }
        }


        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;

        /// <summary>
        /// Follows the same single-subscriber rule as LoadComplete.
        /// </summary>
        public event EventHandler<EventArgs> SearchComplete
        {
            add
            {
                if (searchCompleteHandler == null)
                {
                    searchCompleteHandler += value;
                }
            }
            remove
            {
                searchCompleteHandler -= value;
            }
        }
        private event EventHandler<EventArgs> searchCompleteHandler;

        #endregion

        #region 查询最新歌曲数量

        AnsyHelper<int> getCountHelper;
        /// <summary>
        /// Follows the same single-subscriber rule; it receives the count that GetCount returns.
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> GetCountComplete
        {
            add
            {
                if (getCountCompleteHandler == null)
                {
                    getCountCompleteHandler += value;
                }
            }
            remove
            {
                getCountCompleteHandler -= value;
            }
        }
        private event EventHandler<CustomEventArgs<int>> getCountCompleteHandler;

        /// <summary>
        /// Starts GetCount through a new helper stored in getCountHelper, replacing any earlier
        /// one. The result reaches helper_Executed(int).
        /// </summary>
        private void QueryMusicInfo()
        {
            getCountHelper = new AnsyHelper<int>();
            getCountHelper.Executed += new Asynandler<int>(helper_Executed);
            getCountHelper.AsynDo(GetCount);
        }
        /// <summary>
        /// Forwards GetCount's result to the GetCountComplete subscriber, if one is attached. The
        /// Asynandler&lt;int&gt; delegate type selects this overload; the collection overload below
        /// serves QueryMusic.
        /// </summary>
        private void helper_Executed(int sender, EventArgs e)
        {
            if (getCountCompleteHandler != null)
            {
                getCountCompleteHandler(this, new CustomEventArgs<int>(sender));
            }
        }
        /// <summary>
        /// Refreshes the shared ShowMusicCommon counters from KaraokGetMusicInfo and returns
        /// LostMusic as an int. The replace count comes from MusicStateList's ReplaceList, not from
        /// the database result. If the call throws, or returns null so the next line throws, the
        /// error is logged and the counters stay as they were. The previously stored LostMusic is
        /// then returned, or 0 if it does not parse.
        /// </summary>
        private int GetCount()
        {
            MusicInfoState mis = null;
            try
            {
                mis = _musicAccess.KaraokGetMusicInfo();
                mis.replace = MusicStateList.Ins.ReplaceList.Count;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetCount()+" + ex.Message);
            }
            if (mis != null)
            {
                ShowMusicCommon.Instance.LastDate = mis.lasttime.ToShortDateString();
                ShowMusicCommon.Instance.ReplaceMusic = ValidHelper.ToStr(mis.replace);
                ShowMusicCommon.Instance.TotalMusic = ValidHelper.ToStr(mis.total);
                ShowMusicCommon.Instance.LostMusic = ValidHelper.ToStr(mis.newtotal);

                ShowMusicCommon.Instance.CloudMusic = ValidHelper.ToStr(mis.cloudtotal);
                // Local songs are what remains of the total after the new and cloud songs: total
                // 500, newtotal 120 and cloudtotal 80 give 300.
                ShowMusicCommon.Instance.LocalMusic = ValidHelper.ToStr(mis.total-mis.newtotal-mis.cloudtotal);
            }
            return ValidHelper.TryToInt(ShowMusicCommon.Instance.LostMusic, 0);
        }
        #endregion

        #region 获取数据列表
        AnsyHelper<ObservableCollection<ShowMusic>> queryExecuteHelper;
        /// <summary>
        /// Clears Musics and shows the loading state before the fetch, so the old page is not shown
        /// while GetMusic runs. helper_Executed puts the result back.
        /// </summary>
        private void QueryMusic()
        {
            IsLoading = Visibility.Visible;
            Musics = null;
            queryExecuteHelper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            queryExecuteHelper.Executed += new Asynandler<ObservableCollection<ShowMusic>>(helper_Executed);
            queryExecuteHelper.AsynDo(GetMusic);
        }

        /// <summary>
        /// Fills the list and hides the loading state. It raises LoadComplete only for page 1, the
        /// one page where GetMusic also sets PageCount.
        /// </summary>
        void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            Musics = sender;
            IsLoading = Visibility.Collapsed;
            if (loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }
        /// <summary>
        /// Waits in one-second steps until MusicStateList.Ins.NewList is set, so it holds its
        /// thread for as long as that list stays null.
        /// </summary>
        private ObservableCollection<ShowMusic> GetMusic()
        {
            while (MusicStateList.Ins.NewList == null)
            {
                Thread.Sleep(1000);
            }
            ObservableCollection<ShowMusic> musicList = new ObservableCollection<ShowMusic>();
            int count = 0;
            try
            {
                // GetList picks one page of entries with the view's filters and returns a total
                // through count. Its keys, joined by commas, form the lookup that GetMusicInfo
                // sends with the store id and user id.
                var results = MusicStateList.Ins.GetList(0/*downstate*/, PageIndex, PageSize, Lname, ThemeName,
                    BTime, ETime, MusicType, HotSort, Status, NewSong, "", out count, 0);  //筛选云端数据库对应的wavs
                musicList = _musicAccess.GetMusicInfo(string.Join(",", results.Keys.ToArray()), ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal/*bool类型下载歌曲类型*/, Global.Instance.StoreId, Global.Instance.UID);  //查询云端数据库

                if (PageIndex == 1)
                {
                    PageCount = count;
                }
                // Each song starts at Operation "0". A song already in DownLoadManage's DownDict
                // under its Music_No plus "_0", for example "1234_0", is set to "4" instead.
                foreach (var music in musicList)
                {
                    music.Operation = "0";
                    music.OldOperation = "0";
                    if (DownLoadManage.Instance.DownDict.Keys.Contains(music.Music_No + "_0"))
                    {
                        music.Operation = "4";
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and whatever list exists is returned, which is empty if the
                // lookup itself failed.
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + ex.Message);
            }
            return musicList;
        }

        #endregion

        #region 全选
        //新歌全选
        private void Check()
        {
            if (Musics == null || Musics.Count == 0)
            {
                return;
            }

            bool flag = false;
            foreach (var music in Musics)
            {
                if (music.IsChecked)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                foreach (var music in Musics)
                {
                    music.IsChecked = false;
                }
            }
            else
            { 
                foreach (var music in Musics)
                {
                    music.IsChecked = true;
                }
            }
        }
        #endregion


        /// <summary>
        /// Handles Add's result for every download path. It hides the loading state and shows a
        /// message for codes -1 to -5. Both -1 and -3 report an insufficient package, and -4 shows
        /// Global.Instance.paymentError. Any other value shows nothing.
        /// </summary>
        void down_Executed(int sender, EventArgs e)
        {
            IsLoading = Visibility.Collapsed;
            switch (sender)
            {
                case -2:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                    break;
                case -3:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                    break;
                case -1:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                    break;
                case -4:
                    ShowMessageBox(this, new MessageBoxArgs(Global.Instance.paymentError,"提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                    break;
                case -5:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，当前不是下载时间！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Info));
                    break;
            }
        }
      
        /// <summary>
        /// Wraps DownLoadHelper.Instance.Add so it can be handed to AsynDo together with a list and
        /// a type.
        /// </summary>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type)
        {
            return DownLoadHelper.Instance.Add(mlist, type);
        }
     
        //下载更新
        bool _isComplete = true;
        /// <summary>
        /// _isComplete keeps DownLoadAll from starting a second run before GetUpdate ends.
        /// GetUpdate sets it back after a success and after a logged failure alike.
        /// </summary>
        AnsyHelper<int> updateHelper;
        /// <summary>
        /// Does nothing with a UID of zero or less, or while an earlier run is still pending.
        /// Otherwise it shows the loading state and starts GetUpdate through a new helper, whose
        /// result goes to down_Executed.
        /// </summary>
        private void DownLoadAll()
        {
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            if (_isComplete)
            {
                _isComplete = false;
                IsLoading = Visibility.Visible;
                updateHelper = new AnsyHelper<int>();
                updateHelper.Executed += new Asynandler<int>(down_Executed);
                updateHelper.AsynDo(GetUpdate);
            }

        }
        /// <summary>
        /// Queues every song that matches the current name, theme, date and type filters, not just
        /// one page, using the GetList overload without paging. The songs go to Add with type 0,
        /// unlike the type 1 used by the page and single-song paths. An exception is logged and
        /// leaves count at 0, which down_Executed ignores.
        /// </summary>
        private int GetUpdate()
        {
            int count = 0;
            ObservableCollection<ShowMusic> mlist = new ObservableCollection<ShowMusic>();
            try
            {
                List<ShowMusic> results = MusicStateList.Ins.GetList(0/*downstate*/, Lname, ThemeName,
                   BTime, ETime, MusicType);
                if (results.Count > 0)
                {
                    foreach (var song in results)
                    {
                        mlist.Add(song);
                    }
                }
                count = AnsyDown(mlist, 0);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "ReplaceViewMode.GetUpdate()+" + ex.Message);
            }
            // Loading is hidden here as well as in down_Executed. The guard is released on every
            // path because the catch does not rethrow.
            IsLoading = Visibility.Collapsed;
            _isComplete = true;
            return count;
        }
        //验证表头
        public string Error
        {
            // Returning null here and from the indexer below means no object-level error and no
            // column error, so bindings that validate through IDataErrorInfo never show one.
            get { return null; }
        }
        public string this[string columnName]
        {
            get { return null; }
        }
    }
}
