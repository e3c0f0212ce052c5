using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 歌星页 (001 SingerList): 按歌星类别 (SingerType, 空为全部) 与首字母 (QueryText) 分页取歌星 (SingerAccess.Karaok_GetSinger)
    /// </summary>
    public class SingerListViewModel : ViewModelBase
    {
        private static SingerListViewModel _instance;
        public static SingerListViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SingerListViewModel();
                }
                return _instance;
            }
        }

        private SingerAccess _singerAccess = new SingerAccess();
        private bool _loaded;

        private SingerListViewModel()
        {
            PageIndex = 1;
            // 歌星页按每页 70 位分页 (SingerList.xaml.cs)
            PageSize = 70;
            SingerType = "";
            QueryText = "";
        }

        public string SingerType { get; set; }

        public string QueryText { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int PageCount { get; private set; }

        private ObservableCollection<ShowSinger> _singers = new ObservableCollection<ShowSinger>();
        public ObservableCollection<ShowSinger> Singers
        {
            get { return _singers; }
            set { _singers = value; OnPropertyChanged("Singers"); }
        }

        /// <summary>
        /// 一页歌星取完 (Result 为歌星总数)
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete;

        private RelayCommand _queryCommand;
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param =>
                    {
                        AnsyHelper<ObservableCollection<ShowSinger>> helper = new AnsyHelper<ObservableCollection<ShowSinger>>();
                        helper.Executed += (list, e) =>
                        {
                            Singers = list;
                            _loaded = true;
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
        /// 页面打开时: 第一次查询, 之后把已有的总数再报给新订阅的页面
        /// </summary>
        public void ShowPage()
        {
            if (!_loaded)
            {
                QueryCommand.Execute(true);
            }
            else if (LoadComplete != null)
            {
                LoadComplete(this, new CustomEventArgs<int>(PageCount));
            }
        }

        private ObservableCollection<ShowSinger> Query()
        {
            int count;
            ObservableCollection<ShowSinger> list = _singerAccess.Karaok_GetSinger(PageIndex, PageSize, QueryText, SingerType, ClientSettingHelper.Setting.DepotType, out count);
            PageCount = count;
            return list;
        }
    }
}
