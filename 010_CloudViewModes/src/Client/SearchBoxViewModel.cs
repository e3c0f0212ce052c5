using System;
using System.Collections.Generic;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 主窗口搜索框的联想词: 按输入向云平台取关键字 (MusicAccess.GetKeyWordList, op=getkeywordlist), 结果由 LoadComplete 送回
    /// </summary>
    public class SearchBoxViewModel : ViewModelBase
    {
        private static SearchBoxViewModel _instance;
        public static SearchBoxViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SearchBoxViewModel();
                }
                return _instance;
            }
        }

        private MusicAccess _musicAccess = new MusicAccess();

        public string SearchText { get; set; }

        public event EventHandler<CustomEventArgs<List<ShowSearch>>> LoadComplete;

        private RelayCommand _queryCommand;
        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                {
                    _queryCommand = new RelayCommand(param =>
                    {
                        string text = SearchText;
                        AnsyHelper<List<ShowSearch>> helper = new AnsyHelper<List<ShowSearch>>();
                        helper.Executed += (list, e) =>
                        {
                            if (LoadComplete != null)
                            {
                                LoadComplete(this, new CustomEventArgs<List<ShowSearch>>(list ?? new List<ShowSearch>()));
                            }
                        };
                        helper.AsynDo(() => _musicAccess.GetKeyWordList(text, ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID));
                    });
                }
                return _queryCommand;
            }
        }
    }
}
