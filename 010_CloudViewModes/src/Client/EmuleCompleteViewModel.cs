/*
 * Keeps the list of completed downloads as one shared view model, exposed as CompleteList for
 * binding. Query starts an AnsyHelper load. GetList reads the stored records and wraps each one in
 * a loader, and helper_Executed swaps the finished collection in and hides the loading flag.
 * Deleting goes through DelComplete for confirmation, then Delete removes each checked record from
 * storage and hands the list removal to the dispatcher captured at construction. CheckAll flips
 * the checked state of all items as a group.
 */
using System;
using System.Collections.Generic;
using Cloud.FileTransmit.DownManage;
using System.Collections.ObjectModel;
using Cloud.CustomerControl;
using System.Windows;
using Cloud.DataAccess;
using System.Windows.Input;
using Common.com;
using System.Windows.Threading;
using Cloud.ShowModels;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 音乐下载ViewModel
    /// </summary>
    public class EmuleCompleteViewModel : Cloud.Foundations.ViewModelBase
    {
        /// <summary>
        /// Created on the first read of Instance, and every later read returns the same object, so
        /// the constructor and its first Query run once.
        /// </summary>
        private static EmuleCompleteViewModel _instance;
        /// <summary>
        /// This is the dispatcher of the thread that first reads Instance; Delete invokes list
        /// removals through it.
        /// </summary>
        private Dispatcher _dis;

        DownAccess _dal = new DownAccess();
        /// <summary>
        /// EmuleCompleteViewModel
        /// </summary>
        private EmuleCompleteViewModel()
        {
            _dis = Dispatcher.CurrentDispatcher;
            // Starts as an empty collection so bindings see a list before the first load finishes;
            // helper_Executed later replaces it entirely.
            _completeList = new ObservableCollection<DownLoaderAbs>();
            this.Query();
        }

        public static EmuleCompleteViewModel Instance
        {
            get
            {
                if (_instance == null)
                {

                    _instance = new EmuleCompleteViewModel();
                }
                return _instance;
            }
        }

        private ObservableCollection<DownLoaderAbs> _completeList;
        /// <summary>
        /// 下载完成
        /// </summary>
        public ObservableCollection<DownLoaderAbs> CompleteList
        {
            get { return _completeList; }
            set
            {
                _completeList = value;
                this.OnPropertyChanged("CompleteList");
            }
        }

        private Visibility _isLoading = Visibility.Collapsed;
        /// <summary>
        /// 数据正在加载标志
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

        #region 删除命令

        private ICommand _delCmd;
        /// <summary>
        /// 删除下载完成的音乐
        /// </summary>
        public ICommand DelCmd
        {
            get
            {
                if (_delCmd == null)
                    _delCmd = new RelayCommand((param) => DelComplete());
                return _delCmd;
            }
        }
        #endregion

        #region CheckAllCmd

        private ICommand _checkallCmd;
        public ICommand CheckAllCmd
        {
            get
            {
                if (_checkallCmd == null)
                    _checkallCmd = new RelayCommand((param) => CheckAll());
                return _checkallCmd;
            }
        }
        #endregion

        #region QueryCmd

        private ICommand _queryCmd;
        public ICommand QueryCmd
        {
            get
            {
                // Unlike DelCmd and CheckAllCmd, this builds a new RelayCommand on every read.
                _queryCmd = new RelayCommand((param) => Query());
                return _queryCmd;
            }
        }
        #endregion

        /// <summary>
        /// 删除下载完成的音乐
        /// </summary>
        private void DelComplete()
        {
            bool isexist = false;//判断是否有选中对象
            for (int i = 0; i < CompleteList.Count; i++)
            {
                if (CompleteList[i].IsCheck)
                {
                    isexist = true;
                    break;
                }
            }
            // The prompt only appears when at least one item is checked. With none checked, no
            // prompt is shown and Delete finds nothing to remove. Cancel ends here, and any other
            // result goes on to the delete.
            if (isexist && CompleteList.Count > 0 && CustomBox.Show("确定要删除选中的歌曲吗？", "提示", Foundations.CustomBoxButtons.OKAndCancel, Foundations.CustomBoxIcon.Warning, (Window)ManageHelper.MainWindow) == MessageBoxResult.Cancel)
            {
                return;
            }
            AnsyHelper<object> ansyhelper = new AnsyHelper<object>();
            ansyhelper.AsynDo(Delete);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        private object Delete()
        {
            // Walks from the end so that removing item i leaves the indices below it unchanged;
            // Dispatcher.Invoke waits for the removal, so the list has shrunk before i is
            // decremented.
            for (int i = CompleteList.Count - 1; i >= 0; i--)
            {
                try
                {
                    DownLoaderAbs loader = CompleteList[i];
                    if (loader.IsCheck)
                    {
                        // The storage delete comes first; if it throws, the empty catch skips this
                        // item, it stays in the list, and the loop goes on with the next index.
                        _dal.Delete(loader.MusicInfo.ID);

                        _dis.Invoke(new HelperDelegate<DownLoaderAbs>(this.Remove), loader);
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// 删除完成项
        /// </summary>
        /// <param name="dl"></param>
        private void Remove(DownLoaderAbs dl)
        {
            CompleteList.Remove(dl);
        }


        /// <summary>
        /// 全选或取消全选
        /// </summary>
        private void CheckAll()
        {
            if (CompleteList == null || CompleteList.Count == 0)
            {
                return;
            }
            bool isexist = false;//有选中任务
            for (int i = 0; i < CompleteList.Count; i++)
            {
                if (CompleteList[i].IsCheck)
                {
                    isexist = true;
                    break;
                }
            }
            // If any item is checked, every item is unchecked, and only when none are checked are
            // all of them checked. Example: three items with one checked end with all three
            // unchecked.
            if (isexist)
            {
                for (int i = 0; i < CompleteList.Count; i++)
                {
                    CompleteList[i].IsCheck = false;
                }
            }
            else
            {
                for (int i = 0; i < CompleteList.Count; i++)
                {
                    CompleteList[i].IsCheck = true;
                }
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void Query()
        {
            IsLoading = Visibility.Visible;
            AnsyHelper<ObservableCollection<DownLoaderAbs>> ansyhelper = new AnsyHelper<ObservableCollection<DownLoaderAbs>>();
            ansyhelper.Executed += new Asynandler<ObservableCollection<DownLoaderAbs>>(helper_Executed);
            ansyhelper.AsynDo(GetList);
        }

        /// <summary>
        /// Runs when GetList finishes; assigning CompleteList raises the property change so
        /// bindings switch to the new collection.
        /// </summary>
        void helper_Executed(ObservableCollection<DownLoaderAbs> sender, EventArgs e)
        {
            IsLoading = Visibility.Collapsed;
            CompleteList = sender;
        }

        private ObservableCollection<DownLoaderAbs> GetList()
        {
            ObservableCollection<DownLoaderAbs> comlist = new ObservableCollection<DownLoaderAbs>();
            try
            {
                // Each record from GetDownList(1) is turned into a loader by
                // EmuleDownViewModel.Instance.GetLoader, in the order the records are returned.
                List<DownFile> list = _dal.GetDownList(1);
                foreach (var item in list)
                {
                    DownLoaderAbs loader = EmuleDownViewModel.Instance.GetLoader(item);
                    comlist.Add(loader);
                }
            }
            catch { }
            // Exceptions are swallowed above, so a failed read yields only the loaders added
            // before the failure, possibly none.
            return comlist;
        }
    }
}
