/*
 * Holds the shared state behind the cloud settings view: it loads the saved client settings into
 * bindable properties, lets the user choose the depot, server mode, paths and STB type, then saves
 * them and starts data synchronisation. ReadSet copies ClientSettingHelper's settings into the
 * properties. SynSet also fills the depot list, the STB type list and the STB type name from the
 * data services. SaveSet validates and normalises paths, saves locally and remotely, restarts
 * CloudIISService and runs sync steps 1 to 4 through SynStb. StartSync runs the same steps without
 * saving. Progress is kept in Value, MaxNum and Percent and is updated under a static lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Controls;
using Common.com;
using Cloud.Foundations;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes.IISService;

namespace Cloud.ViewModes.AppSet
{
    /// <summary>
    /// Built only through Instance, because the constructor is private, so every binding and caller
    /// works on one object.
    /// </summary>
    public class SetViewModel:ViewModelBase,IDataErrorInfo
    {
        public string dogname { get; set;}
        /// <summary>
        /// Ktv信息
        /// </summary>
        public KtvInfo Ktv { get; set; }

        #region 验证
        /// <summary>
        /// Set by SynStb when a sync step fails and read through IsError; the IsError setter is the
        /// only place in this class that resets it.
        /// </summary>
        private bool isError = false;
        /// <summary>
        /// Error and the column indexer below return null, so WPF binding never reports a
        /// validation error for any property of this class.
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

        private MusicAccess _musicAcc;

        /// <summary>
        /// Looks up the KtvInfo for the trimmed dogname. If the lookup finds nothing, Ktv becomes
        /// an empty KtvInfo. If DogName or the lookup throws, the exception is discarded and the
        /// remaining steps, including that fallback, are skipped.
        /// </summary>
        private SetViewModel()
        {
            _musicAcc = new MusicAccess();
            _depotList = new List<ShowStb>();
            try
            {
                dogname = Common.com.Utils.DogName.Trim();
                if (!string.IsNullOrEmpty(dogname))
                {
                    Ktv = ThunderAccess.GetKtvInfoByDog(dogname);
                }
                if (Ktv == null)
                {
                    Ktv = new KtvInfo();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Created lazily on first read. Because it is the only instance, members that write
        /// through Instance, such as PercentProccess and GetMaxData, update the same object as
        /// this.
        /// </summary>
        public static SetViewModel Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SetViewModel();
                }
                return _ins;
            }
        }

        //门市信息
        private string _depotName;
        /// <summary>
        /// Display name of the chosen depot. ReadSet copies it from Setting, but assigning it does
        /// not write back into Setting.
        /// </summary>
        public string STBName
        {
            get
            {
                return _depotName;
            }
            set
            {
                _depotName = value;
                OnPropertyChanged("STBName");
            }
        }

        private static SetViewModel _ins = null;
        /// <summary>
        /// pc门市
        /// </summary>
        private List<ShowStb> _depotList;
        /// <summary>
        /// Query fills it inside SynSet, and only while it is empty. Assigning it directly raises
        /// no change notification.
        /// </summary>
        public List<ShowStb> DepotList
        {
            get { return _depotList; }
            set { _depotList = value; }
        }
        private ShowStb _selectItem;
        /// <summary>
        /// A null assignment is ignored and keeps the previous selection. MusicType "0" shows the
        /// Kwj option. "2" hides it and switches to 3D mode. Any other value leaves visibility and
        /// mode unchanged. The type is then stored as Setting.DepotType, for example "2" becomes 2.
        /// A null MusicType gives 0, and non-numeric text makes Convert throw.
        /// </summary>
        public ShowStb SelectItem
        {
            get { return _selectItem; }
            set
            {
                if (value == null)
                {
                    return;
                }
                _selectItem = value;
                if (_selectItem.MusicType == "0")
                {
                    IsShowKwj = Visibility.Visible;
                }
                if (_selectItem.MusicType == "2")
                {
                    IsShowKwj = Visibility.Collapsed;
                    IsNormal = false;
                    Is3D = true;
                }
                Setting.DepotType =Convert.ToInt32(value.MusicType);
                OnPropertyChanged("SelectItem");
            }

        }

        /// <summary>
        /// 门市模式
        /// </summary>
        private string _serverModel = "主从组";
        /// <summary>
        /// Null is ignored. "主组" shows the ServerType chooser. "主从组" hides it and forces ServerType
        /// to T2. Any other text only changes the stored mode. ServerType is notified in every case
        /// because the mode may have changed it.
        /// </summary>
        public string ServerModel
        {
            get { return _serverModel; }
            set
            {
                if (value == null)
                {
                    return;
                }
                _serverModel = value;
                if (_serverModel == "主组")
                {
                    IsShowServerType = Visibility.Visible;
                }
                if (_serverModel == "主从组")
                {
                    IsShowServerType = Visibility.Collapsed;
                    ServerType = "T2";
                }
                OnPropertyChanged("ServerModel");
                OnPropertyChanged("ServerType");
            }
        }

        /// <summary>
        /// 圈组
        /// </summary>
        public bool IsAuto = false;
        
        /// <summary>
        /// Callers keep IsNormal and Is3D opposite: ReadSet sets both, and SelectItem sets IsNormal
        /// false and Is3D true. The setters do not enforce this themselves.
        /// </summary>
        private bool _isNormal=true;
        /// <summary>
        /// 常规
        /// </summary>
        public bool IsNormal
        {
            get { return _isNormal; }
            set
            {
                _isNormal = value;
                OnPropertyChanged("IsNormal");
            }
        }

        private bool _is3d;
        /// <summary>
        /// Also writes the inverse into Setting.IsNormal; for example, Is3D = true stores false.
        /// SaveSet later overwrites that field with IsNormal.
        /// </summary>
        public bool Is3D
        {
            get { return _is3d; }
            set
            {
                _is3d = value;
                Setting.IsNormal = !value;
                OnPropertyChanged("Is3D");
            }
        }

        private string _localpath=string.Empty;

        /// <summary>
        /// T2或者T3
        /// </summary>
        private string _serverType = "T2";
        /// <summary>
        /// Plain store. Both the ServerModel setter and SaveSet force it to T2 when the mode is
        /// "主从组".
        /// </summary>
        public string ServerType
        {
            get { return _serverType; }
            set
            {
                _serverType = value;
                OnPropertyChanged("ServerType");
            }
        }

        private Visibility _isShowServerType = Visibility.Collapsed;
        /// <summary>
        /// Visible only while ServerModel is "主组", so the T2 or T3 choice is offered only for that
        /// mode.
        /// </summary>
        public Visibility IsShowServerType
        {
            get { return _isShowServerType; }
            set
            {
                _isShowServerType = value;
                OnPropertyChanged("IsShowServerType");
            }
        }
      
        private Visibility _isShowKwj=Visibility.Collapsed;
        /// <summary>
        /// 是否显示酷王机
        /// </summary>
        public Visibility IsShowKwj
        {
            get { return _isShowKwj; }
            set
            {
                _isShowKwj = value;
                OnPropertyChanged("IsShowKwj");
            }
        }


        private Visibility _isDefault;
        /// <summary>
        /// 临时目录可编辑
        /// </summary>
        public Visibility IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                OnPropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// True only while IsDefault is Visible, which ReadSet sets when no download path was
        /// saved.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                if (_isDefault == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// 小时
        /// </summary>
        public List<int> Hours
        {
            // Builds a new list of 0 through 23 on every read.
            get
            {
                List<int> hours = new List<int>();
                for (int i = 0; i < 24; i++)
                {
                    hours.Add(i);
                }
                return hours;
            }
        }

        /// <summary>
        /// 下载类型中文
        /// </summary>
        public string StbTypeName
        {
            // The value must equal the typename of some entry in StbTypeSource, so that list has
            // to be loaded first. The first match supplies ish265 and isdownmp3, which SaveSet and
            // SaveTopSet send to the remote settings. A null value is ignored.
            get { return _stbTypeName; }
            set
            {
                if (value == null)
                {
                    return;
                }
                StbType type = StbTypeSource.Where(item => item.typename == value).ToList()[0];
                _stbTypeName = type.typename;
                ish265 = type.ish265;
                isdownmp3 = type.isdownmp3;
                OnPropertyChanged("StbTypeName");
            }
        }

        /// <summary>
        /// Loaded by QueryStbTypeSource during SynSet when it is null or empty.
        /// </summary>
        public List<StbType> StbTypeSource { get; set; }

        /// <summary>
        /// 1、K歌机，2、点歌机、3、一体机
        /// </summary>
        public int ish265 { get; set; }

        /// <summary>
        /// 是否下载Mp3  1、下载,0=不下载
        /// </summary>
        public int isdownmp3 { get; set; }

        private ShowCloudSettingInfo _setting = new ShowCloudSettingInfo();
        /// <summary>
        /// ReadSet replaces it with ClientSettingHelper.Setting when that is non-null, and SaveSet
        /// assigns it back to the helper. After either call, both hold the same object.
        /// </summary>
        public ShowCloudSettingInfo Setting
        {
            get { return _setting; }
            set
            {
                _setting = value;
                OnPropertyChanged("Setting");
            }
        }

        private RelayCommand _saveCmd;
        /// <summary>
        /// Each command is created once, on first read, and ignores its command parameter.
        /// </summary>
        public System.Windows.Input.ICommand SaveCmd
        {
            get
            {
                if (_saveCmd == null)
                {
                    _saveCmd = new RelayCommand((param) => SaveSet());
                }
                return _saveCmd;
            }
        }

        private RelayCommand _saveTopCmd;
        public System.Windows.Input.ICommand SaveTopCmd
        {
            get
            {
                if (_saveTopCmd == null)
                {
                    _saveTopCmd = new RelayCommand((param) => SaveTopSet());
                }
                return _saveTopCmd;
            }
        }


        private RelayCommand _readCmd;
        public System.Windows.Input.ICommand ReadCmd
        {
            get
            {
                if (_readCmd == null)
                {
                    _readCmd = new RelayCommand((param) => ReadSet());
                }
                return _readCmd;
            }
        }

        private RelayCommand _checkDownPath;
        public System.Windows.Input.ICommand CheckDownPath
        {
            get
            {
                if (_checkDownPath == null)
                {
                    _checkDownPath = new RelayCommand((param) => CheckMusicDownPath());
                }
                return _checkDownPath;
            }
        }

        /// <summary>
        /// 读取设置
        /// </summary>
        private void ReadSet()
        {
            // Loads settings with argument 0. If the helper still has no Setting afterwards, the
            // view model keeps its current Setting object.
            ClientSettingHelper.ReadSetting(0);
            if (ClientSettingHelper.Setting != null)
            {
                Setting = ClientSettingHelper.Setting;
                ClientSettingHelper.ReadSetting(0);
            }
            // The rest of the method copies values from whichever Setting is now current into the
            // bound properties.
            STBName = Setting.STBName;
           
            IsNormal = Setting.IsNormal;
            // Assigning Is3D also writes Setting.IsNormal, and here it writes back the same value
            // it was read from.
            Is3D = !IsNormal;
            if (string.IsNullOrEmpty(Setting.HostIp))
            {
                // GetHostIp reads ClientSettingHelper.Setting.DataServerIp, which is the object
                // just adopted when the helper had settings.
                Setting.HostIp = GetHostIp();
            }
            //门市类型
            ServerModel = Setting.ServerModel;
            // ServerModel was applied just before this and may have forced T2; a non-empty saved
            // ServerType is applied afterwards and therefore wins.
            if (!string.IsNullOrEmpty(Setting.ServerType))
            {
                ServerType = Setting.ServerType;
            }
            // The download-path field becomes editable only when no path was saved. In that case
            // it is pre-filled with the drive chosen by GetMaxDriver.
            IsDefault = Visibility.Collapsed;
            if (string.IsNullOrEmpty(Setting.DownLoadPath))
            {
                IsDefault = Visibility.Visible;
                Setting.DownLoadPath = Cloud.Foundations.Common.GetMaxDriver();//先取驱动器最大的作为目录
            }
        }


        /// <summary>
        /// 选中磁盘路径
        /// </summary>
        private void SelectedLoacPath()
        {
            // Cancelling the dialog leaves MainPath unchanged. On OK, a trailing backslash is
            // appended, and SaveSet later normalises it to exactly one.
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            DialogResult result = folderDlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                Setting.MainPath = folderDlg.SelectedPath + "\\";
            }
        }

        private RelayCommand _setCmd;
        public System.Windows.Input.ICommand SetCmd
        {
            get
            {
                if (_setCmd == null)
                {
                    _setCmd = new RelayCommand((param) => SynSet());
                }
                return _setCmd;
            }
        }

        private RelayCommand _loaclCmd;
        public System.Windows.Input.ICommand LocalCmd
        {
            get
            {
                if (_loaclCmd == null)
                {
                    _loaclCmd = new RelayCommand((param) => SelectedLoacPath());
                }
                return _loaclCmd;
            }
        }


        private RelayCommand _initCmd;



        /// <summary>
        /// 数据初始化
        /// </summary>
        /// <param name="type"></param>
        private object SynStb(int type)
        {
            try
            {
                // Runs one sync step with actor sync enabled. Each failure is caught here, flagged
                // in isError and shown as a message, so the caller continues with the next step.
                SyncData(type, true);
            }
            catch (System.TimeoutException ex)
            {
                isError = true;
                ShowMessageBox(this, new MessageBoxArgs("连接服务超时，获取数据失败，请稍后重新启动！", "同步失败"));
            }
            catch (System.ServiceModel.EndpointNotFoundException ex)
            {
                isError = true;
                ShowMessageBox(this, new MessageBoxArgs("网络异常，无法连接服务，请检查网络连接或稍后重新启动！", "同步失败"));
            }
            catch (Exception ex)
            {
                isError = true;
                ClassLoger.Error("CloudSetApp", "SetviewMode.SynStb()" + ex.Message);
                ShowMessageBox(this, new MessageBoxArgs("同步失败！可能由于网络问题导致本次同步失败，请稍后重试", "同步失败"));
            }
            // Returns null only so the method can be passed to AnsyHelper<object>.AsynDo.
            return null;
        }
        private int _downEngIndex;

        /// <summary>
        /// The sender carries a boxed bool. True advances progress by one, false only counts the
        /// completion. After the third completion the counter returns to 0, so it counts in groups
        /// of three.
        /// </summary>
        private void stbhelper_EventArgsComplete(object sender, EventArgs e)
        {
            CompleteCount++;
            if (((bool)sender))
            {
                PercentProccess();
            }
            if (CompleteCount==3)
            {
                CompleteCount = 0;
            }
        }

        /// <summary>
        /// Type 1 imports themes, type 2 syncs the song head table and hooks its completion into
        /// progress, type 3 initialises songs and, when asked, actors, and type 4 and any other
        /// value do nothing.
        /// </summary>
        private void SyncData(int type, bool SyncActors = false)
        {
            switch (type)
            {
                case 1:
                    stbhelper.Import();
                    break;
                case 2://曲库
                    musichelper.EventArgsComplete += stbhelper_EventArgsComplete;
                    musichelper.SyncHeadAdd();
                    break;
                case 3:
                    musichelper.Init();
                    if (SyncActors)
                    {
                        musichelper.ActorsInit();
                    } break;
                case 4://略过
                    break;
            }
        }

        private string _setinfo = "初始化...";
        MusicHelper musichelper = new MusicHelper();
        StbHelper stbhelper = new StbHelper();
        private string _downEngInfo = "";

        /// <summary>
        /// 安装设置
        /// </summary>
        private void SynSet()
        {
            // Reads the settings, then fetches from the services only the lists that are still
            // empty, so repeated calls reuse data already loaded. Exceptions from the query
            // methods end up in the handlers below.
            try
            {
                ReadSet();

                //门市信息
                if (_depotList.Count <= 0)
                {
                    Query();
                }
                if ((StbTypeSource == null) || (StbTypeSource.Count <= 0))
                {
                    QueryStbTypeSource();
                }
                // The name is looked up only when none has been set yet, either by the user or by
                // an earlier call.
                if (ValidHelper.IsNull(_stbTypeName))
                {
                    QueryStbType();//查询电视机型
                }
            }
            catch (System.TimeoutException ex)
            {
                ShowMessageBox(this, new MessageBoxArgs("连接服务超时，获取数据失败，请稍后重新启动！", "同步失败"));
            }
            catch (System.ServiceModel.EndpointNotFoundException ex)
            {
                ShowMessageBox(this, new MessageBoxArgs("网络异常，无法连接服务，请检查网络连接或稍后重新启动！", "同步失败"));
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SetviewMode.Synset()" + ex.Message);
                ShowMessageBox(this, new MessageBoxArgs("同步失败！如多次同步失败请重新安装程序,再次同步", "同步失败"));
            }
        }

        /// <summary>
        /// Status text is written before the query, so it changes even when loading fails. On
        /// failure the error is logged and shown, and LastSyncData keeps its previous value, which
        /// may be null.
        /// </summary>
        public void GetMaxData()
        {
            Instance.SetInfo = "正在初始化数据...";
            //从本地获取最大的数据 
            try
            {
                LastSyncData = new LocalAccess().Karaok_GetSyncMaxId();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SetViewModel.BeginSyn()+获取上次同步信息失败"+ex.Message);
                ShowMessageBox(this, new MessageBoxArgs("连接服务超时，获取数据失败，请稍后重新启动！", "同步失败"));
            }
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <returns></returns>
        private string GetHostIp()
        {
            // Picks the local address on the same network as the data server by comparing text
            // prefixes. Returns empty when none matches or on any error, which is logged.
            string hostip = string.Empty;
            try
            {
                var addrs = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList;
                string segment = ClientSettingHelper.Setting.DataServerIp.Substring(0, ClientSettingHelper.Setting.DataServerIp.LastIndexOf("."));//取点前面部分
                foreach (var item in addrs)
                {
                    if (item.ToString().Contains(segment))
                    {
                        hostip = item.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SettingViewModel.SetHostIp()"+ex.Message);
            }
            return hostip;
        }

        /// <summary>
        /// ivew组件绑定门市
        /// </summary>
        private void Query()
        {
            // Replaces the whole depot list. Errors are logged and rethrown for SynSet to report.
            MusicSTBAccess msa = new MusicSTBAccess();
            try
            {
                _depotList = msa.GetAllMusicDepot();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SetViewModel.Query()", ex);
                // Rethrowing here lets SynSet choose the message to show for timeouts and
                // unreachable endpoints.
                throw ex;
            }
        }

        /// <summary>
        /// 查询所有电视机型
        /// </summary>
        private void QueryStbTypeSource()
        {
            OpenAccess msa = new OpenAccess();
            try
            {
                StbTypeSource = msa.getstbtypes();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SetViewModel.QueryStbTypeSource()", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 查询电视机型
        /// </summary>
        private void QueryStbType()
        {
            OpenAccess msa = new OpenAccess();
            try
            {
                // Calling settings with null for the second argument reads the remote values for
                // this dogname; SaveSet and SaveTopSet pass a dictionary instead.
                var source = msa.settings(dogname, null);
                if (source != null && source.Count > 0)
                {
                    if (!source.ContainsKey("stbtypename"))
                    {
                        // Without a stored type name, one is derived from ish265: "1" gives
                        // "7000PLUS", and anything else gives "非7000PLUS". The field is written
                        // directly, so ish265, isdownmp3 and change notification are left as they
                        // were.
                        _stbTypeName = source["ish265"].ToStr() == "1"?"7000PLUS":"非7000PLUS";//适应7000机型
                    }else{
                        _stbTypeName = source["stbtypename"].ToStr();
                    }
            }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "SetViewModel.QueryStbType()", ex);
                throw ex;
            }
        }


        private string _stbTypeName="";
        private object SaveSet()
        {
            // SelectItem must already be set before saving. Path checks return early with a
            // message box, and in that case nothing has been persisted yet.
            Setting.STBID = SelectItem.Id;
            Setting.ServerModel = ServerModel;
            Setting.ServerType = ServerType;
            // Paths are checked and normalised only when IsAutoPath is false. With auto paths they
            // are saved exactly as they are.
            if (!Setting.IsAutoPath)//主组没有填写路径
            {
                if (string.IsNullOrEmpty(Setting.MainPath))
                {
                    System.Windows.MessageBox.Show("主组的路径不能为空");
                    return null;
                }
                if (string.IsNullOrEmpty(Setting.MoviePath))
                {
                    System.Windows.MessageBox.Show("电影路径不能为空");
                    return null;
                }
                //路径去尾部\进行再尾部加上\
                if (Setting.MainPath.EndsWith("\\"))
                {
                    // Trailing backslashes are removed and spaces trimmed, then one backslash is
                    // added. For example, " D:\Songs\\" becomes "D:\Songs\".
                    Setting.MainPath = Setting.MainPath.TrimEnd('\\').Trim();
                }
                else
                {
                    Setting.MainPath = Setting.MainPath.Trim();
                }
                Setting.MainPath = Setting.MainPath + "\\";//再尾部加上\

                // Only the "主从组" mode needs the secondary path, and it always saves as T2.
                if (Setting.ServerModel == "主从组")//主从组没有填写路径
                {
                    if (string.IsNullOrEmpty(Setting.FromPath))
                    {
                        System.Windows.MessageBox.Show("从组的路径不能为空");
                        return null;
                    }
                    //路径去尾部\进行再尾部加上\
                    if (Setting.FromPath.EndsWith("\\"))
                    {
                        Setting.FromPath = Setting.FromPath.TrimEnd('\\').Trim();
                    }
                    else
                    {
                        Setting.FromPath = Setting.FromPath.Trim();
                    }
                    Setting.FromPath = Setting.FromPath + "\\";//再尾部加上\

                    Setting.ServerType = "T2";
                }
            }
            // Overwrites whatever Is3D wrote earlier with the bound IsNormal value.
            Setting.IsNormal = IsNormal;
            //将当前程序的版本号放入客户端设置中
            Setting.Version = ManageHelper.ClientVersion;

            // These values are read before the helper's Setting is reassigned, and are compared
            // after saving to decide whether the local song sync data must be cleared.
            int stbid = ClientSettingHelper.Setting.STBID;
            int depotType = ClientSettingHelper.Setting.DepotType;
            try
            {
                Dictionary<string, object> newsetting = new Dictionary<string, object>();
                newsetting.Add("stbtypename", StbTypeName);
                newsetting.Add("ish265", ish265);
                newsetting.Add("isdownmp3", isdownmp3);
                // Remote save of the STB type fields. Any failure is ignored, so the steps below
                // still run.
                new OpenAccess().settings(dogname, newsetting);
            }
            catch(Exception ex)
            {

            }
            ClientSettingHelper.Setting = Setting;
            try
            {
                // A failed local save is reported but does not stop the restart and sync that
                // follow.
                ClientSettingHelper.SaveSetting(true);
            }catch
            {
                ShowMessageBox(null, new MessageBoxArgs("本地数据库连接失败！", "同步失败"));
            }
            try
            {
                // Restarts CloudIISService only when it is installed. Errors are ignored.
                Common.com.WinServiceUtils instDal = new Common.com.WinServiceUtils("CloudIISService");
                if (instDal.IsInstall())
                {
                    instDal.Stop();
                    instDal.Start();
                }
            }
            catch { }

            // A missing sync record is replaced by an empty map so the key checks below never see
            // null.
            GetMaxData();
            if (LastSyncData == null)
            {
                LastSyncData = new Dictionary<int, long>();
            }

            var cleardata = false;
            if (LastSyncData.Keys.Contains(1))
            {
                // Key 1 holds a Unix time in seconds, and 3 * 24 * 60 * 60 = 259,200 is three
                // days. For example, a stored 1,000,000 counts as stale once the current time
                // passes 1,259,200.
                if (LastSyncData[1] + (3 * 24 * 60 * 60) < Common.com.Utils.GetUnixTime())
                {
                    cleardata = true;
                    LastSyncData[1] = 0;
                }
            }
            // A different depot type, a different STB, or stale data clears the locally synced
            // songs and resets key 1. The indexer adds the key if it is missing.
            if ((depotType != Setting.DepotType || stbid != Setting.STBID) || cleardata)
            {
                new LocalAccess().ClearSyncMusic();
                LastSyncData[1] = 0;//先把曲库同步状态清0
            }
            AnsyHelper<object> ansyHelper = new AnsyHelper<object>();
            // Step 1 runs through AnsyHelper, while steps 2 to 4 run in order on the calling
            // thread. SynStb catches its own failures, so every step is attempted.
            ansyHelper.AsynDo<int>(SynStb, 1);
            SynStb(2);//同步曲库头表
            SynStb(3);
            SynStb(4);
            try
            {
                // Failures pushing the song record are ignored so that completion is still
                // signalled.
                LoginAPI.Ins.CloudPushMusicRecord();
            }
            catch (Exception ex)
            {
                
            }
            Instance.SetInfo = "数据初始化完成";
            // Raised at the end of every save that passed path validation, even if some sync steps
            // failed.
            if(SyncComplete!=null)
            {
                SyncComplete(this, new EventArgs());
            }
            return null;
        }

        /// <summary>
        /// Raised by SaveSet once its sync steps have been started.
        /// </summary>
        public event EventHandler SyncComplete;


        /// <summary>
        /// 保存其他设置
        /// </summary>
        /// <returns></returns>
        private object SaveTopSet()
        {
            // Sends only the three STB type fields to the remote settings. Failures are logged,
            // and nothing is saved locally.
            try
            {
                Dictionary<string, object> newsetting = new Dictionary<string, object>();
                newsetting.Add("stbtypename", StbTypeName);
                newsetting.Add("ish265", ish265);
                newsetting.Add("isdownmp3", isdownmp3);
                new OpenAccess().settings(dogname, newsetting);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("SaveTopSet", ex.Message);
            }
            return null;
        }

        private void CheckMusicDownPath()
        {
            FolderBrowserDialog fb = new FolderBrowserDialog();
            if (fb.ShowDialog() == DialogResult.OK)
            {
                // Cancelling leaves DownLoadPath unchanged; on OK a trailing backslash is
                // appended.
                Setting.DownLoadPath = fb.SelectedPath + "\\";
            }
        }

        /// <summary>
        /// 重新启动机器后开始同步数据
        /// </summary>
        public void AutoRun()
        {
            try
            {
                // Clears the locally synced songs, reloads the sync record, initialises songs and
                // restarts the service in that order. The first exception is logged and skips the
                // remaining steps.
                LocalAccess localAccess = new LocalAccess();
                localAccess.ClearSyncMusic();
                Instance.LastSyncData = localAccess.Karaok_GetSyncMaxId();
                musichelper.Init();
                //重启服务
                Common.com.WinServiceUtils instDal = new Common.com.WinServiceUtils("CloudIISService");
                if (instDal.IsInstall())
                {
                    instDal.Stop();
                    instDal.Start();
                }
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("同步数据失败", ex.Message);
            }

        }


        private int maxNum = 1;

        private Visibility _isVisible = Visibility.Collapsed;

        /// <summary>
        /// The static lock serialises progress updates, which can arrive from the asynchronous step
        /// 1 and from completion events. Percent is recomputed only when MaxNum is not 0.
        /// </summary>
        public void PercentProccess(int value=1)
        {
            lock (obj)
            {
                Instance.Value += value;
                if (Instance.MaxNum != 0)
                {
                    // For example, Value 1 and MaxNum 3 give 33.333…, which the "#.##" format
                    // turns into "33.33", so Percent is "33.33%". Value 0 formats as empty and
                    // gives "%".
                    var percent = (Instance.Value * 100 / float.Parse(Instance.MaxNum.ToString())).ToString("#.##");
                    Instance.Percent = percent + "%";
                }
            }
        }

        private string _percent;
        private static object obj = new object();

        public string Percent
        {
            get { return _percent; }
            set
            {
                _percent = value;
                OnPropertyChanged("Percent");
            }
        }

        private int _value;
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Progress denominator. It starts at 1, and StartSync resets it to 1.
        /// </summary>
        public int MaxNum
        {
            get { return maxNum; }
            set
            {
                maxNum = value;
                OnPropertyChanged("MaxNum");
            }
        }

        public string SetInfo
        {
            get { return _setinfo; }
            set
            {
                _setinfo = value;
                OnPropertyChanged("SetInfo");
            }
        }

        /// <summary>
        /// Counts completion events and wraps back to 0 after three.
        /// </summary>
        public int CompleteCount { get; set; }

        /// <summary>
        /// Filled from the local database by GetMaxData or AutoRun. The value under key 1 is
        /// compared as a Unix time in seconds.
        /// </summary>
        public Dictionary<int, long> LastSyncData { get; set; }

        public bool IsError
        {
            get { return isError; }
            set { isError = value; }
        }

        public Visibility IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// 开始从云端同步数据
        /// </summary>
        public void StartSync()
        {
            // Unlike the constructor, an empty dogname leaves Ktv as it was.
            var strdogname = Common.com.Utils.DogName.Trim();
            if (!string.IsNullOrEmpty(strdogname))
            {
                this.Ktv = ThunderAccess.GetKtvInfoByDog(strdogname);
                if (this.Ktv == null)
                {
                    this.Ktv = new KtvInfo();
                }
            }
            MaxNum = 1;
            Value = 0;
            // Resets progress to 0 of 1 first. This SyncHeadAdd uses a separate MusicHelper with
            // no completion handler, so it does not move progress.
            new MusicHelper().SyncHeadAdd();

            SynSet();

            //setting门市
            foreach (var item in DepotList)
            {
                // Restores the saved depot by name. The first match is selected, and with no match
                // SelectItem stays unchanged.
                if (item.Name == ClientSettingHelper.Setting.STBName)
                {
                    SelectItem = item;
                    break;
                }
            }
            //读取最大值
            GetMaxData();
            var cleardata = false;
            // Same three-day staleness rule as in SaveSet, but a changed depot alone does not
            // clear data here.
            if (LastSyncData.Keys.Contains(1))
            {
                if (LastSyncData[1] + (3 * 24 * 60 * 60) < Common.com.Utils.GetUnixTime())
                {
                    cleardata = true;
                    LastSyncData[1] = 0;
                }
            }
            if (cleardata)
            {
                new LocalAccess().ClearSyncMusic();
                LastSyncData[1] = 0;//先把曲库同步状态清0
            }
            
            // Steps 1 to 4 run in order without actor sync and without SynStb's error handling, so
            // an exception stops the loop and reaches the caller.
            for (int i = 1; i <= 4; i++)
            {
                SyncData(i, false);
            }
            //持续获取不可用的视频数据
            musichelper.GetSyncInvalidMusic();
        }
    }
}
