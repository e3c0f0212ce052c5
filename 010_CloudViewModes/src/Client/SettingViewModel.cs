using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Common.com;
using System.Collections.Generic;

using Cloud.FileTransmit.DownManage;
using System.Windows.Forms;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// Edits go to a clone of the global client settings, and nothing reaches
    /// ClientSettingHelper.Setting until Save succeeds its checks.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        public SettingViewModel()
        {


            // Query returns a copy, so edits on the screen leave the global settings untouched
            // until Save assigns them back.
            _setting = Query(ClientSettingHelper.Setting);

            _startHour = _setting.StartTime;
            _endHour = _setting.EndTime;
            _localPath = _setting.MainPath;
            // A second, separate copy kept as the last saved state; it is refreshed only after a
            // successful save.
            _oldSetting = Query(_setting);
            _downbtime = _setting.DownBTime;
            _downetime = _setting.DownETime;
            int h = DateTime.Now.Hour;
            
            // Downloading runs when the current hour is in [DownBTime, DownETime), or in a window
            // that wraps midnight when DownBTime >= DownETime. For example, 22 to 6 gives running
            // at 23 and at 3 but stopped at 10. Equal values count as running all day.
            if ((h >= _downbtime && h < _downetime) || (((h >= _downbtime && h < 24) || (h >= 0 && h < _downetime)) && _downbtime >= _downetime))
            {
                IsDownStop = false;
            }
            else
            {
                IsDownStop = true;
            }
        }
        private bool _flag = true;
        public bool Flag
        {
            get { return _flag; }
            set
            {
                _flag = value;
                OnPropertyChanged("Flag");
            }
        }

        private static SettingViewModel _int;
        public static SettingViewModel Int
        {
            // Created on first access and shared afterwards.
            get { if (_int == null)
            {
                _int = new SettingViewModel();
            }
            return _int; }
         
        }
        private ShowCloudSettingInfo _setting;

        /// <summary>
        /// 设置信息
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
        private ShowCloudSettingInfo _oldSetting;

        private RelayCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                // Every read of the property builds a new RelayCommand.
                _saveCommand = new RelayCommand(param => SaveSet(param));
                return _saveCommand;
            }
        }


        private RelayCommand _setHostCommand;
        public ICommand SetHostCommand
        {
            get
            {
                _setHostCommand = new RelayCommand(param => SetHost());
                return _setHostCommand;
            }
        }

        private RelayCommand _selectCommand;
        public ICommand SelectCommand
        {
            get
            {
                _selectCommand = new RelayCommand(param => SelectFile());
                return _selectCommand;
            }
        }

        private bool _isSave;
        private bool _isSaveHostIp;
        private string _hostip;

        /// <summary>
        /// 开始下载时间
        /// </summary>
        private int _startHour;

        /// <summary>
        /// 结束下载时间
        /// </summary>
        private int _endHour;

        /// <summary>
        /// A new 0..23 list is built on each read.
        /// </summary>
        public List<int> Hours
        {
            get
            {
                List<int> list = new List<int>();
                for (int i = 0; i < 24; i++)
                {
                    list.Add(i);
                }
               return list;
            }
        }

        public int StartHour
        {
            get { return _startHour; }
            set
            {
                _startHour = value;
                OnPropertyChanged("StartHour");
            }
        }
        public int EndHour
        {
            get { return _endHour; }
            set
            {
                // An end hour equal to the start hour is stored one hour earlier, so start 8 and
                // end 8 becomes 7. StartHour is read at this moment, and a later change to
                // StartHour does not adjust EndHour.
                if (value == StartHour)
                {
                    _endHour = value - 1;
                }else
                {
                    _endHour = value;
                
                }
                OnPropertyChanged("EndHour");
            }
        }
        private int _downbtime;
        private int _downetime;
        public int DownBTime
        {
            get { return _downbtime; }
            set
            {
                _downbtime = value;
                OnPropertyChanged("DownBTime");
            }
        }
        public int DownETime
        {
            get { return _downetime; }
            set
            {
                _downetime = value;
                OnPropertyChanged("DownETime");
            }
        }
        private bool _isDownStop = true;
        public bool IsDownStop
        {
            get { return _isDownStop; }
            // Raises no change notification, so a binding does not see updates made by Save.
            set { _isDownStop = value; }
        }
        private string _localPath="";
        public string LocalPath
        {
            get { return _localPath; }
            set
            {
                _localPath = value;
                OnPropertyChanged("LocalPath");
            }
        }
        public event EventHandler<CustomEventArgs<bool>> SaveComplete;
        /// <summary>
        /// 克隆客户端设置实体类
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private ShowCloudSettingInfo Query(ShowCloudSettingInfo setting)
        {
            return new ShowCloudSettingInfo()
            {
                DataServerIp = setting.DataServerIp,
                EndTime = setting.EndTime,
                StartTime = setting.StartTime,
                MainPath = setting.MainPath,
                DownLoadPath = setting.DownLoadPath,
                HostIp = setting.HostIp,
                Datasyntime = setting.Datasyntime,
                DeleteTimeOut = setting.DeleteTimeOut,
                DownSpeed = setting.DownSpeed,
                ExitApp = setting.ExitApp,
                ExitToTask = setting.ExitToTask,
                IsAutoStart = setting.IsAutoStart,
                STBName = setting.STBName,
                MaxJob = setting.MaxJob,
                MinToTask = setting.MinToTask,
                PageSize = setting.PageSize,
                Password = setting.Password,
                UserId = setting.UserId,
                LoginStart = setting.LoginStart,
                IsNormal = setting.IsNormal,
                DepotType = setting.DepotType,
                ServerType = setting.ServerType,
                Version = setting.Version,
                FromPath = setting.FromPath,
                ServerModel = setting.ServerModel,
                IsAutoPath = setting.IsAutoPath,
                STBID = setting.STBID,
                IsMemoryUser = setting.IsMemoryUser,
                IsAlwayDown = setting.IsAlwayDown,
                DownBTime = setting.DownBTime,
                DownETime = setting.DownETime,
                MoviePath = setting.MoviePath
                
            };
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void SaveSet(object param)
        {
            // Save runs off the calling thread, and its result reaches listeners only through
            // SaveComplete.
            AnsyHelper<bool> helper = new AnsyHelper<bool>();
            helper.Executed += helper_Executed;
            helper.AsynDo<object>(Save, param);
        }

        private void helper_Executed(bool sender, EventArgs e)
        {
            if (SaveComplete != null)
            {
                SaveComplete(this,new CustomEventArgs<bool>(sender));
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        private bool Save(object param )
        {
            // A true parameter reports success without applying or saving anything.
            if (Convert.ToBoolean(param))
            {
                return true;
            }
            // Auto-start and download speed go to the download manager before validation, so they
            // take effect even when a path check below fails.
            DownLoadManage.Instance.IsAutoStart = Setting.IsAutoStart;
            DownLoadManage.Instance.SetDownloadRate = Setting.DownSpeed;
            
            // The hours are written onto Setting before the path checks, so a failed check leaves
            // them there without saving them.
            Setting.StartTime = StartHour;
            Setting.EndTime = EndHour;
            Setting.DownBTime = DownBTime;
            Setting.DownETime = DownETime;
            // Accepts a drive letter and colon, then backslash-separated names that do not start
            // with a space and do not contain / : * ? < > " | or \, with an optional trailing
            // backslash. "D:\songs\" matches and a UNC path does not.
            string format = @"^[a-zA-Z]:(((\\(?! )[^/:*?<>\""|\\]+)+\\?)|(\\)?)\s*$";
            if (!ValidHelper.IsNull(Setting.MoviePath))
            {
                // The movie path is checked only when dbtype is 1.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(Setting.MoviePath, format))
                    {
                        MessageBoxArgs box = new MessageBoxArgs("请确保你输入的电影路径是正确的路径", "设置", CustomBoxButtons.OK, CustomBoxIcon.Hint);
                        ShowMessageBox(null, box);
                        return false;
                    }
                }
            }
            // Server paths are checked only when automatic paths are off.
            if (Setting.IsAutoPath == false)
            {
                if (string.IsNullOrEmpty(Setting.MainPath))
                {
                    MessageBoxArgs box = new MessageBoxArgs("主组视频服务器加歌路径不能为空，请重新填写", "设置",
                                                            CustomBoxButtons.OK, CustomBoxIcon.Hint);
                    ShowMessageBox(null, box);
                    return false;
                }
                // Removes trailing backslashes and adds exactly one back, so "D:\songs\\" becomes
                // "D:\songs\" before the pattern check.
                if (Setting.MainPath.EndsWith("\\"))
                {
                    Setting.MainPath = Setting.MainPath.TrimEnd('\\').Trim();
                }
                else
                {
                    Setting.MainPath = Setting.MainPath.Trim();
                }
                Setting.MainPath += "\\";
                if (!System.Text.RegularExpressions.Regex.IsMatch(Setting.MainPath, format))
                {
                    MessageBoxArgs box = new MessageBoxArgs("请确保你输入的主组视频服务器加歌路径是正确的路径", "设置", CustomBoxButtons.OK, CustomBoxIcon.Hint);
                    ShowMessageBox(null, box);
                    return false;
                }
                // A slave path is required only when ServerModel is exactly "主从组".
                if (Setting.ServerModel == "主从组")
                {
                    if (string.IsNullOrEmpty(Setting.FromPath))
                    {
                        MessageBoxArgs box = new MessageBoxArgs("从组视频服务器加歌路径不能为空，请重新填写", "设置",
                                                                CustomBoxButtons.OK, CustomBoxIcon.Hint);
                        ShowMessageBox(null, box);
                        return false;
                    }
                    if (Setting.FromPath.EndsWith("\\"))
                    {
                        Setting.FromPath = Setting.FromPath.TrimEnd('\\').Trim();
                    }
                    else
                    {
                        Setting.FromPath = Setting.FromPath.Trim();
                    }
                    Setting.FromPath += "\\";
                    if (!System.Text.RegularExpressions.Regex.IsMatch(Setting.FromPath, format))
                    {
                        MessageBoxArgs box = new MessageBoxArgs("请确保你输入的从组视频服务器加歌路径是正确的路径", "设置", CustomBoxButtons.OK, CustomBoxIcon.Hint);
                        ShowMessageBox(null, box);
                        return false;
                    }

                }
            }
            // The global setting receives a copy, so later edits on this screen do not change it
            // until the next save. If SaveSetting then throws, the global setting still holds
            // that copy.
            ClientSettingHelper.Setting = Query(Setting);
            try
            {
                // Any exception from saving is reported as a local database connection failure.
                ClientSettingHelper.SaveSetting(true);
                int h = DateTime.Now.Hour;
                // Same download-window rule as in the constructor, applied to the hours just
                // saved.
                if ((h >= DownBTime && h < DownETime) || (((h >= DownBTime && h < 24) || (h >= 0 && h < DownETime)) && DownBTime >= DownETime))
                {
                 IsDownStop = false;
                }
                else
                {
                 IsDownStop = true;
                }
            }
            catch
            {

                MessageBoxArgs box = new MessageBoxArgs("本地数据库连接失败！", "设置", CustomBoxButtons.OK, CustomBoxIcon.Hint);
                ShowMessageBox(null, box);
                return false;
            }
            
            _oldSetting = Query(Setting);
            
            return true;
        }
        /// <summary>
        /// The address is looked up only when no host IP is set yet. Otherwise code 2 goes to a
        /// handler that does nothing.
        /// </summary>
        private void SetHost()
        {
            if (string.IsNullOrEmpty(Setting.HostIp))
            {
                AnsyHelper<int> helper = new AnsyHelper<int>();
                helper.Executed += helper_Executed;
                helper.AsynDo(SetHostIp);
            }
            else
            {
                helper_Executed(2, null);
            }
        }

        /// <summary>
        /// Result codes (1 saved, 0 not saved, 2 already set) are discarded here.
        /// </summary>
        private void helper_Executed(int sender, EventArgs e)
        {
        }

        private int SetHostIp()
        {
            try
            {
                //获取本地播放机IP
                IPAddress[] addList = Dns.GetHostByName(Dns.GetHostName()).AddressList;
                _hostip = Setting.DataServerIp.Substring(0, Setting.DataServerIp.LastIndexOf("."));

                foreach (IPAddress item in addList)
                {
                    // A substring match. The first local address containing the prefix is saved,
                    // and the remaining addresses are not tried.
                    if (item.ToString().Contains(_hostip))
                    {
                        try
                        {
                            _isSaveHostIp = new SettingAccess().EditSetting("云服务器内网IP", item.ToString());
                            if (_isSaveHostIp)
                            {
                                _hostip = item.ToString();
                            }

                            return _isSaveHostIp ? 1 : 0;

                        }
                        catch (Exception err)
                        {
                            ClassLoger.Error("CloudClient", "SettingViewModel.SetHostIp()" + err.Message);
                            // A failed save stops the search and leads to a return of 0.
                            break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ClassLoger.Error("CloudClient", "SettingViewModel.SetHostIp()" + err.Message);
            }
            return 0;
        }
       
        //浏览选择加歌路径
        private void SelectFile()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "视频服务器歌曲存放路径";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LocalPath = dialog.SelectedPath;

                // Ensures a single trailing backslash. A drive root such as "D:\" already ends
                // with one.
                LocalPath = LocalPath.EndsWith("\\") ? LocalPath : LocalPath + "\\";
                Setting.MainPath = LocalPath;
            }
        }
    }
}
