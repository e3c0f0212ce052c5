using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 搜索结果 (001 QueryResult 页; 主窗口搜索框、歌星页的歌星名与头像): 按关键字分页查云曲库
    /// (MusicAccess.GetMusicInfo, op=getmusiclist)
    /// </summary>
    public class QueryResultViewModel : ViewModelBase
    {
        private static QueryResultViewModel _instance;
        public static QueryResultViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new QueryResultViewModel();
                }
                return _instance;
            }
        }

        private MusicAccess _musicAccess = new MusicAccess();

        private QueryResultViewModel()
        {
            PageIndex = 1;
            PageSize = 20;
        }

        public string KeyWord { get; set; }

        /// <summary>
        /// 主窗口搜索时设为不筛选的值 (1970-1-1 与 -1), 查询不用它们
        /// </summary>
        public DateTime BTime { get; set; }

        public int Status { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        private int _pageCount;
        /// <summary>
        /// 匹配的歌曲总数 (页码控件按它与 PageSize 分页)
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; OnPropertyChanged("PageCount"); }
        }

        private ObservableCollection<ShowMusic> _musics = new ObservableCollection<ShowMusic>();
        public ObservableCollection<ShowMusic> Musics
        {
            get { return _musics; }
            set { _musics = value; OnPropertyChanged("Musics"); }
        }

        private RelayCommand _queryCommand;
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param =>
                    {
                        AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
                        helper.Executed += (list, e) =>
                        {
                            Musics = list;
                            if (LoadComplete != null)
                            {
                                LoadComplete(this, new CustomEventArgs<int>(PageCount));
                            }
                        };
                        helper.AsynDo(Query);
                    });
                }
                return _queryCommand;
            }
        }

        /// <summary>
        /// 一页结果查完 (Result 为总数)
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete;

        private ObservableCollection<ShowMusic> Query()
        {
            int count = 0;
            ObservableCollection<ShowMusic> result = new ObservableCollection<ShowMusic>();
            try
            {
                ObservableCollection<ShowMusic> page = _musicAccess.GetMusicInfo(KeyWord ?? "", PageIndex, PageSize, ClientSettingHelper.Setting.DepotType, 0,
                    ClientSettingHelper.Setting.IsNormal, Global.Instance.StoreId, Global.Instance.UID, out count);
                foreach (ShowMusic m in page)
                {
                    // 与曲库页相同: 下载队列里的为 "4"
                    m.Operation = DownLoadManage.Instance.DownDict.Keys.Contains(m.Music_No + "_0") ? "4" : "0";
                    m.OldOperation = "0";
                    result.Add(m);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", "QueryResultViewModel.Query()" + ex.Message);
            }
            PageCount = count;
            return result;
        }
    }
}
