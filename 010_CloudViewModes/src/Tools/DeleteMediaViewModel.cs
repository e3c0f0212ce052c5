/*
 * Lists media for deletion one page at a time and deletes single, checked or all entries through
 * DeleteMediaAccess. The constructor reads client settings through AnsyHelper, and when that read
 * completes the first query runs. Each query fills Musics and, on page one, sets PageCount and
 * raises LoadComplete. Database work runs in functions handed to AnsyHelper.AsynDo, while removals
 * from Musics go through the Dispatcher captured at construction. Checked flags on the items drive
 * DelSelected, Selected toggles them all at once, and MusicNo is trimmed at its first dot before
 * every delete.
 */
namespace Cloud.ViewModes.Tools
{
    using Cloud.DataAccess;
    using Cloud.ShowModels;
    using Common.com;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class DeleteMediaViewModel : Cloud.Foundations.ViewModelBase
    {
        private RelayCommand _queryCmd;
        private RelayCommand _delCmd;
        private RelayCommand _delSelectedCmd;
        private RelayCommand _delAllCmd;
        private RelayCommand _selectedCmd;
        private ObservableCollection<ShowDeleteMusic> _musics;
        private ShowDeleteMusic _selectedItem;
        private int _pageIndex = 1;
        private int _pageCount;
        private Visibility _isLoading;
        /// <summary>
        /// Dispatcher of the thread that built the view model; worker-side deletes use it so that
        /// removals from Musics run on that thread, which WPF requires for a bound
        /// ObservableCollection.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Passed as the third argument of the data query; changing it does not start a new query
        /// by itself.
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Raised after a query completes while PageIndex is 1, carrying PageCount; later pages do
        /// not raise it.
        /// </summary>
        public event EventHandler<CustomEventArgs<int>> LoadComplete;

        public DeleteMediaViewModel()
        {
            // Captured here, so the view model has to be constructed on the UI thread for Remove
            // calls to reach the bound list.
            this._dispatcher = Dispatcher.CurrentDispatcher;
            // The indicator stays visible until the first query's handler collapses it.
            this.IsLoading = Visibility.Visible;
            AnsyHelper<object> helper = new AnsyHelper<object>();
            // This object overload runs when the settings read finishes and starts the first
            // Query.
            helper.Executed += new Asynandler<object>(this.helper_Executed);
            helper.AsynDo(new Func<object>(this.GetSetting));
        }

        private void helper_Executed(object sender, EventArgs e)
        {
            // PageIndex is still at its initial 1 unless a binding changed it, so the first load
            // sets PageCount and fires LoadComplete.
            this.QueryCmd.Execute(true);
        }

        public ObservableCollection<ShowDeleteMusic> Musics
        {
            get
            {
                return this._musics;
            }
            set
            {
                this._musics = value;
                base.OnPropertyChanged("Musics");
            }
        }

        public ShowDeleteMusic SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                this._selectedItem = value;
                base.OnPropertyChanged("SelectedItem");
            }
        }

        public int PageIndex
        {
            get
            {
                return this._pageIndex;
            }
            set
            {
                this._pageIndex = value;
                base.OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// Fixed size of 20 passed to every query together with PageIndex.
        /// </summary>
        public int PageSize
        {
            get
            {
                return 20;
            }
        }

        public int PageCount
        {
            get
            {
                return this._pageCount;
            }
            set
            {
                this._pageCount = value;
                base.OnPropertyChanged("PageCount");
            }
        }

        public Visibility IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                base.OnPropertyChanged("IsLoading");
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }
            set
            {
                this._selectedIndex = value;
                base.OnPropertyChanged("SelectedIndex");
            }
        }

        public ICommand QueryCmd
        {
            get
            {
                // Each get builds a new RelayCommand wrapping Query; the parameter is ignored, so
                // QueryCmd.Execute(true) just runs Query.
                this._queryCmd = new RelayCommand(delegate (object param) {
                    this.Query();
                });
                return this._queryCmd;
            }
        }

        public ICommand DelCmd
        {
            get
            {
                this._delCmd = new RelayCommand(delegate (object param) {
                    this.DelSingle();
                });
                return this._delCmd;
            }
        }

        public ICommand DelSelectedCmd
        {
            get
            {
                this._delSelectedCmd = new RelayCommand(delegate (object param) {
                    this.DelSelected();
                });
                return this._delSelectedCmd;
            }
        }

        public ICommand DelAllCmd
        {
            get
            {
                this._delAllCmd = new RelayCommand(delegate (object param) {
                    this.DelAll();
                });
                return this._delAllCmd;
            }
        }

        public ICommand SelectedCmd
        {
            get
            {
                this._selectedCmd = new RelayCommand(delegate (object param) {
                    this.Selected();
                });
                return this._selectedCmd;
            }
        }

        /// <summary>
        /// Reads setting 0 for its side effects; the null return only fits Func&lt;object&gt;.
        /// </summary>
        private object GetSetting()
        {
            ClientSettingHelper.ReadSetting(0);
            return null;
        }

        /// <summary>
        /// The collection overload of helper_Executed receives GetMusic's result and hides the
        /// indicator again.
        /// </summary>
        private void Query()
        {
            this.IsLoading = Visibility.Visible;
            AnsyHelper<ObservableCollection<ShowDeleteMusic>> helper = new AnsyHelper<ObservableCollection<ShowDeleteMusic>>();
            helper.Executed += new Asynandler<ObservableCollection<ShowDeleteMusic>>(this.helper_Executed);
            helper.AsynDo(new Func<ObservableCollection<ShowDeleteMusic>>(this.GetMusic));
        }

        /// <summary>
        /// Replaces Musics with the fetched collection rather than merging into it.
        /// </summary>
        private void helper_Executed(ObservableCollection<ShowDeleteMusic> sender, EventArgs e)
        {
            this.Musics = sender;
            this.IsLoading = Visibility.Collapsed;
            if ((this.LoadComplete != null) && (this.PageIndex == 1))
            {
                this.LoadComplete(this, new CustomEventArgs<int>(this.PageCount));
            }
        }

        private ObservableCollection<ShowDeleteMusic> GetMusic()
        {
            // Starts as an empty collection, so a failed query still hands the handler an empty
            // list after the catch logs it.
            ObservableCollection<ShowDeleteMusic> result = new ObservableCollection<ShowDeleteMusic>();
            try
            {
                int count = 0;
                // count arrives through the out parameter; only on page one does it become
                // PageCount (for example 57 is passed to LoadComplete unchanged), and later pages
                // keep the earlier value.
                result = new DeleteMediaAccess().Karaok_GetDeleteMedia(this.PageIndex, this.PageSize, this.SelectedIndex, out count);
                if (this.PageIndex == 1)
                {
                    this.PageCount = count;
                }
                Common.com.ClassLoger.Error("CloudClient", "DeleteMediaViewModel.GetMusic()" + result.Count);
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", "DeleteMediaViewModel.GetMusic()" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Deletes SelectedItem without a confirmation prompt; nothing happens when no item is
        /// selected.
        /// </summary>
        private void DelSingle()
        {
            if (this.SelectedItem != null)
            {
                this.IsLoading = Visibility.Visible;
                AnsyHelper<object> helper = new AnsyHelper<object>();
                helper.AsynDo<ShowDeleteMusic>(new Func<ShowDeleteMusic, object>(this.Deleted), this.SelectedItem);
                this.IsLoading = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the helper's worker. Trims MusicNo at its first dot, so "10023.mpg" becomes
        /// "10023", and writes that back onto the item. Only when Karaok_DeleteMedia returns a
        /// positive value is the item removed from Musics through the dispatcher; failures are
        /// logged and the item stays listed.
        /// </summary>
        private object Deleted(ShowDeleteMusic music)
        {
            try
            {
                if (music.MusicNo.Contains("."))
                {
                    music.MusicNo = music.MusicNo.Substring(0, music.MusicNo.IndexOf('.'));
                }

                if (new DeleteMediaAccess().Karaok_DeleteMedia(music.MusicNo) > 0)
                {
                    this._dispatcher.Invoke(new RemoveMusicsDelegate(this.Remove), new object[] { music });
                }
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Called through _dispatcher so the bound collection is changed on its own thread.
        /// </summary>
        private void Remove(ShowDeleteMusic music)
        {
            this.Musics.Remove(music);
        }

        /// <summary>
        /// Asks for confirmation only when Musics has items; OK runs DelPage through the helper,
        /// and Cancel, the default button, does nothing.
        /// </summary>
        private void DelSelected()
        {
            if ((this.Musics != null) && (this.Musics.Count > 0))
            {
                if (MessageBox.Show("确实要删除选中的歌曲吗(会删除歌曲文件)？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    this.IsLoading = Visibility.Visible;
                    AnsyHelper<object> helper = new AnsyHelper<object>();
                    helper.AsynDo(new Func<object>(this.DelPage));
                }
            }
        }

        /// <summary>
        /// Walks Musics from the last index down because each successful delete removes an item.
        /// With five items and indices 1 and 3 checked, removing 3 first leaves index 1 pointing at
        /// the same item. Dispatcher.Invoke waits, so each removal has finished before i moves on;
        /// a failure on one item is ignored and that item stays listed.
        /// </summary>
        private object DelPage()
        {
            for (int i = this.Musics.Count - 1; i >= 0; i--)
            {
                if (this.Musics[i].Checked)
                {
                    try
                    {
                        if (this.Musics[i].MusicNo.Contains("."))
                        {
                            this.Musics[i].MusicNo = this.Musics[i].MusicNo.Substring(0, this.Musics[i].MusicNo.IndexOf('.'));
                        }
                        if (new DeleteMediaAccess().Karaok_DeleteMedia(this.Musics[i].MusicNo) > 0)
                        {
                            this._dispatcher.Invoke(new RemoveMusicsDelegate(this.Remove), new object[] { this.Musics[i] });
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Set here on the worker because DelSelected attaches no Executed handler.
            this.IsLoading = Visibility.Collapsed;
            return null;
        }

        /// <summary>
        /// Asks once for confirmation, then deletes through DeletedAll; this does not depend on
        /// Musics being loaded.
        /// </summary>
        private void DelAll()
        {
            if (MessageBox.Show("确实要删除所有歌曲吗(会删除歌曲文件)？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                this.IsLoading = Visibility.Visible;
                AnsyHelper<object> helper = new AnsyHelper<object>();
                helper.AsynDo(new Func<object>(this.DeletedAll));
            }
        }

        /// <summary>
        /// Fetches the full media list with Karaok_GetAllMeidas instead of using Musics, trims each
        /// MusicNo at its first dot and deletes each one. A failed fetch leaves the empty
        /// collection and deletes nothing, and a failed delete moves on to the next item. Musics is
        /// not changed here.
        /// </summary>
        private object DeletedAll()
        {
            ObservableCollection<ShowDeleteMusic> source = new ObservableCollection<ShowDeleteMusic>();
            try
            {
                source = new DeleteMediaAccess().Karaok_GetAllMeidas();
            }
            catch (Exception)
            {
            }
            if ((source != null) && (source.Count > 0))
            {
                foreach (var music in source)
                {
                    try
                    {
                        if (music.MusicNo.Contains("."))
                        {
                            music.MusicNo = music.MusicNo.Substring(0, music.MusicNo.IndexOf('.'));
                        }
                        new DeleteMediaAccess().Karaok_DeleteMedia(music.MusicNo);
                    }
                    catch
                    {
                    }
                }
            }
            this.IsLoading = Visibility.Collapsed;
            return null;
        }

        /// <summary>
        /// Toggles check marks as a group: if any item is checked all become unchecked, otherwise
        /// all become checked, so 2 of 20 checked gives 0 and 0 of 20 gives 20. A null or empty
        /// Musics is left alone.
        /// </summary>
        private void Selected()
        {
            if ((this.Musics != null) && (this.Musics.Count != 0))
            {
                bool flag = false;
                foreach (ShowDeleteMusic music in this.Musics)
                {
                    if (music.Checked)
                    {
                        flag = true;
                    }
                }
                if (flag)
                {
                    foreach (ShowDeleteMusic music2 in this.Musics)
                    {
                        music2.Checked = false;
                    }
                }
                else
                {
                    foreach (ShowDeleteMusic music3 in this.Musics)
                    {
                        music3.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Signature used to pass Remove to Dispatcher.Invoke with one ShowDeleteMusic argument.
        /// </summary>
        private delegate void RemoveMusicsDelegate(ShowDeleteMusic s);
    }
}
