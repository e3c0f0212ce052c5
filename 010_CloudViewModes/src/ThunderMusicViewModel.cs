/*
 * Drives a paged music list with download actions for a WPF view, exposed as one shared instance.
 * The constructor starts two asynchronous loads through AnsyHelper. One reads a count from
 * ShowMusicCommon.Instance.LostMusic and reports it through GetCountComplete. The other fetches a
 * page of ShowMusic rows from MusicAccess, sets each row's Operation code from
 * Client.MusicStateList and the download manager, and publishes the rows through Musics and
 * LoadComplete. Commands bound to the view toggle check marks, queue checked, selected or filtered
 * songs through DownLoadHelper.Instance.Add, and build a second list, DownColdMusics, revealed
 * through ColdState. Most download paths refuse new work once MusicAccess reports 100 or more
 * files, and down_Executed turns negative result codes into warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Threading;
using System.Windows.Forms;

using Cloud.ShowModels;
using Cloud.Foundations;
using Cloud.CustomerControl;
using Common.com;
using Cloud.DataAccess;
using System.Collections.ObjectModel;

namespace Cloud.ViewModes
{
    public class ThunderMusicViewModel : ViewModelBase, IDataErrorInfo
    {
        #region event
        /// <summary>
        /// Backing delegate for LoadComplete, raised with PageCount from the collection overload of
        /// helper_Executed and from ShowPage.
        /// </summary>
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                // A handler is attached only when none is present, so a second subscriber is
                // ignored until the first is removed. SearchComplete and GetCountComplete follow
                // the same pattern.
                if (this.loadCompleteHandler == null)
                {
                    this.loadCompleteHandler += value;
                }
            }
            remove { this.loadCompleteHandler -= value; }
        }

        private event EventHandler<EventArgs> searchCompleteHandler;
        public event EventHandler<EventArgs> SearchComplete
        {
            add
            {
                if (this.searchCompleteHandler == null)
                {
                    this.searchCompleteHandler += value;
                }
            }
            remove { this.searchCompleteHandler -= value; }
        }
        /// <summary>
        /// Raised by the int overload of helper_Executed, carrying the value returned by GetCount.
        /// </summary>
        private event EventHandler<CustomEventArgs<int>> getCountCompleteHandler;
        public event EventHandler<CustomEventArgs<int>> GetCountComplete
        {
            add
            {
                if (this.getCountCompleteHandler == null)
                {
                    this.getCountCompleteHandler += value;
                }
            }
            remove { this.getCountCompleteHandler -= value; }
        }
        #endregion
        private MusicAccess _musicAccess;
        /// <summary>
        /// Starts at -1. NewSong exposes this value without raising a change notification.
        /// </summary>
        private int _newsong = -1;
        private MusicThemeAccess _musicThemeAccess;
        private Visibility _isLoading;
        private ObservableCollection<ShowMusic> _musics;
        private string _keyword;
        private int _pageIndex;
        private int _pagecount;
        private ShowMusic _selectedItem;
        private RelayCommand _queryCommand;
        private RelayCommand _checkAll;
        private RelayCommand _downLoad;
        private RelayCommand _singleDownCmd;
        private RelayCommand _downLoadAll;
        /// <summary>
        /// The single shared instance, created lazily by Instance because the constructor is
        /// private.
        /// </summary>
        private static ThunderMusicViewModel _instance;
        private DateTime _btime;
        private DateTime _etime;
        private int _hotsort;
        private string _lname;
        private string _themename;
        private bool _flag;
        /// <summary>
        /// Guard for DownLoadAll. It is false while a GetUpdate run is in progress and is set back
        /// to true at the end of GetUpdate.
        /// </summary>
        private Boolean _isComplete = true;
        private RelayCommand _queryMusicInfoCommand;
        private int _status;
        private int _musicType;
        private ObservableCollection<ShowMusic> _downcoldmusics;
        private RelayCommand _downcoldCommand;
        private RelayCommand _downcoldALLCommand;
        private RelayCommand _checkAllMusicCommand;

        /// <summary>
        /// Private, so Instance is the only way to obtain the view model.
        /// </summary>
        private ThunderMusicViewModel()
        {
            ColdState = Visibility.Hidden;
            Flag = false;
            PageIndex = 1;
            // _musicAccess and PageIndex must be set before QueryMusic runs, because GetMusic
            // reads both when it fetches the first page.
            _musicAccess = new MusicAccess();
            // The default filter range runs from 1970-01-01 to the moment of construction. BTime
            // and ETime are passed to GetList in GetUpdate.
            ETime = DateTime.Now;
            BTime = new DateTime(1970, 1, 1);
            HotSort = 0;
            // Both asynchronous loads start inside the constructor, before the first read of
            // Instance returns.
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

        /// <summary>
        /// Creates the instance on its first read, which also starts the initial loads; later reads
        /// return the same object.
        /// </summary>
        public static ThunderMusicViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ThunderMusicViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loading
        /// </summary>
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
        /// 音乐信息统计
        /// </summary>
        public ShowMusicCommon MusicCommon
        {
            get
            {
                // Always returns ShowMusicCommon.Instance. The setter discards the assigned value
                // and only raises a change notification, which makes the view re-read the shared
                // object.
                return ShowMusicCommon.Instance;
            }
            set
            {
                OnPropertyChanged("MusicCommon");
            }
        }

        /// <summary>
        /// KeyWord
        /// </summary>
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

        /// <summary>
        /// PageIndex
        /// </summary>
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
        /// PageSize
        /// </summary>
        public int PageSize
        {
            get
            {
                // Read from ClientSettingHelper.Setting on every access, so a settings change
                // applies to the next query.
                return ClientSettingHelper.Setting.PageSize;
            }
        }
        /// <summary>
        /// PageCount
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pagecount;
            }
            set
            {
                // Filled by GetMusic only when page 1 is fetched, and passed on through
                // LoadComplete and ShowPage.
                _pagecount = value;
                OnPropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Get Musics
        /// </summary>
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
        /// The HotSort, Status and NewSong setters raise no change notification, unlike the
        /// properties around them.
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

        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        public int NewSong
        {
            get
            {
                return _newsong;
            }
            set
            {
                _newsong = value;
            }
        }
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    // Reruns QueryMusic. Because GetMusic reads the current PageIndex, setting
                    // PageIndex before executing this command selects the page that is fetched.
                    this._queryCommand = new RelayCommand(param => QueryMusic());
                }
                return _queryCommand;
            }
        }

        public ICommand CheckAll
        {
            get
            {
                if (_checkAll == null)
                {
                    this._checkAll = new RelayCommand(param => Check());
                }
                return _checkAll;
            }
        }
        /// <summary>
        /// DownLoad
        /// </summary>
        public ICommand DownLoad
        {
            get
            {
                if (_downLoad == null)
                {
                    this._downLoad = new RelayCommand(param => DownLoadMusic());
                }
                return _downLoad;
            }
        }

        /// <summary>
        /// 雷达下载
        /// </summary>
        public ICommand SingleDownCmd
        {
            get
            {
                // A new RelayCommand is built on every read of this property, unlike the commands
                // that are cached in their fields.
                _singleDownCmd = new RelayCommand(param => DownSingle());
                return _singleDownCmd;
            }
        }
        /// <summary>
        /// QueryUnit
        /// </summary>
        public ICommand QueryMusicInfoCommand
        {
            get
            {
                if (_queryMusicInfoCommand == null)
                {
                    this._queryMusicInfoCommand = new RelayCommand(param => QueryMusicInfo());
                }
                return _queryMusicInfoCommand;
            }
        }
        public int MusicType
        {
            get
            {
                return _musicType;
            }
            set
            {
                _musicType = value;
                OnPropertyChanged("MusicType");
            }
        }
        /// <summary>
        /// 一键全部下载
        /// </summary>
        public ICommand DownLoadAllCommand
        {
            get
            {
                // Also rebuilt on every read instead of being cached.
                _downLoadAll = new RelayCommand(param => DownLoadAll());
                return _downLoadAll;
            }
        }

        public void ShowPage()
        {
            // LoadComplete is re-raised only when a handler is attached and PageCount is positive;
            // for example, a PageCount of 0 raises nothing.
            if (loadCompleteHandler != null && PageCount > 0)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// QueryUnitThread
        /// </summary>
        private void QueryMusicInfo()
        {
            // The int result of GetCount reaches the int overload of helper_Executed through the
            // helper's Executed event.
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += new Asynandler<int>(helper_Executed);
            helper.AsynDo(GetCount);
        }
        void helper_Executed(int sender, EventArgs e)
        {
            // Forwards the count as the event value to GetCountComplete subscribers, if any are
            // attached.
            if (getCountCompleteHandler != null)
            {
                getCountCompleteHandler(this, new CustomEventArgs<int>(sender));
            }
        }
        private int GetCount()
        {
            // Converts LostMusic to an int, with 0 passed as the fallback argument.
            return ValidHelper.TryToInt(ShowMusicCommon.Instance.LostMusic, 0);
        }
        /// <summary>
        /// QueryMusicThread
        /// </summary>
        private void QueryMusic()
        {
            // Shows the loading indicator and clears Musics, so the view empties before the new
            // page arrives.
            IsLoading = Visibility.Visible;
            Musics = null;
            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed += new Asynandler<ObservableCollection<ShowMusic>>(helper_Executed);
            helper.AsynDo(GetMusic);
        }

        void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            // Publishes the fetched rows and hides the loading indicator. LoadComplete fires only
            // for page 1, the only page for which GetMusic refreshes PageCount.
            Musics = sender;
            IsLoading = Visibility.Collapsed;
            if (loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }
        private ObservableCollection<ShowMusic> GetMusic()
        {
            // Polls once a second until Client.MusicStateList.Ins.NewList is non-null. There is no
            // timeout, so the load waits for as long as that list stays null.
            while (Client.MusicStateList.Ins.NewList == null)
            {
                Thread.Sleep(1000);
            }
            ObservableCollection<ShowMusic> Ls = new ObservableCollection<ShowMusic>();
            int musicCount = 0;
            try
            {
                // musicCount comes back through the out parameter and is kept as PageCount only
                // when PageIndex is 1.
                Ls = _musicAccess.GetThunderMusicList(PageIndex, PageSize, ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal, out musicCount);
                if (PageIndex == 1)
                {
                    PageCount = musicCount;
                }
                foreach (ShowMusic m in Ls)
                {
                    // Operation starts at "2", and each later matching check overwrites it, so the
                    // last match wins. For example, a key found in both ReplaceList and DownList
                    // ends as "3", and an entry in DownDict forces "4" over all the others.
                    m.Operation = "2";
                    // Music_No is converted to an int key, with -1 as the fallback argument, and
                    // that key is looked up in each state list.
                    int key = ValidHelper.TryToInt(m.Music_No, -1);
                    if (Client.MusicStateList.Ins.ReplaceList != null && Client.MusicStateList.Ins.ReplaceList.Keys.Contains(key))
                    {
                        m.Operation = "1";
                    }
                    if (Client.MusicStateList.Ins.NewList != null && Client.MusicStateList.Ins.NewList.Keys.Contains(key))
                    {
                        m.Operation = "0";
                    }
                    if (Client.MusicStateList.Ins.DownList != null && Client.MusicStateList.Ins.DownList.Keys.Contains(key))
                    {
                        m.Operation = "3";
                    }
                    if (Client.MusicStateList.Ins.Prioritynolist != null && Client.MusicStateList.Ins.Prioritynolist.Keys.Contains(key))
                    {
                        // For Prioritynolist, the code is copied from the stored entry rather than
                        // set to a fixed value.
                        m.Operation = Client.MusicStateList.Ins.Prioritynolist[key].Operation;
                    }
                    // DownDict is keyed by a string; for example, a Music_No of "123" gives the
                    // key "123_0".
                    if (FileTransmit.DownManage.DownLoadManage.Instance.DownDict.Keys.Contains(m.Music_No + "_" + 0))
                    {
                        m.Operation = "4";
                    }
                }
            }
            catch (Exception ee)
            {
                // The exception is logged and swallowed. Ls then holds whatever was last assigned,
                // which is the empty collection if the fetch itself threw.
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + ee.Message);
            }
            return Ls;
        }
        //全选及全部取消操作
        private void Check()
        {
            // Acts as a toggle. If any row is checked, all rows are cleared; otherwise all rows
            // are checked. For example, one checked row out of five leads to none checked, and no
            // checked rows out of five leads to all five checked.
            if (Musics == null || Musics.Count == 0)
            {
                return;
            }
            bool flag = false;
            foreach (ShowMusic s in Musics)
            {
                if (s.IsChecked)
                {
                    flag = true;
                }
            }
            if (flag)
            {
                foreach (ShowMusic s in Musics)
                {
                    s.IsChecked = false;
                }
            }
            else
            {
                foreach (ShowMusic s in Musics)
                {
                    s.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// DownLoadThread
        /// </summary>
        private void DownLoadMusic()
        {

            // Returns without any message when the Global UID is not positive or there are no
            // rows.
            if (Global.Instance.UID <= 0 || Musics == null || Musics.Count == 0)
            {
                return;
            }
            // Warns that no download task was selected.
            if (Musics.Where(s => s.IsChecked).Count() == 0)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            ColdState = Visibility.Hidden;
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += new Asynandler<int>(down_Executed);
            // The current number of download files from MusicAccess. At 100 or more, the whole
            // request is refused with a warning.
            int downCount = _musicAccess.GetDownFileNumber();
            if (downCount >= 100)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            IsLoading = Visibility.Visible;
            // Every row is set to ClientBury 5. Only checked rows with Operation "0" stay checked,
            // and only while the running count is below 100. For example, with downCount 98 and
            // three eligible rows, the first two stay checked (at 98 and 99) and the third is
            // unchecked at 100.
            foreach (ShowMusic s in Musics)
            {
                s.ClientBury = 5;
                if (s.IsChecked && s.Operation == "0")
                {
                    if (downCount >= 100)
                    {
                        s.IsChecked = false;
                    }
                    downCount++;
                }
                else
                {
                    s.IsChecked = false;
                }
            }
            // The whole Musics collection is passed to DownLoadHelper.Instance.Add with type 1,
            // with IsChecked now marking only the accepted rows. down_Executed receives the int
            // result.
            helper.AsynDo(DownLoadHelper.Instance.Add, Musics, 1);
        }
        /// <summary>
        /// 雷达下载
        /// </summary>
        private void DownSingle()
        {
            bool flag = true;
            // Returns without any message when the UID is not positive, when nothing is selected,
            // or when the selected row's Operation is "2".
            if (Global.Instance.UID <= 0 || this.SelectedItem == null)
            {
                return;
            }
            if (SelectedItem.Operation == "2")
            {
                return;
            }
            // Refuses with a warning once 100 or more download files are reported.
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            // A row with Operation "3" needs confirmation in a dialog owned by the main window.
            // Cancelling leaves flag false, and nothing is queued.
            if (SelectedItem.Operation == "3" || SelectedItem.Operation == "2")
            {
                if (CustomBox.Show("您下载过该歌曲,您确认要重复下载？", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Warning, (Window)ManageHelper.MainWindow) != MessageBoxResult.OK)
                {
                    flag = false;
                }
            }
            if (flag)
            {
                IsLoading = Visibility.Visible;
                ColdState = Visibility.Hidden;
                ObservableCollection<ShowMusic> ls = new ObservableCollection<ShowMusic>();
                // The selected row is rewritten before queueing: IsSinger is set to true,
                // Operation to "0" and ClientBury to 5. It is then sent alone, in a one-item
                // collection, with type 1.
                SelectedItem.IsSinger = true;
                SelectedItem.Operation = "0";
                SelectedItem.ClientBury = 5;
                ls.Add(SelectedItem);
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += new Asynandler<int>(down_Executed);
                helper.AsynDo(AnsyDown, ls, 1);
            }
        }
        void down_Executed(int sender, EventArgs e)
        {
            // Hides the loading indicator and maps result codes to warnings: -2 means the disk for
            // the download directory may not exist, -1 and -3 mean the plan is insufficient, -4
            // means an authorisation error, and -5 means it is outside download time. Any other
            // value shows nothing.
            IsLoading = Visibility.Collapsed;
            switch (sender)
            {
                case -2:
                    base.ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
                case -3:
                    base.ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
                case -1:
                    base.ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
                case -4:
                    base.ShowMessageBox(this, new MessageBoxArgs("抱歉，微支付授权出错，暂时不支持下载!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
                case -5:
                    base.ShowMessageBox(this, new MessageBoxArgs("抱歉，当前不是下载时间！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
            }
        }
        /// <summary>
        /// 一键下载
        /// </summary>
        private void DownLoadAll()
        {
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            // _isComplete ignores further clicks while GetUpdate runs. Because GetUpdate resets it
            // after the catch block, a caught exception still releases the guard.
            if (_isComplete)
            {
                _isComplete = false;
                IsLoading = Visibility.Visible;
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += new Asynandler<int>(down_Executed);
                helper.AsynDo(GetUpdate);
            }
        }

        int GetUpdate()
        {
            // Builds the batch from Client.MusicStateList.Ins.GetList, called with a first
            // argument of 1 and the Lname, ThemeName, BTime, ETime and MusicType filters. The
            // batch is queued with type 0 through AnsyDown. The method returns 0 if an exception
            // is caught before AnsyDown returns a code.
            int ret = 0;
            ObservableCollection<ShowMusic> Ls = new ObservableCollection<ShowMusic>();
            try
            {
                List<ShowMusic> cc = Client.MusicStateList.Ins.GetList(1, Lname, ThemeName, BTime, ETime, MusicType);
                if (cc.Count > 0)
                {
                    foreach (ShowMusic s in cc)
                    {
                        Ls.Add(s);
                    }
                }
                ret = AnsyDown(Ls, 0);
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudClient", "ReplaceViewMode.GetUpdate()+" + e.Message);
            }
            // The loading indicator is hidden here as well as in down_Executed.
            IsLoading = Visibility.Collapsed;
            _isComplete = true;
            return ret;
        }

        /// <param name="type">0表示一键下载新歌</param>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type)
        {
            // Returns DownLoadHelper's result code unchanged, so down_Executed can map it to a
            // message.
            int ret = DownLoadHelper.Instance.Add(mlist, type);
            return ret;
        }

        /// <summary>
        /// The IDataErrorInfo members both return null, so no validation error is ever reported.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// A Visibility value for the view. The constructor, DownLoadMusic and DownSingle set it to
        /// Hidden, while DownColdMusicALL and the selection path of DownColdMusic set it to
        /// Visible.
        /// </summary>
        public System.Windows.Visibility ColdState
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
        Visibility _coldstate;
        /// <summary>
        /// 全选对冷库数据
        /// </summary>
        public ICommand CheckAllMusicCommand
        {
            get
            {
                if (_checkAllMusicCommand == null)
                {
                    this._checkAllMusicCommand = new RelayCommand(param => CheckColdMusic());
                }
                return _checkAllMusicCommand;
            }
        }
        public ICommand DownColdMusicCommand
        {
            get
            {
                if (_downcoldCommand == null)
                {
                    this._downcoldCommand = new RelayCommand(param => DownColdMusic());
                }
                return _downcoldCommand;
            }
        }
        /// <summary>
        /// 一键下载
        /// </summary>
        public ICommand DownColdMusicALLCommand
        {
            get
            {
                if (_downcoldALLCommand == null)
                {
                    this._downcoldALLCommand = new RelayCommand(param => DownColdMusicALL());
                }
                return _downcoldALLCommand;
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
        private void DownColdMusic()
        {
            // Refuses with a warning once 100 or more download files are reported, before the list
            // is touched.
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            // Rebuilt on every call, so earlier contents are dropped.
            DownColdMusics = new ObservableCollection<ShowMusic>();
            // With no selection, the rows whose IsChecked_Cen is set are collected; a null Musics
            // yields an empty list.
            if (SelectedItem == null)
            {
                foreach (ShowMusic o in Musics ?? Enumerable.Empty<ShowMusic>())
                {
                    if (o.IsChecked_Cen)
                    {
                        DownColdMusics.Add(o);
                    }
                }
            }
            else
            {
                // Rows with Operation "3" or "2" are handed to DownSingle, along with its own
                // guards and confirmation.
                if ((SelectedItem.Operation == "3" || SelectedItem.Operation == "2"))
                {
                    DownSingle();
                    return;
                }
                // Otherwise the selected row alone fills the list, every check mark in Musics is
                // cleared, and ColdState is made visible.
                SelectedItem.IsChecked = false;
                DownColdMusics.Add(SelectedItem);
                foreach (ShowMusic o in Musics)
                {
                    o.IsChecked = false;
                }
                ColdState = Visibility.Visible;
            }
        }
        private void DownColdMusicALL()
        {
            if (Musics == null)
            {
                return;
            }
            // Warns that no download task was selected when no row is checked.
            if (Musics.Where(s => s.IsChecked).Count() == 0)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            int downCount = _musicAccess.GetDownFileNumber();
            if (downCount >= 100)
            {
                base.ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            // The list is cleared before the UID check, so without a positive UID it ends empty
            // and ColdState is left unchanged.
            DownColdMusics = new ObservableCollection<ShowMusic>();
            if (Global.Instance.UID <= 0 || Musics == null)
            {
                return;
            }
            // Every row loses IsChecked_Cen. Checked rows with Operation "0" or "1" are unchecked
            // and, while the running count is below 100, added to DownColdMusics. For example,
            // with downCount 99 and two eligible rows, the first is added and the second is only
            // unchecked.
            foreach (ShowMusic s in Musics)
            {
                s.IsChecked_Cen = false;
                if (s.IsChecked)
                {
                    if (s.Operation == "0" || s.Operation == "1")
                    {
                        if (s.IsChecked)
                        {
                            if (downCount >= 100)
                            {
                                s.IsChecked = false;
                            }
                            else
                            {
                                s.IsChecked = false;
                                DownColdMusics.Add(s);
                            }
                            downCount++;
                        }
                    }
                }
            }
            ColdState = Visibility.Visible;
        }
        private void CheckColdMusic()
        {
            // Uses the same toggle as Check, applied to DownColdMusics instead of Musics; an empty
            // or null list is left alone.
            if (DownColdMusics == null || DownColdMusics.Count == 0)
            {
                return;
            }
            bool flag = false;
            foreach (ShowMusic s in DownColdMusics)
            {
                if (s.IsChecked)
                {
                    flag = true;
                }
            }
            if (flag)
            {
                foreach (ShowMusic s in DownColdMusics)
                {
                    s.IsChecked = false;
                }
            }
            else
            {
                foreach (ShowMusic s in DownColdMusics)
                {
                    s.IsChecked = true;
                }
            }
        }
    }
}
