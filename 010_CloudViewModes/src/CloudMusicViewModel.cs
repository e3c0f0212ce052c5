/*
 * Backs a paged music-library list: it loads one page of songs filtered by its properties, marks
 * each song with a download state, and queues single, batch or whole-list downloads. Lookups and
 * downloads run through AnsyHelper on background threads. Their Executed handlers store results,
 * hide the loading indicator, and raise LoadComplete or GetCountComplete or show an error message.
 * The one instance is reached through Instance, whose first read starts both the count query and
 * the first page query. The cold-song commands gather chosen songs into DownColdMusics and open a
 * popup through ColdState instead of downloading directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cloud.Foundations;
using Cloud.ShowModels;
using System.Windows.Input;
using Common.com;
using System.Windows;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.CustomerControl;
using Cloud.ViewModes.Client;
using System.Threading;

namespace Cloud.ViewModes
{
    public class CloudMusicViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Used for page details, the queued-download count and nothing else here.
        /// </summary>
        MusicAccess _musicAccess;
        MusicThemeAccess _musicThemeAccess;

        #region 变量
        Visibility _isLoading;
        ObservableCollection<ShowMusic> _musics;
        string _keyword;// 歌曲关键词   1、歌曲名称  2、歌曲拼音首字母
        int _pageIndex;// 页码
        /// <summary>
        /// Total reported by GetList, refreshed only when page 1 is loaded.
        /// </summary>
        int _pagecount;// 总页码
        ShowMusic _selectedItem;

        RelayCommand _queryCommand;
        RelayCommand _checkAll;
        RelayCommand _downLoad;
        RelayCommand _singleDownCmd;
        RelayCommand _downLoadAll;

        /// <summary>
        /// Holds the single instance that Instance creates on first read.
        /// </summary>
        private static CloudMusicViewModel _instance = null;

               /// <summary>
               /// MusicType and NewSong start at -1 and are passed unchanged to GetList as filters
               /// until something sets them.
               /// </summary>
               int _musicType = -1;
        DateTime _btime;
        DateTime _etime;
        int _hotsort;
        string _lname;
        string _themename;
        bool _flag;

        RelayCommand _queryMusicInfoCommand;
        int _status;
        int _newsong = -1;

        #endregion

        #region 构造
        /// <summary>
        /// Private, so Instance is the only way to get the view model. PageIndex must already be 1
        /// when QueryMusic starts, because GetMusic stores PageCount and helper_Executed raises
        /// LoadComplete only for page 1.
        /// </summary>
        private CloudMusicViewModel()
        {
            this.Flag = false;

            this.PageIndex = 1;

            _musicAccess = new MusicAccess();
            // The default date filter runs from 1970-01-01 to the moment of construction; songs
            // added later fall outside it until ETime is changed.
            ETime =DateTime.Now;
            BTime=new DateTime(1970,1,1);
          
            // The cold-song popup starts closed.
            ColdState = System.Windows.Visibility.Hidden;
            HotSort = 0;
            // Both calls only start background work and return, so the constructor finishes before
            // any count or page has arrived.
            QueryMusicInfo();
            QueryMusic();
           
        }
        /// <summary>
        /// 提示
        /// </summary>
        public bool Flag
        {
            get { return _flag; }
            set
            {
                _flag = value;
                this.OnPropertyChanged("Flag");
            }
        }

        /// <summary>
        /// 歌名
        /// </summary>
        public string Lname
        {
            get { return _lname; }
            set
            {
                _lname = value;
                OnPropertyChanged("Lname");
            }
        }

        /// <summary>
        /// 歌曲主题
        /// </summary>
        public string ThemeName
        {
            get { return _themename; }
            set
            {
                _themename = value;
                OnPropertyChanged("ThemeName");
            }
        }
        public static CloudMusicViewModel Instance
        {
            get
            {
                // Built on first read; that read also starts the initial count and page queries
                // from the constructor.
                if (_instance == null)
                {
                    _instance = new CloudMusicViewModel();
                }
                return _instance;
            }
        }


        /// <summary>
        /// 判断是否显示等待框
        /// </summary>
        public Visibility IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }


        /// <summary>
        /// 获取音乐返回信息
        /// </summary>
        public ShowMusicCommon MusicCommon
        {
            // Always returns the shared ShowMusicCommon instance; the setter discards its value
            // and only raises change notification so bindings read the instance again.
            get { return ShowMusicCommon.Instance; }
            set
            {
                OnPropertyChanged("MusicCommon");
            }
        }


        /// <summary>
        /// 音乐查询关键字
        /// </summary>
        public string KeyWord
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged("KeyWord");
            }
        }


        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                _pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// 每页数据
        /// </summary>
        public int PageSize
        {
            // Read from the client settings on every access, so a changed setting applies to the
            // next page query.
            get { return ClientSettingHelper.Setting.PageSize; }
        }


        /// <summary>
        /// 总页码
        /// </summary>
        public int PageCount
        {
            get { return _pagecount; }
            set
            {
                _pagecount = value;
                OnPropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 音乐集合
        /// </summary>
        public ObservableCollection<ShowMusic> Musics
        {
            get { return _musics; }
            set
            {
                _musics = value;
                OnPropertyChanged("Musics");
            }
        }

        /// <summary>
        /// 当前选择的音乐
        /// </summary>
        public ShowMusic SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// 上架开始时间
        /// </summary>
        public DateTime BTime
        {
            get { return _btime; }
            set
            {
                _btime = value;
                OnPropertyChanged("BTime");
            }
        }

        /// <summary>
        /// 上架结束时间
        /// </summary>
        public DateTime ETime
        {
            get { return _etime; }
            set
            {
                _etime = value;
                OnPropertyChanged("ETime");
            }
        }

        /// <summary>
        /// 热门
        /// </summary>
        public int HotSort
        {
            // HotSort, Status and NewSong raise no change notification; they are only read as
            // filters when GetMusic or GetUpdate runs.
            get { return _hotsort; }
            set { _hotsort = value; }
        }
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// 新歌
        /// </summary>
        public int NewSong
        {
            get { return _newsong; }
            set { _newsong = value; }
        }
        #endregion

        #region 命令 查询 单个下载 批量下载

        /// <summary>
        /// 查询音乐
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    // Reloads with the current filters and the current PageIndex; the page number
                    // is not reset to 1 here.
                    _queryCommand = new RelayCommand((param) =>
                    {
                        //获取数据  设置分页
                        QueryMusic();
                    });
                }

                return _queryCommand;
            }
        }

        /// <summary>
        /// 全选 反选
        /// </summary>
        public ICommand CheckAll
        {
            get
            {
                if (_checkAll == null)
                {
                    _checkAll = new RelayCommand((param) =>
                    {
                        Check();
                    });
                }

                return _checkAll;
            }
        }


        //       批量下载

        /// <summary>
        /// 下载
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
        /// 单个下载
        /// </summary>
        public ICommand SingleDownCmd
        {
            get
            {
                // Unlike the cached commands, a new RelayCommand is built every time this getter
                // is read.
                _singleDownCmd = new RelayCommand((param) =>
                {
                    DownSingle();
                });
                return _singleDownCmd;
            }
        }

        //查询音乐总数
        /// <summary>
        /// 查询音乐总数
        /// </summary>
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

        /// <summary>
        /// 音乐语种
        /// </summary>
        public int MusicType
        {
            get { return _musicType; }
            set
            {
                _musicType = value;
                OnPropertyChanged("MusicType");

            }
        }

        /// <summary>
        /// 一键下载
        /// </summary>
        public ICommand DownLoadAllCommand
        {
            get
            {
                // Built anew on every read, like SingleDownCmd.
                _downLoadAll = new RelayCommand((param) =>
               {
                   DownLoadAll();
               });
                return _downLoadAll;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// Backing delegate of LoadComplete; handlers receive PageCount.
        /// </summary>
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;

        /// <summary>
        /// Raises LoadComplete again with the stored PageCount. It is skipped while nothing is
        /// subscribed or PageCount is 0 or less, e.g. before the first page query has finished.
        /// </summary>
        public void ShowPage()
        {
            if (loadCompleteHandler != null && PageCount > 0)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// 数据加载完成事件
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                // Only the first subscriber is stored. Further adds are ignored while one is
                // attached, and removing it lets the next add through.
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

        private event EventHandler<EventArgs> searchCompleteHandler;//查询完成
        /// <summary>
        /// 数据加载完成事件
        /// </summary>
        public event EventHandler<EventArgs> SearchComplete
        {
            add
            {
                // Same single-subscriber rule as LoadComplete; nothing in this class raises it.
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

        private event EventHandler<CustomEventArgs<int>> getCountCompleteHandler;
        /// <summary>
        /// 数据加载完成事件
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> GetCountComplete
        {
            add
            {
                // Same single-subscriber rule; raised by the int overload of helper_Executed with
                // the count.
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
        #endregion

        /// <summary>
        /// 查询音乐信息
        /// </summary>
        private void QueryMusicInfo()
        {
            // A fresh helper per query; its Executed goes to the int overload of helper_Executed.
            AnsyHelper<int> helper = new AnsyHelper<int>();
            helper.Executed += new Asynandler<int>(helper_Executed);
            helper.AsynDo(GetCount);
        }

        void helper_Executed(int sender, EventArgs e)
        {
            // Runs on the worker after GetCount; sender is the count, or 0 if GetCount threw,
            // since AnsyHelper reports failures as default(int).
            if (getCountCompleteHandler != null)
            {
                getCountCompleteHandler(this, new CustomEventArgs<int>(sender));
            }
        }
        private int GetCount()
        {
            // The count is the LostMusic value of the shared ShowMusicCommon, converted with
            // TryToInt(0).
            return ShowMusicCommon.Instance.LostMusic.TryToInt(0);
        }

        /// <summary>
        /// 查询音乐库数据
        /// </summary>
        private void QueryMusic()
        {
            IsLoading = System.Windows.Visibility.Visible;
            // Clearing Musics first empties the bound list while the new page loads.
            Musics = null;
            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed += new Asynandler<ObservableCollection<ShowMusic>>(helper_Executed);
            helper.AsynDo(GetMusic);
        }

        /// <summary>
        /// Runs on the worker after GetMusic, whether it succeeded or not. It stores the page and
        /// hides the loading indicator.
        /// </summary>
        private void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {

            Musics = sender;
            IsLoading = System.Windows.Visibility.Collapsed;
            // Only page 1 raises LoadComplete, because only a page-1 load refreshes PageCount.
            if (loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// 获取音乐库数据
        /// </summary>
        private ObservableCollection<ShowMusic> GetMusic()
        {
            // Blocks the worker, polling once a second, until MusicStateList has its NewList; no
            // page can load before then.
            while (MusicStateList.Ins.NewList == null)
                Thread.Sleep(1000);

            ObservableCollection<ShowMusic> result = new ObservableCollection<ShowMusic>();
            // count receives the total from GetList through its out parameter.
            int count = 0;
            try
            {
                // GetList returns one page keyed by int ids, using PageIndex, PageSize and the
                // filter properties.
                Dictionary<int, ShowMusic> dic = MusicStateList.Ins.GetList(0, PageIndex, PageSize, Lname,ThemeName, BTime, ETime, MusicType, HotSort, Status, NewSong, "", out count, 1);
                // The page's keys are joined with commas, e.g. keys 12, 34 and 56 give "12,34,56",
                // and details for those songs are fetched with the store and user ids.
                result = _musicAccess.GetMusicInfo(string.Join<int>(",", dic.Keys.ToArray()), ClientSettingHelper.Setting.DepotType, ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID);
                // Paging forward keeps the total read on page 1.
                if (PageIndex == 1)
                {
                    this.PageCount = count;
                }
                foreach (var muisc in result)
                {
                    // Each song starts in state "0", and OldOperation keeps that value. A queued
                    // entry in DownDict under Music_No + "_0" (e.g. "1024_0") makes it "4".
                    muisc.Operation = "0";      //在库
                    muisc.OldOperation = "0";
                    if (DownLoadManage.Instance.DownDict.Keys.Contains(muisc.Music_No + "_0"))
                    {
                        muisc.Operation = "4";
                    }
                    // A Music_No found in _replacelist makes the state "1". This test runs after
                    // the DownDict one, so a song in both ends as "1".
                    if (MusicStateList.Ins._replacelist.ContainsKey(muisc.Music_No.TryToInt(-1)))
                    {
                        muisc.Operation = "1";
                    }

                }

            }
            catch (Exception ex)
            {
                // The failure is logged and result is returned as far as it was built, often
                // empty; if GetList failed, PageCount stays as it was.
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + ex.Message);

            }
            return result;
        }

        /// <summary>
        /// 全选 反选
        /// </summary>
        private void Check()
        {
            // Toggles the whole page. If any song is checked, all are unchecked; only when none is
            // checked are all checked. E.g. 1 of 10 checked clears all 10.
            if (Musics == null || Musics.Count == 0)
            {
                return;
            }
            bool isSelected = false;
            foreach (ShowMusic mData in Musics)
            {
                if (mData.IsChecked) isSelected = true;
            }
            if (isSelected)
            {
                foreach (ShowMusic mData in Musics)
                {
                    mData.IsChecked = false;
                }
            }
            else
            {
                foreach (ShowMusic mData in Musics)
                {
                    mData.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 批量下载
        /// </summary>
        private void DownLoadMusic()
        {
            // Nothing happens without a logged-in user (UID above 0) or a loaded, non-empty page.
            if (Global.Instance.UID <= 0 || Musics == null || Musics.Count == 0) { return; }
            if (Musics.Where(s => s.IsChecked).Count() == 0) { ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return; }

            ColdState = System.Windows.Visibility.Hidden;

            AnsyHelper<int> ansh = new AnsyHelper<int>();
            ansh.Executed += new Asynandler<int>(down_Executed);
            // en is the number of tasks already queued per GetDownFileNumber; 100 is the cap
            // tested here and again for each song.
            int en = _musicAccess.GetDownFileNumber();
            if (en >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return;
            }
            IsLoading = System.Windows.Visibility.Visible;
            foreach (ShowMusic sm in Musics)
            {
                // ClientBury is set to 2 on every song of the page, checked or not.
                sm.ClientBury = 2;
                if (sm.IsChecked)
                {
                    // Only checked songs in state "0" or "1" stay eligible; other checked songs
                    // are unchecked. The cap test runs before en grows. E.g. with en = 98 and
                    // three eligible songs, the first two stay checked as en reaches 100, and the
                    // third is unchecked.
                    if (sm.Operation == "0" || sm.Operation == "1")
                    {
                        if (en >= 100) sm.IsChecked = false;
                        en++;
                    }
                    else
                    {
                        sm.IsChecked = false;
                    }
                }
            }

            // The whole page, with its adjusted checkboxes, goes to DownLoadHelper.Instance.Add
            // with type 1 on a worker; the int it returns reaches down_Executed.
            ansh.AsynDo<ObservableCollection<ShowMusic>, int>(DownLoadHelper.Instance.Add, Musics, 1);


        }
        /// <summary>
        /// 异步单个下载
        /// </summary>
        private void DownSingle()
        {
            bool isdown = true;
            // Returns silently without a user or a selection, or when the selection is in state
            // "2".
            if (Global.Instance.UID <= 0 || this.SelectedItem == null || SelectedItem.Operation == "2") { return; }
            if (_musicAccess.GetDownFileNumber() >= 100) { ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return; }

            // A selection in state "3" asks for confirmation first; any answer but OK cancels.
            if (SelectedItem.Operation == "3" && CustomBox.Show("您下载过该歌曲,您确认要重复下载？", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Error, (Window)ManageHelper.MainWindow) != MessageBoxResult.OK)
            {
                isdown = false;
            }

            if (isdown)
            {
                IsLoading = System.Windows.Visibility.Visible;
                ColdState = System.Windows.Visibility.Hidden;
                ObservableCollection<ShowMusic> musiclist = new ObservableCollection<ShowMusic>();
                // The selection is flagged IsSinger, reset to state "0" and given ClientBury 2. It
                // is then sent alone in a one-item list with type 1, like the batch path.
                SelectedItem.IsSinger = true;
                SelectedItem.Operation = "0";
                SelectedItem.ClientBury = 2;
                musiclist.Add(this.SelectedItem);

                AnsyHelper<int> ansh = new AnsyHelper<int>();
                ansh.Executed += new Asynandler<int>(down_Executed);
                ansh.AsynDo<ObservableCollection<ShowMusic>, int>(AnsyDown, musiclist, 1);
            }

        }


        /// <summary>
        /// Runs on the worker after Add. It hides the loading indicator and maps codes -1 to -5 to
        /// messages, with -1 and -3 sharing one text. Any other value, including 0 and positive
        /// results, shows nothing.
        /// </summary>
        private void down_Executed(int sender, EventArgs e)
        {
            IsLoading = System.Windows.Visibility.Collapsed;
            switch (sender)
            {
                case -2:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); break;
                case -3:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); break;
                case -1:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); break;
                case -4:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，微支付授权出错，暂时不支持下载!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); break;
                case -5:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，当前不是下载时间！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); break;
            }
        }

        /// <summary>
        /// Guards DownLoadAll. It is false while a run is in progress, so further clicks are
        /// ignored until GetUpdate sets it back.
        /// </summary>
        private bool _isComplete = true;

        /// <summary>
        /// 一键下载
        /// </summary>
        private void DownLoadAll()
        {


            // Without a logged-in user the guard is left untouched and nothing starts.
            if (Global.Instance.UID <= 0) { return; }

            if (_isComplete)
            {
                _isComplete = false;
                IsLoading = System.Windows.Visibility.Visible;
                AnsyHelper<int> ansh = new AnsyHelper<int>();
                ansh.Executed += new Asynandler<int>(down_Executed);
                ansh.AsynDo(GetUpdate);
            }


        }

        /// <summary>
        /// Runs on the worker. It fetches a list with GetList(2, ...) using the name, theme, date
        /// and type filters but no page, then queues it all with type 0.
        /// </summary>
        private int GetUpdate()
        {
            int result = 0;
            ObservableCollection<ShowMusic> musiclist = new ObservableCollection<ShowMusic>();

            try
            {
                List<ShowMusic> m = MusicStateList.Ins.GetList(2, Lname, ThemeName, BTime, ETime, MusicType);
                if (m.Count>0)
                {
                    foreach (ShowMusic s in m)
                    {
                        musiclist.Add(s);
                    }   
                }
                // An empty list is still passed on to AnsyDown.
                result = AnsyDown(musiclist, 0);
            }
            catch(Exception ex)
            {
                ClassLoger.Error("CloudClient", "ReplaceViewMode.GetUpdate()+" + ex.Message);
            }
            // Reached after success or a caught failure, so the guard is released and another run
            // can start. down_Executed hides the loading indicator again afterwards.
            IsLoading = System.Windows.Visibility.Collapsed;
            _isComplete = true;
            return result;
        }
        /// <summary>
        /// Shared by DownSingle (type 1) and GetUpdate (type 0); it returns Add's result for
        /// down_Executed to interpret.
        /// </summary>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type)
        {
            return DownLoadHelper.Instance.Add(mlist, type);
        }


        #region IDataErrorInfo 成员

        /// <summary>
        /// IDataErrorInfo is satisfied with no validation: both members return null, so bound
        /// fields show no errors.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Visibility of the cold-song popup. The cold-song commands set it to Visible; the
        /// constructor and the download paths set it to Hidden.
        /// </summary>
        Visibility _coldstate;

        /// <summary>
        /// 弹出框
        /// </summary>
        public Visibility ColdState
        {
            get { return _coldstate; }
            set
            {
                _coldstate = value;
                this.OnPropertyChanged("ColdState");
            }
        }

        private RelayCommand _downcoldCommand;//冷歌下载
        private RelayCommand _downcoldALLCommand;//一键冷歌下载

        /// <summary>
        /// 冷歌下载
        /// </summary>
        public ICommand DownColdMusicCommand
        {
            get
            {
                if (_downcoldCommand == null)
                {
                    _downcoldCommand = new RelayCommand((param) =>
                    {
                        this.DownColdMusic();
                    });
                }
                return _downcoldCommand;
            }
        }

        /// <summary>
        /// 一键冷歌下载
        /// </summary>
        public ICommand DownColdMusicALLCommand
        {
            get
            {
                if (_downcoldALLCommand == null)
                {
                    _downcoldALLCommand = new RelayCommand((param) =>
                    {
                        this.DownColdMusicALL();
                    });
                }
                return _downcoldALLCommand;
            }
        }

        private RelayCommand _checkAllMusicCommand;
        /// <summary>
        /// 冷歌下载--全选、反选
        /// </summary>
        public ICommand CheckAllMusicCommand
        {
            get
            {
                if (_checkAllMusicCommand == null)
                {
                    _checkAllMusicCommand = new RelayCommand((param) =>
                    {
                        this.CheckColdMusic();
                    });
                }

                return _checkAllMusicCommand;
            }
        }


        /// <summary>
        /// Songs picked for the cold-song popup; replaced with a new collection on each cold-song
        /// command.
        /// </summary>
        private ObservableCollection<ShowMusic> _downcoldmusics;//下载冷歌集合
        /// <summary>
        /// 下载冷歌集合
        /// </summary>
        public ObservableCollection<ShowMusic> DownColdMusics
        {
            get
            {
                return _downcoldmusics;
            }
            set
            {
                _downcoldmusics = value;
                this.OnPropertyChanged("DownColdMusics");
            }
        }

        /// <summary>
        /// 冷歌下载
        /// </summary>
        private void DownColdMusic()
        {
            // Refuses to start when 100 or more tasks are already queued.
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return;
            }
            DownColdMusics = new ObservableCollection<ShowMusic>();
            // With no selection, the checked songs of the page are gathered, and the popup is not
            // opened in this branch.
            if (SelectedItem == null)//选中下载
            {
                if (Musics == null) { return; }
                foreach (var m in Musics)
                {
                    if (m.IsChecked == true)
                    {
                        DownColdMusics.Add(m);
                    }
                }
            }
            else
            {
                // A selection in state "3" or "2" goes to DownSingle instead, which returns for
                // "2" and asks for confirmation for "3".
                if (SelectedItem.Operation == "3" || SelectedItem.Operation == "2")
                {
                    DownSingle();
                    return;
                }
                // Otherwise only the selection is taken, every checkbox on the page is cleared,
                // and the popup opens.
                SelectedItem.IsChecked = false;
                DownColdMusics.Add(SelectedItem);//点击下载
                foreach (var m in Musics)
                {
                    m.IsChecked = false;
                }
                ColdState = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 冷歌一键下载
        /// </summary>
        private void DownColdMusicALL()
        {
            if (Musics == null) { return; }
            // Checked songs are counted first; with none, a prompt is shown and nothing changes.
            if (Musics.Where(s => s.IsChecked).Count() == 0) { ShowMessageBox(this, new MessageBoxArgs("请选择下载任务", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return; }
            int en = _musicAccess.GetDownFileNumber();
            if (en >= 100)
            {
                ShowMessageBox(this, new MessageBoxArgs("已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error)); return;
            }
            DownColdMusics = new ObservableCollection<ShowMusic>();
            if (Global.Instance.UID <= 0 || Musics == null) { return; }
            // Same eligibility and cap as DownLoadMusic, but every handled song is unchecked, and
            // only those under the cap move to DownColdMusics. E.g. with en = 99 and two eligible
            // songs, the first is added and the second is dropped.
            foreach (var _music in Musics)
            {
                if (_music.IsChecked)
                {
                    if (_music.Operation == "0" || _music.Operation == "1")
                    {
                        if (_music.IsChecked)
                        {
                            if (en >= 100)
                            {
                                _music.IsChecked = false;
                            }
                            else
                            {
                                _music.IsChecked = false;
                                DownColdMusics.Add(_music);
                            }
                            en++;
                        }
                    }
                    else
                    {
                        _music.IsChecked = false;
                    }
                }

            }
            // The popup opens even when no song made it into DownColdMusics.
            ColdState = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 冷歌全选 反选
        /// </summary>
        private void CheckColdMusic()
        {
            // Same toggle as Check, applied to the popup's songs instead of the page. E.g. none
            // checked checks them all.
            if (DownColdMusics == null || DownColdMusics.Count == 0)
            {
                return;
            }
            bool isSelected = false;
            foreach (ShowMusic mData in DownColdMusics)
            {
                if (mData.IsChecked) isSelected = true;
            }
            if (isSelected)
            {
                foreach (ShowMusic mData in DownColdMusics)
                {
                    mData.IsChecked = false;
                }
            }
            else
            {
                foreach (ShowMusic mData in DownColdMusics)
                {
                    mData.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// Reads tim as milliseconds since 1970-01-01 UTC. The gap from now is floored to whole
        /// seconds, split into days, hours, minutes and seconds, and added to local now. E.g. tim
        /// 90,061,000 ms ahead of now gives 1 day, 1 hour, 1 minute and 1 second after now.
        /// </summary>
        private DateTime GetEndTime(long tim)
        {
            long i = 0;
            DateTime sttime = new DateTime(1970, 1, 1);
            DateTime etime;
            TimeSpan ts = DateTime.Now.ToUniversalTime() - sttime;
            // Adding 0.5 before the cast rounds the current millisecond count to the nearest whole
            // millisecond.
            i = (long)(ts.TotalMilliseconds + 0.5);
            double iSeconds = Math.Floor((double)(tim - i) / 1000);
            // The % and Floor steps keep each unit within its range, e.g. 3,725 s gives 5 s, 2
            // min, 1 h and 0 days.
            double iSecond = Math.Floor(iSeconds % 60);			//计算秒 
            double iMinute = Math.Floor(iSeconds / 60) % 60;			//计算分
            double iHour = Math.Floor(iSeconds / 3600) % 24;			//计算小时
            double iDay = Math.Floor(iSeconds / 3600 / 24);		//天数
            DateTime d = DateTime.Now;
            d = d.AddDays(iDay);
            d = d.AddHours(iHour);
            d = d.AddMinutes(iMinute);
            d = d.AddSeconds(iSecond);

            return d;
        }

    }
}
