/*
 * Manages the client blacklist screen in two modes: BlackType 1 works on song numbers and
 * MusicStateList.Ins.BlackList, and BlackType 2 works on singer names and
 * MusicStateList.Ins.BlacksingerList. Commands bound from the view call private methods, which
 * hand their work to AnsyHelper.AsynDo. Loads run GetList, and helper_Executed receives the
 * result, fills BlackList, hides the loading indicator and raises LoadComplete on page 1. Each add
 * or delete callback writes to LocalAccess storage, then updates the matching in-memory cache,
 * then calls Query to reload. File import takes two steps: OpenFile and Read fill _importlist,
 * then Import and ImportMedia write it out. The Local and Inser flags decide whether Import may
 * start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Cloud.CustomerControl;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using System.Windows.Forms;
using System.IO;
using Common;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// The constructor is private, so the class is reached through Instance, and the first access
    /// of Instance starts a load of page 1. IDataErrorInfo is implemented so that no validation
    /// error is ever reported.
    /// </summary>
    public class BlackListViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Current mode. BlackTypeCheck toggles it between 1 and 2, and GetList, DelBack,
        /// DelAllBack and ImportMedia all read it to choose which blacklist and which cache they
        /// touch.
        /// </summary>
        private int _blacktype = 1;
        private int _pageIndex;
        private int _pageCount;
        private static BlackListViewModel _instance;

        /// <summary>
        /// Holds the lines collected by Read without duplicates. Lines accumulate across several
        /// Read calls and are only emptied by ImportMedia once an import finishes.
        /// </summary>
        private System.Collections.Generic.List<string> _importlist = new System.Collections.Generic.List<string>();

        private string _blackToolstr = "选择黑名单编号文件,文件内容每行只能是一个歌曲编号";

        private string _blackname = "歌星黑名单";

        /// <summary>
        /// Returning null here and from the indexer below tells WPF binding validation that neither
        /// the object nor any column has an error.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string BlackToolstr
        {
            get { return _blackToolstr; }
            set
            {
                _blackToolstr = value;
                OnPropertyChanged("BlackToolstr");
            }
        }

        public string BlackName
        {
            get { return _blackname; }
            set
            {
                _blackname = value;
                OnPropertyChanged("BlackName");
            }
        }

        public string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// Created on first access and reused after that, so every view bound to it shares one
        /// blacklist state and one paging position.
        /// </summary>
        public static BlackListViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new BlackListViewModel();
                return _instance;
            }
        }

       

        public int BlackType
        {
            get { return _blacktype; }
            set
            {
                _blacktype = value;
                OnPropertyChanged("BlackType");
            }
        }

     
        /// <summary>
        /// _localAccess must be assigned before Query runs, because GetList calls it during this
        /// first load.
        /// </summary>
        private BlackListViewModel()
        {
            _localAccess = new LocalAccess();
            PageIndex = 1;
            Query();
         
        }

        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                _pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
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

        /// <summary>
        /// Read from the client settings on every access, so a changed setting takes effect on the
        /// next GetList.
        /// </summary>
        public int PageSize
        {
            get { return ClientSettingHelper.Setting.PageSize; }
        }

        /// <summary>
        /// Set to Visible when an asynchronous operation starts, and set to Collapsed or Hidden
        /// when it finishes.
        /// </summary>
        private Visibility _isLoading;

        public Visibility IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Backing field for BlackList. It is set to null before each reload, so the view clears
        /// until helper_Executed supplies the new page.
        /// </summary>
        private ObservableCollection<ShowMusic> _musicReplaces;

        public ObservableCollection<ShowMusic> BlackList
        {
            get { return _musicReplaces; }
            set
            {
                _musicReplaces = value;
                OnPropertyChanged("BlackList");
            }
        }

        private ShowMusic _selectedItem;

        public ShowMusic SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        private string _filename;


        public string FileName
        {
            get { return _filename; }
            set { _filename = value;
            OnPropertyChanged("FileName");
            }
        }
        
        private RelayCommand _queryCommand;

        private RelayCommand _addcmd;

        private RelayCommand _delcmd;

        private RelayCommand _openfileCmd;

        private RelayCommand _importCmd;

        private RelayCommand _checkAll;

        private RelayCommand _downLoad;

        private RelayCommand _deleteAll;

        private RelayCommand _singerAll;


        /// <summary>
        /// Switches between the two blacklist modes and reloads from the first page.
        /// </summary>
        public ICommand SingerAll
        {
            get
            {
                if (_singerAll == null)
                    _singerAll = new RelayCommand((param) =>
                    {
                        BlackTypeCheck();
                    });
                return _singerAll;
            }
        }

        /// <summary>
        /// Checks every row, or clears every row if at least one row is already checked.
        /// </summary>
        public ICommand CheckAll
        {
            get
            {
                if (_checkAll == null)
                    _checkAll = new RelayCommand((param) =>
                    {
                       Check();
                    });
                return _checkAll;
            }
        }

        /// <summary>
        /// Runs DelCheckedBack, which deletes the checked rows of the current mode.
        /// </summary>
        public ICommand DownLoad
        {
            get
            {
                if (_downLoad == null)
                    _downLoad = new RelayCommand((param) =>
                    {
                        DownLoadMusic();
                    });
                return _downLoad;
            }
        }

        /// <summary>
        /// Removes every entry of the current mode through DelAllBack.
        /// </summary>
        public ICommand DeleteAll
        {
            get
            {
                if(_deleteAll ==null)
                    _deleteAll = new RelayCommand((param) =>
                    {
                        DelAllMusic();                    
                    });
                return _deleteAll;
            }
        }

        public ICommand QueryCommand
        {
            get
            {
                if (_queryCommand == null)
                    _queryCommand = new RelayCommand((param) =>
                    {
                        Query();
                    });
                return _queryCommand;
            }
        }

        public ICommand AddCmd
        {
            get
            {
                if (_addcmd == null)
                    _addcmd = new RelayCommand((param) => { Add(); });
                return _addcmd;
            }
        }

        public ICommand DelCmd
        {
            get
            {
                if (_delcmd == null)
                    _delcmd = new RelayCommand((param) =>
                        {
                            Del();
                        });
                return _delcmd;
            }
        }

        /// <summary>
        /// Unlike the commands above, this property builds a new RelayCommand on each read, and so
        /// does ImportCmd.
        /// </summary>
        public ICommand OpenFileCmd
        {
            get
            {
                _openfileCmd = new RelayCommand((param) => { OpenFile(); });
                return _openfileCmd;
            }
        }

        public ICommand ImportCmd
        {
            get
            {
                _importCmd = new RelayCommand((param) => { Import(); });
                return _importCmd;
            }
        }


        /// <summary>
        /// Example: if BlackType is 1, it becomes 2 and the label and tooltip text change.
        /// BlackType must change before GetList runs, because GetList reads it to pick the list.
        /// Paging is reset so the new list starts at page 1 and its count is refreshed.
        /// </summary>
        private void  BlackTypeCheck()
        {
            if (BlackType == 1)
            {
                BlackType = 2;
                BlackName = "歌曲黑名单";
                BlackToolstr = "选择黑名单编号文件,文件内容每行只能是一个歌星姓名";
            }
            else
            {
                BlackType = 1;
                BlackName = "歌星黑名单";
                BlackToolstr = "选择黑名单编号文件,文件内容每行只能是一个歌曲编号";
            }

            PageIndex = 1;
            PageCount = 0;
            IsLoading = Visibility.Visible;
            BlackList = null;

            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed += helper_Executed;
            helper.AsynDo(GetList);
        }

        /// <summary>
        /// Example: with three rows of which one is checked, all three are cleared. With none
        /// checked, all three are checked. An empty or null list is left alone.
        /// </summary>
        private void Check()
        {           
            if (BlackList == null || BlackList.Count == 0)
                return;           
            bool ischecked = false;
            foreach (var item in BlackList)
            { 
                if(item.IsChecked)
                {
                    ischecked = true;
                }
            }
            if (ischecked)
            {
                foreach (var item in BlackList)
                {
                    item.IsChecked = false;
                }
            }
            else
            {
                foreach (var item in BlackList)
                {
                    item.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise it shows the loading indicator and runs
        /// DelCheckedBack, whose Query call hides the indicator again.
        /// </summary>
        private void DownLoadMusic()
        {
            if (BlackList == null || BlackList.Count == 0)
                return;
            IsLoading = Visibility.Visible;
            AnsyHelper<Object> helper = new AnsyHelper<object>();
            helper.AsynDo(DelCheckedBack);
        }

        /// <summary>
        /// Has the same empty-list guard. DelAllBack then wipes storage and the cache for the
        /// current BlackType.
        /// </summary>
        private void DelAllMusic()
        {       
            if (BlackList == null || BlackList.Count == 0)
                return;
            IsLoading = Visibility.Visible;
            AnsyHelper<Object> helper = new AnsyHelper<object>();
            helper.AsynDo(DelAllBack);
        }


        /// <summary>
        /// Each call creates a new helper and subscribes helper_Executed to it. GetList then
        /// fetches the page at _pageIndex for the current BlackType.
        /// </summary>
        private void Query()
        {
            IsLoading = Visibility.Visible;
            BlackList = null;

            AnsyHelper<ObservableCollection<ShowMusic>> helper = new AnsyHelper<ObservableCollection<ShowMusic>>();
            helper.Executed += helper_Executed;
            helper.AsynDo(GetList);
        }

        /// <summary>
        /// sender is the collection GetList returned. LoadComplete is raised only for page 1,
        /// because only a page-1 load refreshes PageCount, and the view receives that number to
        /// build its pager.
        /// </summary>
        void helper_Executed(ObservableCollection<ShowMusic> sender, EventArgs e)
        {
            BlackList = sender;
            IsLoading = Visibility.Collapsed;

            if (loadCompleteHandler!=null  &&PageIndex ==1)
            {
                 loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
            }
        }

        /// <summary>
        /// Only a page-1 load stores the out count in PageCount. If GetBlackList throws, the error
        /// is logged and the empty collection made above is returned, so the view shows no rows and
        /// PageCount keeps its earlier value.
        /// </summary>
        private ObservableCollection<ShowMusic> GetList()
        {
            ObservableCollection<ShowMusic> resulist = new ObservableCollection<ShowMusic>();
            try
            {
                int totalCount = 0;
                resulist = _localAccess.GetBlackList(_pageIndex, PageSize, BlackType, out totalCount);
                if (PageIndex == 1)
                    PageCount = totalCount;
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudClient", "NewMusicViewModel.GetMusic()" + e.Message);
            }
            return resulist;
        }

        /// <summary>
        /// Lets the view ask for the pager information again. Nothing is raised until a page-1 load
        /// has set PageCount above 0.
        /// </summary>
        public void ShowPage()
        {
            if (loadCompleteHandler != null && PageCount > 0)
                loadCompleteHandler(this, new CustomEventArgs<int>(PageCount));
        }

        private void Add()
        {
            AnsyHelper<Object> helper = new AnsyHelper<object>();
            helper.AsynDo(AddBack);
        }

        private LocalAccess _localAccess;
     
        /// <summary>
        /// When Music_TypeID is 1, the song itself is added as type 1, its Music_No is cached, and
        /// the list reloads only if the add succeeded. Otherwise each non-empty name among the four
        /// singer fields is added as type 2 and cached, and the list reloads either way. Example: a
        /// song with two singer names creates two singer entries. Any exception is discarded
        /// without a message.
        /// </summary>
        private object AddBack()
        {
            try
            {
                if (SelectedItem != null)
                {
                    if (SelectedItem.Music_TypeID == 1)
                    {
                        if (_localAccess.AddBackList(SelectedItem, 1))
                        {
                            if (!MusicStateList.Ins.BlackList.ContainsKey(SelectedItem.Music_No))
                                MusicStateList.Ins.BlackList[SelectedItem.Music_No] = "";
                            Query();
                        }
                    }
                    else
                    {
                        if (!ValidHelper.IsNull(SelectedItem.Music_SingerName))
                            if (_localAccess.AddBackList(SelectedItem.Music_SingerName, 2))
                                if (!MusicStateList.Ins.BlacksingerList.ContainsKey(SelectedItem.Music_SingerName))
                                {
                                    MusicStateList.Ins.BlacksingerList[SelectedItem.Music_SingerName] = "";
                                }
                                  
                        if (!ValidHelper.IsNull(SelectedItem.Music_SingerNameTwo))
                            if (_localAccess.AddBackList(SelectedItem.Music_SingerNameTwo, 2))
                                if (!MusicStateList.Ins.BlacksingerList.ContainsKey(SelectedItem.Music_SingerNameTwo))
                                {
                                    MusicStateList.Ins.BlacksingerList[SelectedItem.Music_SingerNameTwo] = "";
                                }
                        if (!ValidHelper.IsNull(SelectedItem.Music_SingerNameThree))
                            if (_localAccess.AddBackList(SelectedItem.Music_SingerNameThree, 2))
                                if (!MusicStateList.Ins.BlacksingerList.ContainsKey(SelectedItem.Music_SingerNameThree))
                                {
                                    MusicStateList.Ins.BlacksingerList[SelectedItem.Music_SingerNameThree] = "";
                                }

                        if (!ValidHelper.IsNull(SelectedItem.Music_SingerNameFour))
                            if (_localAccess.AddBackList(SelectedItem.Music_SingerNameFour, 2))
                                if (!MusicStateList.Ins.BlacksingerList.ContainsKey(SelectedItem.Music_SingerNameFour))
                                {
                                    MusicStateList.Ins.BlacksingerList[SelectedItem.Music_SingerNameFour] = "";
                                }
                     
                        Query();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Adds the selected item as type 2. Only when the shown list is null or empty does it also
        /// cache the item's Music_No in the song cache and reload.
        /// </summary>
        private object AddSingerBack()
        {
            try
            {
                if (SelectedItem != null && _localAccess.AddBackList(SelectedItem, 2)) 
                {
                    if (BlackList == null || BlackList.Count == 0)
                    {
                        if (!MusicStateList.Ins.BlackList.ContainsKey(SelectedItem.Music_No))
                        MusicStateList.Ins.BlackList[SelectedItem.Music_No] = "";
                        Query();
                    }
                        
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private void Del()
        {
            AnsyHelper<Object> helper = new AnsyHelper<object>();
            helper.AsynDo(DelBack);
        }

        /// <summary>
        /// Passes the song number, the first singer name and the current BlackType to storage. The
        /// cache entry removed then depends on the mode: Music_No in mode 1, the singer name in
        /// mode 2.
        /// </summary>
        private object DelBack()
        {
            try
            {
                if (SelectedItem != null)
                {
                    _localAccess.DelBlackList(SelectedItem.Music_No, SelectedItem.Music_SingerName, BlackType);
                    if (BlackType == 1)
                    {
                        if (MusicStateList.Ins.BlackList.ContainsKey(SelectedItem.Music_No))
                            MusicStateList.Ins.BlackList.Remove(SelectedItem.Music_No);
                    }
                    else
                        MusicStateList.Ins.BlacksingerList.Remove(SelectedItem.Music_SingerName);
                    Query();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Walks the current page and deletes only the checked rows, then reloads once at the end
        /// instead of once per row.
        /// </summary>
        private object DelCheckedBack()
        {
            try
            {
                foreach (var item in BlackList)
                {
                    if(item.IsChecked)
                    {
                        _localAccess.DelBlackList(item.Music_No, item.Music_SingerName, BlackType);
                        if (BlackType == 1)
                        {
                            if (MusicStateList.Ins.BlackList.ContainsKey(item.Music_No))
                                MusicStateList.Ins.BlackList.Remove(item.Music_No);
                        }
                        else
                            MusicStateList.Ins.BlacksingerList.Remove(item.Music_SingerName);
                    }
                }
                Query();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// The cache is cleared before storage is. PageIndex goes back to 1, so the reload fetches
        /// the first page and LoadComplete fires with the new count.
        /// </summary>
        private object DelAllBack()
        {
            try
            {
                if (BlackType == 1)
                    MusicStateList.Ins.BlackList.Clear();
                else
                    MusicStateList.Ins.BlacksingerList.Clear();   
                _localAccess.DelAllBlack(BlackType);
                PageIndex = 1;
                Query();
            }
            catch (Exception)
            { }
            return null; 
        }


        /// <summary>
        /// The dialog filter offers only .txt files, and the extension is checked again without
        /// regard to case, so a file named "list.TXT" passes. The chosen path is kept in FileName,
        /// which Read then opens.
        /// </summary>
        private void OpenFile()
        {
            System.Windows.Forms.OpenFileDialog file = new OpenFileDialog();
            file.Filter = "歌曲编号文件(*.txt)|*.txt";
            DialogResult result = file.ShowDialog();
            if (result == DialogResult.OK)
            {
                string extent = Path.GetExtension(file.FileName);
                if (!extent.ToLower().Equals(".txt"))
                    return;
                FileName = file.FileName;
                IsLoading = Visibility.Visible;

                AnsyHelper<Object> helper = new AnsyHelper<object>();
                helper.AsynDo(Read);
            }
        }

        /// <summary>
        /// Reads the file as UTF-8 and splits on both '\r' and '\n', dropping empty entries. That
        /// handles either line ending and skips blank lines. Example: "A\r\nB\r\n\r\nA" gives A, B,
        /// A, and the second A is not added again. If an exception occurs it is swallowed and Local
        /// stays false, so Import then reports that reading has not finished.
        /// </summary>
        private object Read()
        {
            try
            {
                using (StreamReader sr = new StreamReader(FileName, Encoding.UTF8))
                {
                    Local = false;
                    
                    string[] arr = sr.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string a in arr)
                    {
                        if (!_importlist.Contains(a))
                            _importlist.Add(a);
                    }
                    sr.Close();
                    sr.Dispose();
                }
                IsLoading = Visibility.Hidden;
                Local = true;
                Inser = true;
                ShowMessageBox(this, new MessageBoxArgs("读取完成，请点击导入", "提示", CustomBoxButtons.OK, CustomBoxIcon.Exclamation));
            }
            catch (Exception )
            {
            }
            return null;
        }

        /// <summary>
        /// True once Read has finished. Import refuses to start while it is false.
        /// </summary>
        private bool Local = false;

        /// <summary>
        /// Cleared by ImportMedia while it writes records and set again by Read. Import refuses to
        /// start while it is false.
        /// </summary>
        private bool Inser = true;

        /// <summary>
        /// Checks run in order: an empty list shows a message and clears FileName, then unfinished
        /// reading is refused, then a running import is refused. In singer mode the user must also
        /// confirm through CustomBox before ImportMedia starts.
        /// </summary>
        private void Import()
        {
            if (_importlist.Count <= 0)
            {
                ShowMessageBox(this, new MessageBoxArgs("数据有问题，请从新选中", "提示", CustomBoxButtons.OK, CustomBoxIcon.Exclamation));
                FileName = "";
                return;
            }
            if (!Local)
            {
                ShowMessageBox(this, new MessageBoxArgs("未读取完成，请等待", "提示", CustomBoxButtons.OK, CustomBoxIcon.Exclamation));
                return;
            }
            if (!Inser)
            {
                ShowMessageBox(this, new MessageBoxArgs("数据导入中，请等待", "提示", CustomBoxButtons.OK, CustomBoxIcon.Exclamation));
                return;
            }
            if (BlackType == 2)
            {
                if (CustomBox.Show("歌星对应的歌曲将全部加入黑名单是否添加", "提示",
                    CustomBoxButtons.OKCancel, CustomBoxIcon.Exclamation, (Window)ManageHelper.MainWindow) != MessageBoxResult.OK)
                    return;
            }
            IsLoading = Visibility.Visible;
            AnsyHelper<Object> helper = new AnsyHelper<object>();
            helper.AsynDo(ImportMedia);
        }

        /// <summary>
        /// Private delegate behind LoadComplete. helper_Executed and ShowPage invoke it directly.
        /// </summary>
        private event EventHandler<CustomEventArgs<int>> loadCompleteHandler;

        public event EventHandler<CustomEventArgs<int>> LoadComplete
        {

            // A handler is only added when none is attached, so at most one subscriber exists. A
            // later subscription is ignored until the current one is removed.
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

        /// <summary>
        /// Each record is added to storage with the current BlackType. On success, mode 1 caches
        /// the first seven characters as the song number (for example "12345678" caches "1234567"),
        /// while mode 2 caches the whole record. A record that throws, including one shorter than
        /// seven characters where Substring throws, is skipped by continue.
        /// </summary>
        private object ImportMedia()
        {
            foreach (string record in _importlist)
            {
                Inser = false;
                try
                {
                    if (_localAccess.AddBackList(record, BlackType))
                    {
                        if (BlackType == 1)
                        {
                            if (!(MusicStateList.Ins.BlackList.ContainsKey(record.Substring(0, 7))))
                                MusicStateList.Ins.BlackList[record.Substring(0, 7)] = "";
                        }
                        else
                        {
                            if (!MusicStateList.Ins.BlacksingerList.ContainsKey(record))
                                MusicStateList.Ins.BlacksingerList[record] = "";
                        }
                      
                    }
                    
                }
                catch
                {
                    continue;
                }
            }
            // The list is reloaded only when page 1 is showing. The indicator is hidden and
            // _importlist and FileName are cleared in every case, so the next import needs a new
            // Read.
            if (PageIndex == 1)
                Query();
                IsLoading = Visibility.Hidden;
                _importlist.Clear();               
                FileName = "";
                ShowMessageBox(this, new MessageBoxArgs("黑名单歌曲导入完成", "提示", CustomBoxButtons.OK, CustomBoxIcon.Exclamation));
            return null;
        }
    }
}
