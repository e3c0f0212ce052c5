using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 已上传ViewModel
    /// </summary>
    public class UploadCompleteViewModel : ViewModelBase
    {
        private int _pageCount;
        private UploadMusicAccess _umAccess;
        private ObservableCollection<ShowUploadMusic> _musicList;
        private static UploadCompleteViewModel _instance;
        /// <summary>
        /// Returns null when no user is logged in. Otherwise every read builds a new instance, and
        /// its constructor starts a fresh query.
        /// </summary>
        public static UploadCompleteViewModel Instance
        {
            get
            {
                if (Global.Instance.UID <= 0)
                {
                    return null;
                }
                _instance = new UploadCompleteViewModel();
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }


        private int _pageIndex = 1;

//页码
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
        /// -1 is the initial review-state filter passed to GetUploadMusic.
        /// </summary>
        private int _state = -1;
        //审核状态

        private Visibility _isLoading;
        /// <summary>
        /// 加载状态
        /// </summary>
        public Visibility IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Skips notification when the value has not changed.
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public int PageSize
        {
            // Read from the global settings on every access.
            get { return ClientSettingHelper.Setting.PageSize; }

        }

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
               
                _pageCount = value;
                OnPropertyChanged("PageCount");
            }
        }

        public ObservableCollection<ShowUploadMusic> MusicList
        {
            get { return _musicList; }
            set
            {
                _musicList = value;
                OnPropertyChanged("MusicList");
            }
        }

        public int State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        private RelayCommand _queryCommand;
        public ICommand QueryCommand
        {
            get
            {
                _queryCommand = new RelayCommand(param => QueryUpload());
                return _queryCommand;
            }
        }
        public static bool IsHasInstance = false;
        public static bool isFrist = true;
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;
        /// <summary>
        /// Only the first subscriber is kept. Further adds are ignored while a handler is attached.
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

        private Thread thQuery;

        public UploadCompleteViewModel()
        {
            QueryUpload();
        }

        private void QueryUpload()
        {
            // A query still running is aborted before the next one starts.
            if (thQuery != null)
            {
                thQuery.Abort();
                thQuery = null;
            }
            thQuery = new Thread(new ThreadStart(this.AnsyQuery));
            thQuery.Start();
        }

        private void AnsyQuery()
        {
            // Waits 1.2 s before loading. A new query issued during this wait aborts this thread
            // while it sleeps.
            Thread.Sleep(1200);
            IsLoading = Visibility.Visible;
            MusicList = null;
            AnsyHelper< ObservableCollection<ShowUploadMusic>> helper = new AnsyHelper<ObservableCollection<ShowUploadMusic>>();
            // The list is fetched synchronously on this worker thread, and the properties below
            // are set from it.
            helper_Executed(GetList(), null);
        }

        private void helper_Executed(ObservableCollection<ShowUploadMusic> sender, EventArgs e)
        {
            IsLoading = Visibility.Collapsed;
            MusicList = sender;
            // LoadComplete fires only for the first page, carrying the count that page reported.
            if (PageIndex == 1 && loadCompleteHandler != null)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        private ObservableCollection<ShowUploadMusic> GetList()
        {

            ObservableCollection<ShowUploadMusic> model = new ObservableCollection<ShowUploadMusic>();
            try
            {
                if (_umAccess == null)
                {
                    _umAccess = new UploadMusicAccess();
                }
                int count;
                // The count is taken only on page 1, so later pages keep the first page's
                // PageCount.
                model = _umAccess.GetUploadMusic(Global.Instance.UID, Global.Instance.StoreId, PageIndex, PageSize,State,out count);
                if (PageIndex == 1)
                {
                    PageCount = count;
                }

            }
            catch (Exception err)
            {
                // On failure the empty collection created above is returned, and the error is only
                // logged.
                ClassLoger.Error("CloudClient", "UploadCompleteViewModel.GetList()+" + err.Message);
            }
            return model;
        }    
       
        public void ShowPage()
        {
            // Re-raises LoadComplete with the current count, and only when that count is positive.
            if (loadCompleteHandler != null && PageCount > 0)
            {
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }
    }
}
