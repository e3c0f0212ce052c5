/*
 * Backs a paged list of songs for the priority section. It fetches one page of song numbers from
 * MusicStateList, loads their details through MusicAccess, and marks each song with a state code
 * for the view. Queries, counts and downloads each run through an AnsyHelper, whose Executed
 * callback writes the result back into bindable properties such as Musics and IsLoading and then
 * raises the matching event. Downloads go through DownLoadHelper.Instance.Add, and down_Executed
 * turns its integer result into a warning message. One shared instance is used, and it is rebuilt
 * when MusicStateList.Ins.LoadNumber equals 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.CustomerControl;
using Common.com;
using Cloud.FileTransmit.DownManage;
using Cloud.DataAccess;
using Cloud.ViewModes.Client;
using System.Linq;
namespace Cloud.ViewModes
{ 
    /// <summary>
    /// 优选专区
    /// </summary>
    public class PriorityMusicViewModel : ViewModelBase, IDataErrorInfo
    {
        #region 变量定义
        private MusicAccess _musicAccess = null;
        private Visibility _isLoading;
        private ObservableCollection<ShowMusic> _musics = null;
        private string _keyword = null;
        private int _pageIndex = 0;
        private int _pagecount = 0;
        private ShowMusic _selectedItem = null;
        private RelayCommand _queryCommand = null;
        private RelayCommand _checkAll = null;
        private RelayCommand _downLoad = null;
        private RelayCommand _singleDownCmd = null;
        private RelayCommand _downLoadAll;
        /// <summary>
        /// Guard for DownLoadAll: it is false while a download-all run is in progress, so repeated
        /// clicks start no second run.
        /// </summary>
        private bool _isComplete = true;
        private static PriorityMusicViewModel _instance;
        public static PriorityMusicViewModel Instance
        {
            get
            {
                // A LoadNumber of 1 forces a fresh instance, and therefore a fresh query. The
                // constructor sets LoadNumber back to 0, so each reload request is used up by one
                // read. Later reads return the same object until LoadNumber is set to 1 again.
                if (_instance == null || MusicStateList.Ins.LoadNumber == 1)
                {
                    _instance = new PriorityMusicViewModel();
                }
                return _instance;
            }
        }
        private int _hotsort = 0;
        private string _lname = null;
        private string _themename = null;
        private bool _flag;
        public bool Flag
        {
            get { return _flag; }
            set
            {
                _flag = value;
                // Flag is set to false in the constructor and is not read anywhere in this class.
                base.OnPropertyChanged("Flag");
            }
        }
        public string Lname
        {
            set
            {
                _lname = value;
                base.OnPropertyChanged("Lname");
            }
            get
            {
                return _lname;
            }
        }
        public string ThemeName
        {
            set
            {
                _themename = value;
                base.OnPropertyChanged("ThemeName");
            }
            get
            {
                return _themename;
            }
        }
        #endregion

        #region 构造函数和属性
        private PriorityMusicViewModel()
        {

            // Resetting LoadNumber here stops the Instance getter from building a new object on
            // every following read.
            MusicStateList.Ins.LoadNumber = 0;
            Flag = false;
            // PageIndex and _musicAccess must both be set before QueryMusic, because GetMusic
            // reads both of them on the worker.
            PageIndex = 1;//每次重新检索回第1页
            _musicAccess = new MusicAccess();
            HotSort = 0;//默认为0

            // The count query and the page query start independently, and their completion
            // callbacks may run in either order.
            QueryMusicInfo();
            QueryMusic();

        }
        /// <summary>
        /// Returning null from Error and from the indexer means IDataErrorInfo reports no
        /// validation errors for any property.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        public string this[string columnName]
        {
            get { return null; }
        }
        public Visibility IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                base.OnPropertyChanged("IsLoading");
            }
        }
        public ShowMusicCommon MusicCommon
        {
            get
            {
                return ShowMusicCommon.Instance;
            }
            // The setter ignores the assigned value. It only raises a change notification, so
            // bindings re-read the shared ShowMusicCommon.Instance.
            set
            {

                base.OnPropertyChanged("MusicCommon");
            }
        }
        public string KeyWord
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                base.OnPropertyChanged("KeyWord");
            }
        }
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                _pageIndex = value;
                base.OnPropertyChanged("PageIndex");
            }
        }
        /// <summary>
        /// Gets 每页大小
        /// </summary>
        public int PageSize
        {
            get
            {
                // Read from client settings on each access, so a changed setting affects the next
                // GetMusic call.
                return ClientSettingHelper.Setting.PageSize;
            }
        }
        /// <summary>
        /// Gets or sets 当前查询结果分页数
        /// </summary>
        public int PageCount
        {
            get { return _pagecount; }
            set
            {
                _pagecount = value;
                base.OnPropertyChanged("PageCount");
            }
        }

        public ObservableCollection<ShowMusic> Musics
        {
            get { return _musics; }
            set
            {
                _musics = value;
                base.OnPropertyChanged("Musics");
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
                base.OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets or sets 列表热门排序
        /// </summary>
        public int HotSort
        {
            get { return _hotsort; }
            set
            {
                // Raises no change notification, so the view does not see updates made to HotSort.
                _hotsort = value;
            }
        }


        #endregion

        #region ICommand

        public ICommand QueryCommand
        {
            get
            {
                if (null == _queryCommand)
                {
                    _queryCommand = new RelayCommand((param) =>
                    {
                        QueryMusic();
                    });
                }
                return _queryCommand;
            }
        }

        /// <summary>
        /// Gets 全选
        /// </summary>
        public ICommand CheckAll
        {
            get
            {
                if (null == _checkAll)
                {
                    _checkAll = new RelayCommand((param) =>
                    {
                        Check();
                    });
                }
                return _checkAll;
            }
        }
        /// <summary>
        /// Gets 列表批量下载
        /// </summary>
        public ICommand DownLoad
        {
            get
            {
                if (_downLoad == null)
                {
                    _downLoad = new RelayCommand((param) =>
                    {
                        DownLoadMusic();
                    });
                }
                return _downLoad;
            }
        }

        /// <summary>
        /// Gets 列表单条下载
        /// </summary>
        public ICommand SingleDownCmd
        {
            get
            {
                // A new RelayCommand is built on every read of this property, unlike the cached
                // commands above.
                _singleDownCmd = new RelayCommand((param) =>
                {
                    DownSingle();
                });
                return _singleDownCmd;
            }
        }
        /// <summary>
        /// Gets 全部下载
        /// </summary>
        public ICommand DownLoadAllCommand
        {
            get
            {
                _downLoadAll = new RelayCommand((param) =>
                {
                    DownLoadAll();
                });
                return _downLoadAll;
            }
        }
        private RelayCommand _queryMusicInfoCommand = null;
        public ICommand QueryMusicInfoCommand
        {
            get
            {
                if (_queryMusicInfoCommand == null)
                {
                    _queryMusicInfoCommand = new RelayCommand((param) =>
                    {
                        QueryMusicInfo();
                    });
                }
                return _queryMusicInfoCommand;
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// 若页数大于零自动显示
        /// </summary>
        public void ShowPage()
        {
            // Lets a view that subscribes after the first load ask for the page count again.
            // Nothing is raised while PageCount is still 0.
            if (loadCompleteHandler != null && PageCount > 0)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        private void QueryMusicInfo()
        {
            AnsyHelper<int> helper = new AnsyHelper<int>();
            // Overload resolution attaches the int overload of helper_Executed, because this
            // helper's event carries an int.
            helper.Executed += helper_Executed;
            helper.AsynDo(() => GetCount());
        }
        /// <summary>
        /// Runs when GetCount finishes and forwards the count to the GetCountComplete subscriber.
        /// </summary>
        void helper_Executed(int sender, EventArgs e)
        {
            if (null != getCountCompleteHandler)
            {
                getCountCompleteHandler(this, new CustomEventArgs<int>(sender));
            }
        }

        private int GetCount()
        {

            MusicInfoState newInfo = null;
            try
            {
                newInfo.newtotal = MusicStateList.Ins.Tolte;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetCount()+" + ex.Message);
            }
            // The result is ShowMusicCommon.Instance.LostMusic converted by ValidHelper.TryToInt,
            // with 0 as the fallback argument.
            return ValidHelper.TryToInt(ShowMusicCommon.Instance.LostMusic, 0);

        }
        /// <summary>
        /// 检索歌曲
        /// </summary>
        private void QueryMusic()
        {
            IsLoading = Visibility.Visible;
            // Clearing Musics first empties the list in the view while the new page is loading.
            Musics = null;
            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            // Here the collection overload of helper_Executed is attached, matching the
            // AnsyHelper<ObservableCollection<ShowMusic>> event type.
            helper.Executed += helper_Executed;
            helper.AsynDo(() => GetMusic());

        }
        void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            Musics = sender;
            IsLoading = Visibility.Collapsed;
            // LoadComplete is raised only for page 1, because PageCount is recomputed only when
            // page 1 is loaded. Later pages keep the pager that was built first.
            if (loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }
        private ObservableCollection<ShowMusic> GetMusic()
        {
            ObservableCollection<ShowMusic> musics = new ObservableCollection<ShowMusic>();
            int total = 0;
            int mcount = 0;
            try
            {
                //优选专区
                Dictionary<int, PriorityMusic> mdict = MusicStateList.Ins.GetList_Bf(0, PageIndex, PageSize, out total);
                musics = _musicAccess.GetMusicInfo(string.Join<int>(",", mdict.Keys.ToArray()), ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID);
                if (PageIndex == 1)
                    PageCount = total;
                foreach (ShowMusic item in musics)
                {
                    // Each returned song must have a numeric Music_No that is present in mdict.
                    // Otherwise the lookup throws, the loop stops, and the catch below ends the
                    // method.
                    item.Operation = mdict[ValidHelper.TryToInt(item.Music_No, -1)].Operation;
                    item.OldOperation = mdict[ValidHelper.TryToInt(item.Music_No, -1)].Operation;
                    // A song whose key "<Music_No>_0" is already in the download manager is shown
                    // as state "4". Its OldOperation still keeps the state from the list. For
                    // example, song 57 with key "57_0" queued is marked "4".
                    if (DownLoadManage.Instance.DownDict.Keys.Contains(item.Music_No + "_0"))
                        item.Operation = "4";
                    if (item.Operation == "0")
                        mcount++;
                }
                // Only songs still in state "0" after the override are counted. For example, three
                // songs in states "0", "0" and "3" give "2".
                ShowMusicCommon.Instance.PtotalMusic = ValidHelper.ToStr(mcount);//当前优选专区歌曲新增歌曲数量
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + ex.Message);
            }
            // After an exception the method returns whatever was built up to that point: an empty
            // collection, or the fetched songs with only some states assigned.
            return musics;
        }
        /// <summary>
        /// 选择所有的歌曲
        /// </summary>
        private void Check()
        {
            // Toggles the checkboxes. If any song is checked, every song is unchecked. If none is
            // checked, every song is checked. For example, with three songs and one of them
            // checked, all three end up unchecked.
            if (Musics == null || Musics.Count == 0)
                return;
            bool flag = false;
            //查找当前播单列表里是否存在选中的歌曲
            foreach (ShowMusic item in Musics)
            {
                if (item.IsChecked)
                {
                    flag = true;
                }
            }
            //如果存在则取消
            if (flag)
            {
                foreach (ShowMusic item in Musics)
                {
                    item.IsChecked = false;
                }
            }
            else//如果不存在则全选
            {
                foreach (ShowMusic item in Musics)
                {
                    item.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// 下载选中的歌曲
        /// </summary>
        private void DownLoadMusic()
        {
            // Requires a positive user ID and a non-empty list. The whole Musics collection is
            // passed to DownLoadHelper.Instance.Add with type 1.
            if (Global.Instance.UID <= 0 || Musics == null || Musics.Count == 0)
            {
                return;
            }
            IsLoading = Visibility.Visible;
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += new Asynandler<int>(down_Executed);
            helper.AsynDo<ObservableCollection<ShowMusic>, int>(DownLoadHelper.Instance.Add, Musics, 1);
        }

        private void DownSingle()
        {
            bool isdown = true;
            // State "2" blocks a single download. State "3" first asks the user to confirm a
            // repeat download in a modal box owned by the main window.
            if (Global.Instance.UID <= 0 || SelectedItem == null || SelectedItem.Operation == "2")
            {
                return;
            }
            if (SelectedItem.Operation == "3")
            {
                if (CustomBox.Show("您下载过该歌曲,您确认要重复下载？", "提示", CustomBoxButtons.OkCancel, CustomBoxIcon.Warning, (Window)ManageHelper.MainWindow) != MessageBoxResult.OK)
                {
                    isdown = false;
                }
            }

            if (isdown)
            {
                IsLoading = Visibility.Visible;
                ObservableCollection<ShowMusic> mlist = new ObservableCollection<ShowMusic>();
                // The item is changed in place, with IsSinger set to true and Operation set to
                // "0", before it is wrapped in a one-item list and queued with type 1.
                SelectedItem.IsSinger = true;
                SelectedItem.Operation = "0";
                mlist.Add(SelectedItem);
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += new Asynandler<int>(down_Executed);
                helper.AsynDo<ObservableCollection<ShowMusic>, int>(AnsyDown, mlist, 1);

            }
        }
        /// <summary>
        /// Wraps DownLoadHelper.Instance.Add so that it matches the delegate shape AsynDo expects.
        /// It returns Add's status code unchanged.
        /// </summary>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type)
        {
            return DownLoadHelper.Instance.Add(mlist, type);
        }
        private void down_Executed(int sender, EventArgs e)
        {
            // The loading indicator is hidden for every result. Only codes -1 to -4 show a
            // warning, and codes -1 and -3 show the same package message. Any other value ends
            // silently.
            IsLoading = Visibility.Collapsed;
            switch (sender)
            {
                case -2:
                    {
                        ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warning));
                    }
                    break;
                case -3:
                    {
                        ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warning));
                    }
                    break;
                case -1:
                    {
                        ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warning));
                    }
                    break;
                case -4:
                    {
                        // The message text for -4 is taken from Global.Instance.paymentError, not
                        // written here.
                        ShowMessageBox(this, new MessageBoxArgs(Global.Instance.paymentError, "提示", CustomBoxButtons.Ok, CustomBoxIcon.Warning));
                    }
                    break;

            }
        }
        /// <summary>
        /// 下载所有歌曲
        /// </summary>
        private void DownLoadAll()
        {
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            // Calls made while a previous run has not finished are ignored. GetUpdate sets the
            // flag back after its try/catch, so it is restored even when the download fails.
            if (_isComplete)
            {
                _isComplete = false;
                IsLoading = Visibility.Visible;
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += new Asynandler<int>(down_Executed);
                helper.AsynDo(() => GetUpdate());
            }

        }
        private int GetUpdate()
        {
            int sender = 0;
            ObservableCollection<ShowMusic> pgmdata = new ObservableCollection<ShowMusic>();
            ObservableCollection<ShowMusic> pgmdatas = new ObservableCollection<ShowMusic>();
            try
            {
                // Fetches details for every song in Prioritynolist, not only the current page.
                pgmdata = _musicAccess.GetMusicInfo(string.Join<int>(",", MusicStateList.Ins.Prioritynolist.Keys.ToArray()), ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID);
                foreach (ShowMusic music in pgmdata)
                {
                    // Keeps songs whose state text contains "0", for example "0" or "10". A
                    // Music_No missing from Prioritynolist throws, and the catch then leaves
                    // sender at 0.
                    if (MusicStateList.Ins.Prioritynolist[ValidHelper.TryToInt(music.Music_No, -1)].Operation.Contains("0"))
                    {
                        pgmdatas.Add(music);
                    }

                }
                // Type 0 is used here, while the list and single downloads pass type 1.
                sender = AnsyDown(pgmdatas, 0);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "ReplaceViewMode.GetUpdate()+" + ex.Message);
            }

            IsLoading = Visibility.Collapsed;

            _isComplete = true;
            // Returns the Add status code for down_Executed, or 0 when an exception came before
            // the download call.
            return sender;
        }

        #endregion

        #region Event

        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;
        /// <summary>
        /// 分页数据加载完成
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                // Only the first subscriber is kept. Later add calls are ignored until that
                // handler is removed and loadCompleteHandler becomes null again.
                if (null == loadCompleteHandler)
                {
                    loadCompleteHandler += value;
                }
            }
            remove
            {
                // Removing the current handler empties the event and lets the next add attach a
                // new subscriber.
                loadCompleteHandler -= value;
            }
        }

        private event EventHandler<EventArgs> searchCompleteHandler;
        /// <summary>
        /// 查询完成
        /// </summary>
        public event EventHandler<EventArgs> SearchComplete
        {
            add
            {
                // Follows the same single-subscriber rule as LoadComplete. Nothing in this class
                // raises this event.
                if (null == searchCompleteHandler)
                {
                    searchCompleteHandler += value;
                }
            }
            remove
            {
                searchCompleteHandler -= value;
            }
        }

        private event EventHandler<CustomEventArgs<int>> getCountCompleteHandler;
        /// <summary>
        /// 获取数量完成
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> GetCountComplete
        {
            add
            {
                if (null == getCountCompleteHandler)
                {
                    // Follows the same single-subscriber rule, and is raised by the int
                    // helper_Executed with the value returned by GetCount.
                    getCountCompleteHandler += value;
                }
            }
            remove
            {
                getCountCompleteHandler -= value;
            }
        }
        #endregion
    }
}
