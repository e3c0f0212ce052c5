/*
 * Backs a paged music ranking list that has one shared instance. A query runs GetMusicList in the
 * background through AnsyHelper, and helper_Executed then publishes the result to Musics and
 * reports the page count to the single LoadComplete subscriber. Filters such as Lname, Theme,
 * HotSort, Status, NewSong, MusicType and the BTime/ETime range are read only when a query or bulk
 * update runs, so they must be set before the command fires. All three download paths (the
 * selected row, the whole current list, and new or replaced ranking songs) go through AnsyDown to
 * DownLoadHelper and hand an integer code to down_Executed. IsLoading is made visible when each
 * background job starts and collapsed when it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ViewModes.Client;
using Common.com;

namespace Cloud.ViewModes
{
    /// <summary>
    /// The IDataErrorInfo members below always return null, so bound fields report no validation
    /// errors.
    /// </summary>
    public class MusicSortViewModel : ViewModelBase, IDataErrorInfo
    {
        MusicAccess _musicAcs;
        ObservableCollection<ShowMusic> _musics;
        RelayCommand _singleDownCmd;
        RelayCommand _checkAllCommand;
        /// <summary>
        /// Created lazily on first read through the private constructor, which also starts the
        /// first page query.
        /// </summary>
        private static MusicSortViewModel _instance;
        public new static MusicSortViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MusicSortViewModel();
                }
                return _instance;
            }
        }

        DateTime? _btime;
        DateTime? _etime;
      
        int _pageindex;
        int _pagecount;
        Visibility _isLoading;
        string _keyword;
        int _hotsort;
        /// <summary>
        /// Each of these three filters defaults to -1, which the Status and MusicType docs describe
        /// as querying everything.
        /// </summary>
        int _status = -1;
        int _musicType = -1;
        int _newsong = -1;
        RelayCommand _queryCommand;
        ShowMusic _selectedItem;
        /// <summary>
        /// 下载操作按钮单击事件
        /// </summary>
        RelayCommand _downLoadCommand;

        RelayCommand _downLoadAll;
        private bool _isComplete=true;//请求是否返回 默认值为真

        string _lname;
        string _theme;


        private MusicSortViewModel()
        {
            // PageIndex must be 1 before the first query, because only page 1 sets PageCount and
            // raises LoadComplete.
            PageIndex = 1;
            _musicAcs = new MusicAccess();
            // This first query starts before the dates are cleared, but GetMusicList passes null
            // dates to GetList rather than BTime/ETime, so the order does not change its result.
            QueryMusic();

            // Both dates are already null here; assigning them raises PropertyChanged so that
            // bound date controls refresh.
            ETime = null;
            BTime = null;

        }

        public string Lname
        {
            get { return _lname; }
            set
            {
                _lname = value;
                this.OnPropertyChanged("Lname");
            }
        }

        public string Theme
        {
            get { return _theme; }
            set 
            { 
                _theme = value;
                this.OnPropertyChanged("Theme");

            }
        }

        public ObservableCollection<ShowMusic> Musics
        {
            get { return _musics; }
            set
            {
                _musics = value;
                this.OnPropertyChanged("Musics");
            }
        }

        /// <summary>
        /// 当前页为1
        /// </summary>
        public int PageIndex
        {
            get { return _pageindex; }
            set
            {
                _pageindex = value;
                this.OnPropertyChanged("PageIndex");
            }
        }

        public int PageSize
        {
            // Read from client settings on every access, so each query uses the page size that is
            // current when it runs.
            get { return ClientSettingHelper.Setting.PageSize; }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            // Set from the count returned by GetList only when page 1 is loaded; later pages keep
            // the value from page 1.
            get { return _pagecount; }
            set
            {
                _pagecount = value;
                this.OnPropertyChanged("PageCount");
            }
        }

        public string KeyWord
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                this.OnPropertyChanged("KeyWord");
            }
        }
        

        public Visibility IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }

        public int HotSort
        {
            get { return _hotsort; }
            set
            {
                _hotsort = value;
                this.OnPropertyChanged("HotSort");
            }
        }

        public DateTime? BTime
        {
            get
            {
                return _btime;
            }
            set
            {
                _btime = value;
                this.OnPropertyChanged("BTime");
            }
        }

        public DateTime? ETime
        {
            get
            {
                return _etime;
            }
            set
            {
                _etime = value;
                this.OnPropertyChanged("ETime");
            }
        }

        

        /// <summary>
        /// 选中项
        /// </summary>
        public ShowMusic SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        ///  排行状态（-1代表查询所有）（3代表复活（同新歌上架-通过标签区分）
        /// </summary>
        public int Status
        {
            get { return _status; }
            // Unlike most properties, Status and NewSong raise no change notification when set, so
            // bindings do not see code changes to them.
            set { _status = value; }
        }

        /// <summary>
        /// 是否新歌 -1 查询  0非新歌 1新歌
        /// </summary>
        public int MusicType
        {
            get { return _musicType; }
            set
            {
                _musicType = value;
                this.OnPropertyChanged("MusicType");
            }
        }

        public int NewSong
        {
            get { return _newsong; }
            set { _newsong = value; }
        }

        public ShowMusicCommon MusicCommon
        {
            // Always returns the shared ShowMusicCommon instance; the setter discards the value
            // and only raises a change notification so that bindings read the property again.
            get
            {
                return ShowMusicCommon.Instance;
            }
            set
            {
                this.OnPropertyChanged("MusicCommon");
            }
        }

        /// <summary>
        /// 列表行下载单击事件（仅单首下载）
        /// </summary>
        public ICommand SingleDownCommand
        {
            get
            {
                if (_singleDownCmd == null)
                {
                    _singleDownCmd = new RelayCommand(param => this.SingleDownLoadMusic());
                }
                return _singleDownCmd;
            }
        }

        public ICommand DownLoadCommand
        {
            get
            {
                if (_downLoadCommand == null)
                {
                    _downLoadCommand = new RelayCommand(param => this.DownLoadMusic());
                }
                return _downLoadCommand;
            }
        }

        public ICommand CheckAllCommand
        {
            get
            {
                if (_checkAllCommand == null)
                {
                    _checkAllCommand = new RelayCommand(param => this.CheckAllMusic());
                }
                return _checkAllCommand;
            }
        }
        
        /// <summary>
        /// 查询命令
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param => this.QueryMusic());
                }
                return _queryCommand;
            }
        }

        public ICommand DownLoadAllCommand
        {
            get
            {
                // Builds a new RelayCommand on every read, while the other commands are cached in
                // their field after the first read.
                _downLoadAll = new RelayCommand(param => this.DownLoadAll());
                return _downLoadAll;
            }
        }

        /// <summary>
        /// Raises LoadComplete again with the current PageCount, for example after the subscriber
        /// is rebuilt; nothing happens while the count is 0.
        /// </summary>
        public void ShowPage()
        {
            if (loadCompleteHandler != null && PageCount > 0)
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
        }

        EventHandler<CustomEventArgs<int>> loadCompleteHandler;//加载完成后的吧返回的总页数传到调用类进行生成页码定义的委托
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            // A handler is accepted only while none is attached, so the event has at most one
            // subscriber, and later adds are ignored until that handler is removed.
            add { if (loadCompleteHandler == null) { loadCompleteHandler += value; } }
            remove { loadCompleteHandler -= value; }
        }

        private void QueryMusic()
        {
            IsLoading = Visibility.Visible;
            // Clears the bound list so the view shows nothing while the new page loads.
            Musics = null;
            // Each query uses a new helper, so the Executed subscription ends with that one
            // request.
            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed +=helper_Executed;

            helper.AsynDo(this.GetMusicList);
        }

        void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            Musics = sender;
            IsLoading = Visibility.Collapsed;
            // The page count is reported only for page 1, the only page that recomputes it, so
            // moving to page 2 does not rebuild the page numbers.
            if (loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// 获取排行列表
        /// </summary>
        /// <returns>排行音乐列表</returns>
        private ObservableCollection<ShowMusic> GetMusicList()
        {
            ObservableCollection<ShowMusic> mu = new ObservableCollection<ShowMusic>();
            int sum = 0;
            try
            {
                //查询数据
               Dictionary<int, ShowMusic> mhash=MusicStateList.Ins.GetList(2, PageIndex, PageSize, Lname, Theme, null, null, -1, HotSort, Status, NewSong, "",
                    out sum, 0);
                // GetList returns ranking entries keyed by integer music number and sets sum; if
                // it returns null, nothing below runs and the empty collection is returned.
                if (mhash != null)
                {
                    // The details for the whole page come from one call with the keys joined by
                    // commas, for example keys 12 and 40 become "12,40".
                    mu = _musicAcs.GetMusicInfo(String.Join(",", mhash.Keys.ToArray()), ClientSettingHelper.Setting.DepotType,  ClientSettingHelper.Setting.IsNormal ,Global.Instance.StoreId, Global.Instance.UID);
                    if (PageIndex == 1)
                    {
                        PageCount = sum;
                    }
                    foreach (ShowMusic item in mu)
                    {
                        // Each detail row is matched back to its ranking entry by parsing
                        // Music_No, with -1 when parsing fails; a number missing from mhash
                        // throws, and the catch below logs it while later rows stay unannotated.
                        item.No = mhash[ValidHelper.TryToInt(item.Music_No, -1)].No;
                        // Ranks 1, 2 and 3 each get their own colour, and rank 4 or lower gets
                        // Black.
                        item.NumColor = item.No == 1 ? "Red" : item.No == 2 ? "#ea700d" : (item.No == 3 ? "#ffc953" : "Black");
                        item.Operation = mhash[ValidHelper.TryToInt(item.Music_No, -1)].Operation;
                        // OldOperation keeps the value from the ranking entry even when Operation
                        // is overridden below.
                        item.OldOperation = mhash[ValidHelper.TryToInt(item.Music_No, -1)].Operation;
                        // A song that is already in the download manager under Music_No plus "_0",
                        // for example "105_0", is shown with Operation "4" instead.
                        if (DownLoadManage.Instance.DownDict.Keys.Contains(item.Music_No + "_0"))
                        {
                            item.Operation = "4";
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure is logged and mu is returned as it stands, which is empty if the
                // failure happened before GetMusicInfo.
                ClassLoger.Error("musicsortviewmodel.getmusiclist", ex);
            }
            return mu;
        }

        /// <summary>
        /// Toggles the page: if any row is checked, all rows are unchecked, otherwise all are
        /// checked. For example, three rows with one checked all end up unchecked.
        /// </summary>
        private void CheckAllMusic()
        {
            if (this.Musics == null || this.Musics.Count == 0)
            {
                return;
            }
            bool isChecked = false;
            foreach (ShowMusic music in this.Musics)
            {
                if (music.IsChecked)
                {
                    isChecked = true;
                }
            }
            if (isChecked)
            {
                foreach (ShowMusic music in this.Musics)
                {
                    music.IsChecked = false;
                }
            }
            else
            {
                foreach (ShowMusic music in this.Musics)
                {
                    music.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 单首下载
        /// </summary>
        private void SingleDownLoadMusic()
        {
            bool flag = true;
            // Nothing happens without a logged-in UID or a selected row.
            if (Global.Instance.UID <= 0 || SelectedItem == null)
            {
                return;
            }
            // Rows with Operation "2" are ignored. Rows with "3" ask for confirmation and go on
            // only if the box returns OK.
            if (this.SelectedItem.Operation == "2")
            {
                return;
            }
            if (this.SelectedItem.Operation == "3")
            {
                if (CustomerControl.CustomBox.Show("您下载过该歌曲,您确认要重复下载？",
                    "提示", CustomBoxButtons.YesNo, CustomBoxIcon.Warn, (Window)ManageHelper.MainWindow)
                    != System.Windows.MessageBoxResult.OK)
                {
                    flag = false;
                }
            }
            if (flag)
            {
                this.IsLoading = System.Windows.Visibility.Visible;
                ObservableCollection<ShowMusic> smusic = new ObservableCollection<ShowMusic>();
                // The row is marked as a single download and its Operation is reset to "0" before
                // it is wrapped in a one-item list for queuing.
                SelectedItem.IsSinger = true;
                this.SelectedItem.Operation = "0";
                smusic.Add(SelectedItem);
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += down_Executed;
                // Replacement songs are sent with type -1 and other songs with 1; the code
                // returned by AnsyDown goes to down_Executed.
                helper.AsynDo<ObservableCollection<ShowMusic>, int>(this.AnsyDown, smusic, SelectedItem.Music_IsReplace ? -1 : 1);
            }
        }

        /// <summary>
        /// Used by all three download paths; it passes the list and type straight to DownLoadHelper
        /// and returns the code that down_Executed interprets.
        /// </summary>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type)
        {
            return DownLoadHelper.Instance.Add(mlist, type);
        }
        private void DownLoadAll()
        {
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            // While a bulk update is running, further calls are ignored; GetUpdate sets the flag
            // back to true when it finishes.
            if (_isComplete)
            {//如果为真
                _isComplete = false;
                this.IsLoading = System.Windows.Visibility.Visible;

                //获取所下载音乐无参数方法
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += down_Executed;
                helper.AsynDo(this.GetUpdate);         
            }
            
        }

        /// <summary>
        /// 获取待更新音乐获取更新
        /// </summary>
        /// <returns>下载结果标志</returns>
        private int GetUpdate()
        {
            int state = 0;
            ObservableCollection<ShowMusic> mUpdates = new ObservableCollection<ShowMusic>();
            try
            {           
                // Unlike the paged query, this list uses the BTime/ETime range and MusicType
                // rather than paging and HotSort.
                List<ShowMusic> temps = MusicStateList.Ins.GetRankList(2, Lname, Theme, BTime, ETime,MusicType);
                if (temps.Count > 0)
                {
                    foreach (ShowMusic item in temps)
                    {
                        // A song found in both NewList and ReplaceList is added twice, once for
                        // each check.
                        if (MusicStateList.Ins.NewList.Keys.Contains(ValidHelper.TryToInt(item.Music_No, -1)))
                        {
                            mUpdates.Add(item);
                        }
                        if (MusicStateList.Ins.ReplaceList.Keys.Contains(ValidHelper.TryToInt(item.Music_No, -1)))
                        {
                            mUpdates.Add(item);
                        }
                    }
                }
                
                // Sent with type 0 even when no song matched and mUpdates is empty.
                state = AnsyDown(mUpdates, 0);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "MusicSortViemModel.GetUpdate()+" + ex.Message);
            }
            // These steps run after the catch as well, so a failure still reopens the guard; a
            // failure leaves state at 0, and down_Executed shows no message for 0.
            IsLoading = System.Windows.Visibility.Collapsed;
            _isComplete = true;
            return state;
        }

        void down_Executed(int sender, EventArgs e)
        {
            this.IsLoading = System.Windows.Visibility.Collapsed;
            // Codes -1 and -3 show the same package message, and -4 shows the text in
            // Global.Instance.paymentError; 0, positive and unlisted codes show nothing.
            switch (sender)
            {
                case -2://磁盘不存在
                    this.ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warn));
                    break;
                case -3://不是新音像号
                    this.ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!","提示",  CustomBoxButtons.Ok, CustomBoxIcon.Warn));
                    break;
                case -1://门店用户不是新音像号
                    this.ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!","提示",  CustomBoxButtons.Ok, CustomBoxIcon.Warn));
                    break;
                case -4://门店不是计费门店
                    this.ShowMessageBox(this, new MessageBoxArgs(Global.Instance.paymentError, "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warn));
                    break;
                case -5://更新时间段外
                    this.ShowMessageBox(this, new MessageBoxArgs("抱歉，当前不是下载时间！", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warn));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 全部未下载下载
        /// </summary>
        private void DownLoadMusic()
        {
            // Nothing is queued without a logged-in UID or when the current page is empty.
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            if (Musics == null || Musics.Count == 0)
            {
                return;
            }
            this.IsLoading = System.Windows.Visibility.Visible;
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += down_Executed;
            // The whole current page is sent with type 1, checked or not; IsChecked and Operation
            // are not looked at here.
            helper.AsynDo<ObservableCollection<ShowMusic>, int>(this.AnsyDown, Musics, 1);

        }

        public string Error
        {
            // Null here, and from the indexer below, tells WPF binding that the object and each
            // property have no error.
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }
    }
}
