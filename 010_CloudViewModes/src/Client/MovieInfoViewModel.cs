/*
 * Drives a paged movie list as one shared view model. It fetches pages through MusicStateList,
 * marks titles with their move or download state, tracks which movies are ticked, and queues
 * ticked or selected movies for download through DownLoadHelper. QueryMovie, MovieChangeDown and
 * MovieChangeLost reset the selection and run GetMovie through AnsyHelper, where the label in
 * _moviestate picks the state filter and PageIndex picks the page. Results return through the
 * collection overload of helper_Executed, which raises LoadComplete with the page count on page 1.
 * MovieDowndBool and the MovieListBool overloads decide whether a movie counts as downloadable, by
 * looking in the local download folder or on the file servers loaded in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Cloud.DataAccess;
using System.Windows.Input;
using Common.com;
using Cloud.ShowModels;
using Cloud.FileTransmit;
using Cloud.FileTransmit.DownManage;
using Cloud.ViewModes.IISService;
using Cloud.CustomerControl;
using Cloud.Foundations;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// MovieInfoViewModel
    /// </summary>
    public class MovieInfoViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Definition
        MovieAccess _movieAccess;

        private Visibility _isLoading;
        public Visibility _isDelding;
        public Visibility _isPDelding;
        private ObservableCollection<MovieInfo> _movies;
        private ObservableCollection<MovieInfo> _moviesinfo;
        private List<int> _listMovie;

        private int _pageIndex;
        private int _pagecount;
        private bool _flag;
        private MovieInfo _selectedItem;

        private RelayCommand _queryCommand;
        private RelayCommand _downLoad;
        private RelayCommand _singleDownCmd;        
        private RelayCommand _moviechangeDownCmd;
        private RelayCommand _moviechangeLoseCmd;

        private static MovieInfoViewModel _instance;

        private int _hotsort;
        #endregion

        /// <summary>
        /// Starts empty and is replaced in the constructor by the main group's file servers; the
        /// string overload of MovieListBool checks server copies against it.
        /// </summary>
        private List<Cloud.ShowModels.local.FileServer> fs_list = new List<Cloud.ShowModels.local.FileServer>();

        public Dictionary<int, long> DicMovieExice = new Dictionary<int, long>();

        /// <summary>
        /// Built on first read and returned unchanged afterwards, so the constructor's first query
        /// and file-server lookup run once.
        /// </summary>
        public static MovieInfoViewModel Instance
        {
            get
            {
                if (_instance == null)
                {

                    _instance = new MovieInfoViewModel();
                }
                return _instance;
            }
        }
    
        private MovieInfoViewModel()
        {
            Flag = false;
            PageIndex = 1;
            _movieAccess = new MovieAccess();
            ListMovie = new List<int>();
            HotSort = 0;
            // The first query starts here, with PageIndex 1 and the initial label, before the
            // file-server list below is assigned.
            QueryMovie();
            Dictionary<int, List<Cloud.ShowModels.local.FileServer>> dic = LoginAPI.Ins.getfileservers();
            // The dictionary indexer throws KeyNotFoundException when the main group has no entry;
            // that exception leaves the constructor, so the read of Instance throws as well.
            fs_list = dic[LoginAPI.Ins.getmaingroup()];
            
        }
        /// <summary>
        /// 列表编号
        /// </summary>
        public List<int> ListMovie
        {
            get { return _listMovie; }
            // No change notification here. The list is replaced by each query or switch and
            // toggled in place by MovieList.
            set
            {
                _listMovie = value;
            }
        }
        public bool Flag
        {
            set { 
                _flag = value;
                this.OnPropertyChanged("Flag");
            }
            get { return _flag; }
        }
        /// <summary>
        /// 正在载入
        /// </summary>
        public Visibility IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// 是否可删除
        /// </summary>
        public Visibility IsDelding
        {
            get
            {
                return this._isDelding;
            }
            set
            {
                this._isDelding = value;
                this.OnPropertyChanged("IsDelding");
            }
        }
        /// <summary>
        /// 是否可删除
        /// </summary>
        public Visibility IsPDelding
        {
            get
            {
                return this._isPDelding;
            }
            set
            {
                this._isPDelding = value;
                this.OnPropertyChanged("IsPDelding");
            }
        }
        /// <summary>
        /// 索引
        /// </summary>
        public int PageIndex
        {
            get
            {
                return this._pageIndex;
            }
            set
            {
                this._pageIndex = value;
                this.OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// 总数
        /// </summary>
        public int PageSize
        {
            get
            {
                // Read from client settings on every access, so a changed setting applies to the
                // next page fetch.
                return ClientSettingHelper.Setting.PageSize;
            }
        }

        /// <summary>
        /// 总数
        /// </summary>
        public int PageCount
        {
            get
            {
                return this._pagecount;
            }
            // Only GetMovie writes this, and only when it fetches page 1, so later pages keep the
            // count from that first page.
            set
            {
                _pagecount = value;
                this.OnPropertyChanged("PageCount");
            }
        }
        /// <summary>
        /// 课程信息集合
        /// </summary>
        public ObservableCollection<MovieInfo> Movies
        {
            get
            {
                return this._movies;
            }
            set
            {
                this._movies = value;
                this.OnPropertyChanged("Movies");
            }
        }

        /// <summary>
        /// 课程信息集合
        /// </summary>
        public ObservableCollection<MovieInfo> Moviesinfo
        {
            get
            {
                return this._moviesinfo;
            }
            set
            {
                this._moviesinfo = value;
                this.OnPropertyChanged("Moviesinfo");
            }
        }
        /// <summary>
        /// 选择项
        /// </summary>
        public MovieInfo SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                this._selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// 排序类型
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
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get
            {
                return _status;
            }
            // Like HotSort, this setter raises no change notification.
            set
            {
                _status = value;
            }
        }
        private string _movieTitle;
        /// <summary>
        /// 电影名称
        /// </summary>
        public string MovieTitle
        {
            get
            {
                return _movieTitle;
            }
            set
            {
                _movieTitle = value;
                this.OnPropertyChanged("MovieTitle");
            }
        }
        /// <summary>
        /// 1为直接进入,大厅进入  2为个人中心
        /// </summary>
        public ShowMovieCommon MovieCommon
        {
            // The getter always returns ShowMovieCommon.Int; the setter ignores its value and only
            // raises the change notification.
            get { return ShowMovieCommon.Int; }
            set
            {
                this.OnPropertyChanged("MovieCommon");
            }
        }


        private string _moviestate = "";
        /// <summary>
        /// 节目表上面的标题
        /// </summary>
        public string MovieStata
        {
            get
            {
                return this._moviestate;
            }
            set
            {
                // Nothing is stored here, because the label lives in _moviestate and the switch
                // methods write it directly. Assigning any value only makes bindings re-read the
                // current label.
                this.OnPropertyChanged("MovieStata");
            }
        }
        #region ICommand
        /// <summary>
        /// 查询
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                    _queryCommand = new RelayCommand(param =>
                    {
                        QueryMovie();
                    });
                return _queryCommand;
            }
        }
        /// <summary>
        /// 下载列表
        /// </summary>
        public ICommand DownLoad
        {
            get
            {
                if (_downLoad == null)
                    _downLoad = new RelayCommand(param =>
                    {
                        DownLoadMovie();
                    });
                return _downLoad;
            }
        }
        /// <summary>
        /// 下载单条数据
        /// </summary>
        public ICommand SingleDownCmd
        {
            get
            {
                // A new command is built on every read, here and in the two switch commands below,
                // unlike QueryCommand and DownLoad.
                _singleDownCmd = new RelayCommand(param =>
                {
                    DownSingle();
                });
                return _singleDownCmd;
            }
        }
                
        /// <summary>
        /// 切换
        /// </summary>
        public ICommand MovieChangeDownCmd
        {
            get
            {
                _moviechangeDownCmd = new RelayCommand(param =>
                {
                    MovieChangeDown();
                });
                return _moviechangeDownCmd;
            }
        }

        /// <summary>
        /// 未下载
        /// </summary>
        public ICommand MovieChangeLostCmd
        {
            get
            {
                _moviechangeLoseCmd = new RelayCommand(param =>
                {
                    MovieChangeLost();
                });
                return _moviechangeLoseCmd;
            }
        }
        #endregion
        public void ShowPage()
        {
            // Re-raises LoadComplete with the stored page count when called; nothing is raised
            // while the count is zero or no handler is attached.
            if (loadCompleteHandler != null && PageCount > 0)
            {
                this.loadCompleteHandler(this, new CustomEventArgs<int>(this.PageCount));
            }
        }

        /// <summary>
        /// This int overload is used by Movie_Info. It passes on _Movie_info's result to
        /// GetCountComplete subscribers: 1 when a movie was loaded, 0 when the lookup returned ID
        /// 0.
        /// </summary>
        private void helper_Executed(int sender, EventArgs e)
        {
            if (this.getCountCompleteHandler != null)
            {
                this.getCountCompleteHandler(this, new CustomEventArgs<int>(sender));
            }
        }
        #region Query
        /// <summary>
        /// 课程搜索
        /// </summary>
        public void QueryMovie()
        {
            // PageIndex and the label are kept, so this re-fetches the same page and filter. The
            // ticked IDs are cleared and the delete buttons hidden before the items are replaced.
            ListMovie = new List<int>();
            IsDelding = Visibility.Collapsed;
            IsPDelding = Visibility.Collapsed;
            IsLoading = Visibility.Visible;
            // Setting Movies to null empties the bound list while the load runs.
            Movies = null;
            AnsyHelper<ObservableCollection<MovieInfo>> ansy = new AnsyHelper<ObservableCollection<MovieInfo>>();
            ansy.Executed += new Asynandler<ObservableCollection<MovieInfo>>(helper_Executed);
            ansy.AsynDo(GetMovie);
        }
        #endregion
        #region 已下载

        /// <summary>
        /// 已下载
        /// </summary>
        private void MovieChangeDown()
        {
            ListMovie = new List<int>();
            IsDelding = Visibility.Collapsed;
            IsPDelding = Visibility.Collapsed;
            IsLoading = Visibility.Visible;
            // Any label without the not-downloaded text maps to state 2 in GetMovie. Resetting to
            // page 1 also makes GetMovie refresh PageCount.
            _moviestate = "已下载列表";
            PageIndex = 1;
            Movies = null;
            AnsyHelper<ObservableCollection<MovieInfo>> ansy = new AnsyHelper<ObservableCollection<MovieInfo>>();
            ansy.Executed += new Asynandler<ObservableCollection<MovieInfo>>(helper_Executed);
            ansy.AsynDo(GetMovie);
        }
        #endregion
        #region 未下载

        /// <summary>
        /// 切换未下载
        /// </summary>
        private void MovieChangeLost()
        {
            ListMovie = new List<int>();
            IsDelding = Visibility.Collapsed;
            IsPDelding = Visibility.Collapsed;
            IsLoading = Visibility.Visible;
            // This label contains the not-downloaded text, so GetMovie asks for state 0.
            _moviestate = "未下载列表";
            PageIndex = 1;
            Movies = null;
            AnsyHelper<ObservableCollection<MovieInfo>> ansy = new AnsyHelper<ObservableCollection<MovieInfo>>();
            ansy.Executed += new Asynandler<ObservableCollection<MovieInfo>>(helper_Executed);
            ansy.AsynDo(GetMovie);
        }
        #endregion


        /// <summary>
        /// 课程搜索回调方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void helper_Executed(ObservableCollection<MovieInfo> sender, EventArgs e)
        {
            // Replaces the list with the fetched page, then raises LoadComplete with the page
            // count only for page 1, the only page on which GetMovie refreshes PageCount.
            this.Movies = sender;
            IsLoading = Visibility.Collapsed;

            if (this.loadCompleteHandler != null && PageIndex == 1)
            {
                this.loadCompleteHandler(this, new CustomEventArgs<int>(this.PageCount));
            }
        }

        /// <summary>
        /// 点击进入电影详细
        /// </summary>
        /// <param name="MovieID"></param>
        public void Movie_Info(int MovieID)
        {
            AnsyHelper<int> ansy = new AnsyHelper<int>();
            ansy.Executed += new Asynandler<int>(helper_Executed);
            // The lookup runs through AnsyHelper, and its 1 or 0 result arrives in the int
            // overload of helper_Executed.
            ansy.AsynDo<int>(_Movie_info, MovieID);
            

        }
         /// <param name="MovieID"></param>
         /// <returns></returns>
        int _Movie_info(int MovieID)
        {
            // This writes SelectedItem, so Movie_Info and DownLoadMovie, which calls this for each
            // ticked ID, leave the last looked-up movie selected.
            this.SelectedItem = _movieAccess.GetMovieById_sql(Global.Instance.StoreId, MovieID);
            // When the returned item has ID 0, the method returns 0 and the display fields below
            // stay unfilled.
            if (SelectedItem.ID == 0)
            {
                return 0;
            }
            // A title longer than 11 characters is cut to 11 and given two dots, so a 14-character
            // title becomes 11 characters plus "..", 13 in all. Shorter titles are kept whole.
            this.SelectedItem.movie_Title = SelectedItem.Title.Length > 11 ? SelectedItem.Title.Substring(0, 11) + ".." : SelectedItem.Title;
            this.SelectedItem.movie_about = SelectedItem.About;
           
            
           
            
           
            return 1;
        }
        /// <summary>
        /// 列表编号
        /// </summary>
        public void MovieList(int MovieID)
        {
            // Toggles the ID, so a second call with the same ID removes it again.
            if (ListMovie.Contains(MovieID))
            {

                ListMovie.Remove(MovieID);
            }
            else
            {
                ListMovie.Add(MovieID);

            }
            // Both delete buttons show whenever at least one movie is ticked. Example: ticking 5
            // and then 5 again leaves the list empty and hides them.
            if (ListMovie.Count > 0)
            {
                IsDelding = Visibility.Visible;
                IsPDelding = Visibility.Visible;
            }
            else
            {
                IsDelding = Visibility.Collapsed;
                IsPDelding = Visibility.Collapsed;
            }

        }



       /// <summary>
       /// 列表查询
       /// </summary>
       /// <returns></returns>
        public ObservableCollection<MovieInfo> GetMovie()
        {
            IsDelding = Visibility.Collapsed;
            IsPDelding = Visibility.Collapsed;
            ObservableCollection<MovieInfo> musiclist = new ObservableCollection<MovieInfo>();
            // The state filter comes from the label: 2 by default, 0 when the label contains the
            // not-downloaded text, and -1 when ValidHelper.IsNull reports the label as null, which
            // overrides both.
            int movieState = 2;
            if (_moviestate.Contains("未下载列表"))
            {
                movieState = 0;
            }
            if (ValidHelper.IsNull(_moviestate))
            {
                movieState = -1;
            }
            // This local shadows the PageCount property, and only the page-1 branch below copies
            // it across.
            int PageCount = 0;
            try
            {
                // Every call fetches the page for the current label and PageIndex.
                List<MovieInfo> MovieInfoList = MusicStateList.Ins.GetPageMovieList(PageSize, PageIndex, out PageCount, movieState);
                if (PageIndex == 1)
                {
                    this.PageCount = PageCount;
                }
                string moviemovie = "";
                foreach (var item in MovieInfoList)
                {
                    moviemovie = "";
                    // The status mark comes from Movie_State: 1 gives the pending-move mark, 2 the
                    // downloaded mark, and any other value no mark.
                    if (item.Movie_State == 1)//待移动中
                    {
                        moviemovie = "（待移动）";
                    }
                    if (item.Movie_State == 2)//已下载
                    {
                        moviemovie = "（已下载）";
                    }
                    #region 直接在名称上添加状态
                    // A title fetched earlier may already carry a mark, and replacing it instead
                    // of appending keeps marks from stacking. Example: "X（待移动）" with state 2
                    // becomes "X（已下载）", and with state 0 becomes "X".
                    if (item.Title.Contains("（待移动）") || item.Title.Contains("（已下载）"))
                    {
                        item.Title = item.Title.Replace("（待移动）", moviemovie).Replace("（已下载）", moviemovie);
                    }
                    else
                    {
                        item.Title = item.Title + moviemovie;
                    }
                    #endregion
                    item.Operation = "0";
                    // Operation becomes "4" when the download manager's dictionary holds either
                    // key for this ID, and otherwise stays "0". For ID 42 the keys looked up are
                    // "420_3" and "421_3".
                    if (DownLoadManage.Instance.DownDict.Keys.Contains(item.ID + "0" + "_3") || DownLoadManage.Instance.DownDict.Keys.Contains(item.ID + "1" + "_3"))
                    {
                        item.Operation = "4";
                    }
                    
                    musiclist.Add(item);
                }
            }
            catch (Exception)
            {
            }
            // An exception during the fetch or the loop is swallowed above, so the caller gets a
            // partial or empty page.
            return musiclist;
        }


        /// <summary>
        /// 正片下载
        /// </summary>
        private void DownLoadMovie()
        {
            try
            {
                // Returns without showing the loading flag unless the user id is above 0.
                if (Global.Instance.UID <= 0)
                {
                    return;
                }
                IsLoading = Visibility.Visible;
                this.Moviesinfo = new ObservableCollection<MovieInfo>();
                // Each ticked ID is looked up synchronously through _Movie_info, which overwrites
                // SelectedItem; that item is flagged checked and gathered into Moviesinfo.
                foreach (int num in ListMovie)
                {
                    this._Movie_info(num);
                    this.SelectedItem.IsChecked = true;
                    this.Moviesinfo.Add(this.SelectedItem);

                }
                AnsyHelper<int> ansy = new AnsyHelper<int>();
                ansy.Executed += new Asynandler<int>(down_Executed);
                // MovieAdd runs with the gathered list and type 1, and its int result goes to
                // down_Executed.
                ansy.AsynDo(DownLoadHelper.Instance.MovieAdd, this.Moviesinfo, 1);//下载的是正片，所以是1
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", new string[] { "MovieInfoViewModel.DownLoadMovie()", ex.Message });
            }
        }
        void down_Executed(int sender, EventArgs e)
        {
            IsLoading = Visibility.Collapsed;
            // Maps MovieAdd's result to a message: -2 means the download drive is missing, and -1
            // and -3 both mean the package is insufficient. Any other value shows nothing, and the
            // loading flag is hidden in every case.
            switch (sender)
            {
                case -2:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您设置的下载目录对应磁盘可能不存在!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Alert));
                    break;
                case -3:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Alert));
                    break;
                case -1:
                    ShowMessageBox(this, new MessageBoxArgs("抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Alert));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 单条下载
        /// </summary>
        public void DownSingle()
        {
            try
            {
                if (Global.Instance.UID <= 0)
                {
                    return;
                }
                IsLoading = Visibility.Visible;
                ObservableCollection<MovieInfo> lstMusic = new ObservableCollection<MovieInfo>();
                // Downloads the current SelectedItem, whatever last set it. It is flagged checked
                // and sent alone with type 1 through AnsyDown.
                this.SelectedItem.IsChecked = true;
                lstMusic.Add(this.SelectedItem);
                AnsyHelper<int> ansy = new AnsyHelper<int>();
                ansy.Executed += new Asynandler<int>(down_Executed);
                ansy.AsynDo(AnsyDown, lstMusic, 1);//下载正片
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", new string[] { "MovieInfoViewModel.DownLoadMovie()", ex.Message });
            }
        }

        /// <summary>
        /// 正片下载
        /// </summary>
        /// <param name="mlist"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        int AnsyDown(ObservableCollection<MovieInfo> mlist, int type)
        {
            // Gives AsynDo a method taking the list and the type, and returns MovieAdd's result
            // unchanged.
            return DownLoadHelper.Instance.MovieAdd(mlist, type);
        }

        /// <summary>
        /// 电影是否可下载
        /// </summary>
        /// <param name="MovieID"></param>
        /// <returns></returns>
        public bool MovieDowndBool(int MovieID, int type)
        {
            try
            {
                // Reads entry 0 for this ID. With type 0 the "zhengpian" key is checked, and with
                // any other type the "pianhua" key.
                Dictionary<string, string> DicMovieDown = _movieAccess.GetRedisInfoById(ValidHelper.ToStr(MovieID), 0);
                if (DicMovieDown != null && DicMovieDown.Count > 0)
                {
                    if (type == 0)
                    {
                        if (DicMovieDown.ContainsKey("zhengpian"))
                        {
                            Dictionary<string, Object> dic = JsonHelper.DeserializeObject(ValidHelper.ToStr(DicMovieDown["zhengpian"]));
                            // The entry's JSON must contain Movie_Name. If a file of that name
                            // already exists in the download folder, false is returned; otherwise
                            // true.
                            if (File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ValidHelper.ToStr(dic["Movie_Name"]))))
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;

                        }
                    }
                    else
                    {
                        if (DicMovieDown.ContainsKey("pianhua"))
                        {
                            Dictionary<string, Object> dic = JsonHelper.DeserializeObject(ValidHelper.ToStr(DicMovieDown["pianhua"]));
                            if (File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ValidHelper.ToStr(dic["Movie_Name"]))))
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;

                        }


                    }


                }
            }
            catch (Exception ex)
            { ClassLoger.DEBUG("CloudClient", new string[] { "MovieInfoViewModel:DownLoadBool()", ex.Message }); }
            // A null or empty dictionary, a missing key and any exception, including a Movie_Name
            // absent from the JSON, all end here with true.
            return true;
        }
        /// <summary>
        /// 首页电影是否可下载
        /// </summary>
        /// <param name="MovieID"></param>
        /// <returns></returns>
        public bool MovieListBool(int MovieID, bool state = false)
        {
            try
            {
                string zhengian = string.Empty, pianhua = string.Empty;
                // ShowMovieInfo supplies the two paths, which go on to the string overload. Any
                // exception is logged and yields true.
                _movieAccess.ShowMovieInfo(MovieID, out zhengian, out pianhua);
                return MovieListBool(zhengian, pianhua, MovieID);
            }
            catch (Exception ex)
            { ClassLoger.DEBUG("CloudClient", new string[] { "MovieInfoViewModel:DownLoadBool()", ex.Message }); }
            return true;
        }
        /// <param name="DicMovieDown"></param>
        /// <param name="MovieID"></param>
        /// <returns></returns>
        public bool MovieListBool(Dictionary<string, string> DicMovieDown, int MovieID)
        {
            // The "file" key must be present, since the indexer throws otherwise and this overload
            // catches nothing. A null deserialization result counts as downloadable.
            Movie_FileInfo info = JsonHelper.DeserializeObject<Movie_FileInfo>(DicMovieDown["file"]);
            if (info == null)
            {
                return true;
            }

            string zhengian = info.zhengpian;
            string pianhua = info.pianhua;
            return MovieListBool(zhengian, pianhua, MovieID);
        }
        /// <summary>
        /// 删除电影是否为下载状态
        /// </summary>
        /// <param name="MovieID"></param>
        /// <returns></returns>
        public bool MovieListBool(string ph, string zp, int MovieID)
        {
            // Returns false only when both paths are non-null and both are found on the main
            // group's file servers. The first path is checked first, so when it is missing the
            // second is never looked up. Each server miss is logged with the movie ID.
            if (!ValidHelper.IsNull(ph))
            {
                if (!IISService.DiskCheckViewModel.Ins.ExistsBool(ph, fs_list))
                {
                    ClassLoger.Info("CloudClient", "Movie", "服务器中该电影正片不存在，重新下载！编号：" + MovieID);
                    return true;
                }
            }
            else
            {
                return true;
            }
            if (!ValidHelper.IsNull(zp))
            {
                if (!IISService.DiskCheckViewModel.Ins.ExistsBool(zp, fs_list))
                {
                    ClassLoger.Info("CloudClient", "Movie", "服务器中该电影片花不存在，重新下载！编号：" + MovieID);
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }
        #region IDataErrorInfo 成员

        /// <summary>
        /// Returns null for the object and for every column, so bound validation never reports an
        /// error.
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
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                // Only one subscriber is kept. While a handler is attached, further add calls are
                // ignored, so a second subscriber receives nothing until the first removes its
                // handler.
                if (loadCompleteHandler == null)
                    loadCompleteHandler += value;
            }
            remove
            {
                loadCompleteHandler -= value;
            }
        }

        private event EventHandler<EventArgs> searchCompleteHandler;
        public event EventHandler<EventArgs> SearchComplete
        {
            add
            {
                // Same single-subscriber rule as LoadComplete.
                if (searchCompleteHandler == null)
                    searchCompleteHandler += value;
            }
            remove
            {
                searchCompleteHandler -= value;
            }
        }

        private event EventHandler<CustomEventArgs<int>> getCountCompleteHandler;
        public event EventHandler<CustomEventArgs<int>> GetCountComplete
        {
            add
            {
                // Same single-subscriber rule as LoadComplete.
                if (getCountCompleteHandler == null)
                    getCountCompleteHandler += value;
            }
            remove
            {
                getCountCompleteHandler -= value;
            }
        }
    }
}
