/*
 * Backs a paged, filterable list of replacement songs and queues song downloads from it. Every
 * query or download runs through an AnsyHelper: the work method runs there, and its result comes
 * back through an Executed handler, which updates the bound properties and shows messages. A query
 * reads the filter properties and PageIndex, fills MusicReplaces, and sets PageCount only when
 * page 1 is loaded. Downloads go through AnsyDown to DownLoadHelper with one of three sources: the
 * selected song, the current page, or the whole filtered set. The single LoadComplete subscriber
 * is told the page count after a first-page load or when ShowPage is called.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Cloud.Foundations;
using Common.com;
using System.Collections.ObjectModel;
using Cloud.ShowModels;
using Cloud.ViewModes.Client;
using System.Windows.Controls;
using Cloud.FileTransmit.DownManage;
using Cloud.DataAccess;
using System.Linq;
using System.ComponentModel;

namespace Cloud.ViewModes
{
    /// <summary>
    /// One shared instance holds the filters, the loaded page and the loading state. Its
    /// IDataErrorInfo members report no errors.
    /// </summary>
    public class ReplaceViewModel : ViewModelBase,IDataErrorInfo
    {
        private int _pageIndex;
        private int _pageCount;
        /// <summary>
        /// Created on first read of Instance and kept for the rest of the process.
        /// </summary>
        private static ReplaceViewModel _instance;
        private Visibility _isLoading;
        private ObservableCollection<ShowMusic> _musicReplaces;
        private ShowMusic _selectedItem;
        private RelayCommand _queryCommand;
        private RelayCommand _checkAll;
        private RelayCommand _downLoad;
        private RelayCommand _downloadSelect;
        private RelayCommand _downLoadAll;
        private DateTime _btime;
        private DateTime _etime;
        private int _hotsort;
        private MusicAccess _musicAccess;
        private string _keyword;
        private string _lname;
        private string _themename;
        private string _musicdesckey;
        /// <summary>
        /// Guards DownLoadAll so that a second full download cannot start while one is still
        /// running. GetUpdate sets it back to true when it finishes, whether or not it failed.
        /// </summary>
        private bool _isComplete = true;

        /// <summary>
        /// The first read builds the instance, and the constructor starts the first query at once.
        /// </summary>
        public static ReplaceViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReplaceViewModel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 主构造
        /// </summary>
        private ReplaceViewModel()
        {
            _musicAccess = new MusicAccess();
            // Pages are 1-based. Page 1 is the only page whose load sets PageCount and raises
            // LoadComplete.
            PageIndex = 1;
            // The default time window runs from 1970-01-01 to one day after now, so no date filter
            // applies at first.
            ETime = DateTime.Now.AddDays(1);
            BTime = new DateTime(1970, 1, 1);
            HotSort = 0;
            MusicDescKey = "";
            // Starts the asynchronous query for page 1 with the defaults set above.
            QueryMusicReplace();
        }

        /// <summary>
        /// 歌手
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
        /// 专辑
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

        /// <summary>
        /// 通用页面参数
        /// </summary>
        public ShowMusicCommon MusicCommon
        {
            get { return ShowMusicCommon.Instance; }
            // The setter ignores the value it is given. It only raises a change notification, so
            // bindings re-read the shared ShowMusicCommon.Instance.
            set { OnPropertyChanged("MusicCommon"); }
        }

        /// <summary>
        /// 当前页索引
        /// </summary>
        public int PageIndex
        {
            get { return this._pageIndex; }
            set
            {
                this._pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get { return this._pageCount; }
            set
            {
                this._pageCount = value;
                OnPropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 每页大小，可设置
        /// </summary>
        public int PageSize
        {
            // Uses the client setting when one is loaded and falls back to 10 rows per page when
            // Setting is null.
            get { return ClientSettingHelper.Setting != null ? ClientSettingHelper.Setting.PageSize : 10; }
        }

        /// <summary>
        /// 是否正在加载
        /// </summary>
        public Visibility IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 歌曲素材集
        /// </summary>
        public ObservableCollection<ShowMusic> MusicReplaces
        {
            get { return this._musicReplaces; }
            set
            {
                this._musicReplaces = value;
                OnPropertyChanged("MusicReplaces");
            }
        }

        /// <summary>
        /// 选择歌曲项
        /// </summary>
        public ShowMusic SelectedItem
        {
            get { return this._selectedItem; }
            set
            {
                this._selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int MusicCount
        {
            // Reads 0 while MusicReplaces is null, for example during a query, because
            // QueryMusicReplace clears the collection first. This property raises no change
            // notification of its own.
            get { return MusicReplaces != null ? MusicReplaces.Count : 0; }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BTime
        {
            get { return this._btime; }
            set
            {
                this._btime = value;
                OnPropertyChanged("BTime");
            }
        }

        /// <summary>
        /// 截止时间
        /// </summary>
        public DateTime ETime
        {
            get { return this._etime; }
            set
            {
                this._etime = value;
                OnPropertyChanged("ETime");
            }
        }

        /// <summary>
        /// 是否推荐
        /// </summary>
        public int HotSort
        {
            get { return this._hotsort; }
            set
            {
                this._hotsort = value;
                OnPropertyChanged("HotSort");
            }
        }

        /// <summary>
        /// 关键字
        /// </summary>
        public string KeyWord
        {
            get { return this._keyword; }
            set
            {
                this._keyword = value;
                OnPropertyChanged("KeyWord");
            }
        }

        public string MusicDescKey
        {
            get { return this._musicdesckey; }
            set
            {
                this._musicdesckey = value;
                OnPropertyChanged("MusicDescKey");
            }
        }
        #region 命令

        /// <summary>
        /// 查询
        /// </summary>
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param => QueryMusicReplace());
                }

                return _queryCommand;
            }
        }

        /// <summary>
        /// 全选或反选
        /// </summary>
        public ICommand CheckCommand
        {
          get
          {
            if (_checkAll == null)
            {
              _checkAll =new RelayCommand(param => Check());
            }
            return _checkAll;
          }
        }

        /// <summary>
        /// 下载素材
        /// </summary>
        public ICommand DownLoadCommand
        {
            get
            {
                if (_downLoad == null)
                {
                    _downLoad = new RelayCommand(param => DownLoadMusic());
                }

                return _downLoad;
            }
        }

        /// <summary>
        /// 下载选中素材
        /// </summary>
        public ICommand DownLoadSelecteCmd
        {
            get
            {
                if (_downloadSelect == null)
                {
                    _downloadSelect = new RelayCommand(param => DownSelect());
                }

                return _downloadSelect;
            }
        }

        /// <summary>
        /// Unlike the other commands, this getter creates a new RelayCommand on every read instead
        /// of caching the first one.
        /// </summary>
        public ICommand DownLoadAllCommand
        {
            get
            {
                _downLoadAll = new RelayCommand(param => DownLoadAll());
                return _downLoadAll;
            }
        }
        #endregion

        /// <summary>
        /// 选择一页素材
        /// </summary>
        public void ShowPage()
        {
            // Lets a view ask again for the page count after load. Nothing is raised while
            // PageCount is 0 or below, or when no one has subscribed.
            if (loadCompleteHandler != null)
            {
                if (PageCount > 0)
                {
                    this.loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
                }
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        private void DownLoadMusic()
        {
            // Queues only SelectedItem, and only for a user with a positive UID. With no selection
            // the method does nothing.
            if (Global.Instance.UID > 0 && SelectedItem != null)
            {
                // If GetDownFileNumber reports 100 or more, the song is not added, and the user is
                // warned instead.
                if (_musicAccess.GetDownFileNumber() >= 100)
                {
                    ShowMessageBox(this,
                                   new MessageBoxArgs(
                                       "已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！",
                                       "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    return;
                }
                IsLoading = Visibility.Visible;
                var tmpList = new ObservableCollection<ShowMusic>();
                // Sets these flags on the selected item itself before it is wrapped in a one-item
                // list. The same flags are set again each time it is queued.
                SelectedItem.IsSinger = true;
                SelectedItem.Operation = "1";
                SelectedItem.ClientBury = 3;
                tmpList.Add(SelectedItem);

                var helper = new AnsyHelper<int>();
                helper.Executed += down_Executed;
                // Runs AnsyDown with type -1 off the calling path. down_Executed then receives the
                // int that DownLoadHelper.Add returns.
                helper.AsynDo<ObservableCollection<ShowMusic>, int>(AnsyDown, tmpList, -1);
            }
        }

        /// <summary>
        /// 异步下载
        /// </summary>
        /// <param name="mlist"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private int AnsyDown(ObservableCollection<ShowMusic> mlist, int type) {
          // Serves all three download paths. The type is -1 for the selected song or the current
          // page and -2 for the whole filtered set. The return value is passed on to
          // down_Executed.
          return DownLoadHelper.Instance.Add(mlist, type);
        }

        /// <summary>
        /// 下载判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void down_Executed(int sender, EventArgs e)
        {

            IsLoading = Visibility.Collapsed;
            // Turns negative result codes from DownLoadHelper.Add into warnings. Any other value,
            // such as 0 from a failed GetUpdate, shows nothing.
            switch (sender)
            {
                case -2:
                    ShowMessageBox(this,
                                   new MessageBoxArgs(
                                       "抱歉，您设置的下载目录对应磁盘可能不存在!", "提示",
                                       CustomBoxButtons.OK,
                                       CustomBoxIcon.Warning));
                    break;
                case -3:
                    ShowMessageBox(this,
                                   new MessageBoxArgs(
                                       "抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK,
                                       CustomBoxIcon.Warning));
                    break;
                // Shows the same text as -3.
                case -1:
                      ShowMessageBox(this,
                                     new MessageBoxArgs(
                                         "抱歉，您的套餐不足!", "提示", CustomBoxButtons.OK,
                                         CustomBoxIcon.Warning));
                    break;
                case -4:
                        ShowMessageBox(this,
                                       new MessageBoxArgs(
                                           Global.Instance.paymentError, "提示", CustomBoxButtons.OK,
                                           CustomBoxIcon.Warning));
                    break;
                case -5:
                       ShowMessageBox(this, new MessageBoxArgs("抱歉，当前不是下载时间！", "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 根据查询条件查询替换节目素材
        /// </summary>
        private void QueryMusicReplace()
        {
            IsLoading = Visibility.Visible;
            // Clears the list before the query starts, so the view and MusicCount show nothing
            // until helper_Executed sets the new page.
            MusicReplaces = null;
            var helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed += helper_Executed;
            helper.AsynDo(GetMusic);
        }

        /// <summary>
        /// 查询成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            MusicReplaces = sender;
            IsLoading = Visibility.Collapsed;
            // Only a page-1 load reports PageCount, the value GetMusic has just set. Loads of
            // other pages change only the list.
            if (this.loadCompleteHandler != null && PageIndex == 1)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// 查询替换节目素材线程处理
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<ShowMusic> GetMusic() {
            var list = new ObservableCollection<ShowMusic>();
            var tag = 0;
            try {
                // Passes the current filters and page to GetList. The total used for PageCount
                // comes back through the tag out parameter.
                var data = MusicStateList.Ins.GetList(1, PageIndex, PageSize, Lname, ThemeName, BTime, ETime, -1, HotSort, -1, -1, MusicDescKey, out tag,0);
                // Joins the returned keys into one comma-separated string. For keys 12 and 15 that
                // is "12,15". Full song details are then loaded from that string.
                list = _musicAccess.GetMusicInfo(string.Join(",", data.Keys.ToArray()), ClientSettingHelper.Setting.DepotType,
                                       ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID);
#region 匹配状态

                // PageCount is refreshed only on page 1, so moving between pages keeps the count
                // from the first load.
                if(PageIndex == 1) {
                    PageCount = tag;
                }
                foreach(var music in list) {
                    music.Operation = "1";
                    music.OldOperation = "1";
                    // A song whose Music_No plus "_0" is already a key in DownLoadManage's
                    // dictionary is marked "4" instead of "1". OldOperation stays "1".
                    if(DownLoadManage.Instance.DownDict.Keys.Contains(music.Music_No + "_0")) {
                        music.Operation = "4";
                    }
                }

#endregion
            } catch(Exception ex) {
                // On failure the error is logged and the list is returned as it stands. That is
                // empty if the failure came before GetMusicInfo returned.
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 全部选择
        /// </summary>
        private void Check()
        {
          if (MusicReplaces!=null&&MusicReplaces.Count>0)
          {
            // Works as a toggle. If any song is checked, all are unchecked. Only when none are
            // checked are all checked. With three songs and one checked, all three end up
            // unchecked.
            bool flag = false;

            foreach (ShowMusic music in MusicReplaces)
            {
                music.ClientBury = 3;
              if (music.IsChecked==true)
              { 
                flag=true;
              }
            }
            // The first loop has already set ClientBury to 3 on every song, whichever branch runs
            // here.
            if (flag)
            {
              foreach (ShowMusic music in MusicReplaces)
              {
                music.IsChecked = false;
              }
            }
            else
            {
              foreach (ShowMusic music in MusicReplaces)
              {
                  music.IsChecked = true;
                  music.ClientBury = 3;
              }
            }
          }
        }

        /// <summary>
        /// 下载当前频道的全部歌曲
        /// </summary>
        private void DownLoadAll()
        {
            // Needs a logged-in user (UID above 0). Without one, the click is ignored silently.
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            // While a previous run has not finished, further clicks do nothing.
            if (_isComplete)
            {
                IsLoading = Visibility.Visible;
                _isComplete = false;
                var helper = new AnsyHelper<int>();
                helper.Executed += down_Executed;
                helper.AsynDo(GetUpdate);
            }

        }

        /// <summary>
        /// 下载当频道全部歌曲线程处理
        /// </summary>
        /// <returns></returns>
        private int GetUpdate()
        {
            var list = new ObservableCollection<ShowMusic>();
            var tag = 0;
            try
            {
                // This GetList call takes no page arguments. It fetches every song that matches
                // the singer, album and time filters, and adds it to the list in order.
                var data = MusicStateList.Ins.GetList(1, Lname, ThemeName, BTime, ETime, -1);
                if (data.Count > 0)
                {
                    foreach (var m in data)
                        list.Add(m);
                }
                // Type -2 marks a whole-set download. If an exception is thrown here or earlier,
                // tag stays 0 and down_Executed shows no message.
                tag = AnsyDown(list, -2);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "ReplaceViewMode.GetUpdate()+" + ex.Message);
            }
            // This runs after the try/catch, so the loading indicator and the _isComplete guard
            // are reset whether the work succeeded or failed.
            IsLoading = Visibility.Collapsed;
            _isComplete = true;
            return tag;
        }

        /// <summary>
        /// 下载选中歌曲
        /// </summary>
        private void DownSelect()
        {
            if (Global.Instance.UID <= 0)
            {
                return;
            }
            if (MusicReplaces == null || MusicReplaces.Count == 0)
            {
                return;
            }
            if (_musicAccess.GetDownFileNumber() >= 100)
            {
                ShowMessageBox(this,
                               new MessageBoxArgs(
                                   "已超出最大下载任务，请您耐心等待云端下载完毕后再继续添加！",
                                   "提示", CustomBoxButtons.OK, CustomBoxIcon.Warning));
                return;
            }
            var helper = new AnsyHelper<int>();
            IsLoading = Visibility.Visible;
            helper.Executed += down_Executed;
            // Hands over the whole current MusicReplaces collection, not a copy filtered by
            // IsChecked, with type -1.
            helper.AsynDo<ObservableCollection<ShowMusic>, int>(AnsyDown, MusicReplaces, -1);
        }

        /// <summary>
        /// 查询替换节目素材查询完成事件
        /// </summary>
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;
        /// <summary>
        /// 查询替换节目素材查询完成事件
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {
            add
            {
                // Keeps only the first subscriber. While a handler is attached, later add calls
                // are ignored. A new handler is accepted only after the existing one is removed.
                if (this.loadCompleteHandler == null)
                {
                    this.loadCompleteHandler += value;
                }
            }
            remove
            {
                this.loadCompleteHandler -= value;
            }
        }

        #region IDataErrorInfo 成员

        public string Error
        {
            // Returning null for Error and for every column tells WPF binding validation that no
            // property has an error.
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        #endregion
    }
}
