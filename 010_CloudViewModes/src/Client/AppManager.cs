/*
 * Holds the client's single app-wide state: the running version, a check for newer update packages
 * and the cached music theme list. The private constructor runs only through Instance. It sets the
 * version text and starts an hourly timer. Each tick reads IsUpData, which scans the cloudUpdate
 * folder; when it finds a newer exe, it sets PackagePath and the version text before the timer
 * raises CanUpdated. Init must be called before CurrnetApp returns anything but null. GetShowTheme
 * and GetTheme share _showTheme, so the theme query runs once.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;

using Common;

using System.Diagnostics;
using Common.com;
using Cloud.DataAccess;
using System.Data;
using System.Windows.Forms;
using System.ServiceProcess;

using System.ServiceModel;
using Cloud.Foundations;

using System.Threading;

namespace Cloud.ViewModes.Client
{
    public class AppManager : ViewModelBase, IDisposable
    {
        private System.Timers.Timer _timer;
        private static AppManager _ins;
        private string _appVersion;
        private string _showVersionInfo;

        private System.Windows.Application app;
        private AppManager()
        {
            CloudVerionShow = string.Format("当前版本：{0}",AppVersion);
            // 1000 * 3600 ms is one hour, so the first update check happens an hour after the
            // instance is created, not at start-up.
            _timer = new System.Timers.Timer(1000 * 3600);
            _timer.Start();
            _timer.Enabled = true;
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so CanUpdated handlers run
        /// off the UI thread.
        /// </summary>
        void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsUpData)
            {
                if (this.CanUpdated != null) CanUpdated.Invoke(this, new EventArgs());
            }
        }
 
        public static AppManager Instance
        {
            get
            {
                // Created on first access; later reads return the same object.
                if (_ins == null) _ins = new AppManager();
                return _ins;
            }
        }

        private string VersionFormat(string v)
        {
            try
            {
                System.Version version = new System.Version(v);
                return "V"+ version.ToString();
               
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", "AppManager.VersionFormat()"+ ex.Message);
            }
            return "";
        }

        public System.Windows.Application CurrnetApp
        {
            get
            {
                return app;
            }
        }

        /// <summary>
        /// Stores the WPF application for CurrnetApp; the return value is always null.
        /// </summary>
        public object Init(System.Windows.Application app)
        {
            this.app = app;
            return null;
        }

        public string AppName
        {
            get
            {
                return "云服务客户端";
            }
        }

        /// <summary>
        /// 产品版本号
        /// </summary>
        public string AppVersion
        {
            get
            {
                // An empty result from VersionFormat is not cached, so a failed format is retried
                // on every read.
                if (string.IsNullOrEmpty(_appVersion))
                {
                    _appVersion = VersionFormat(FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).FileVersion);
                }
                return _appVersion;
            }
        }

        public string CloudVerionShow
        {
            get { return _showVersionInfo; }
            set
            {
                _showVersionInfo = value;
                OnPropertyChanged("CloudVerionShow");
            }
        }

        /// <summary>
        /// 是否更新数据包
        /// </summary>
        public bool IsUpData
        {
            // Reading this property has side effects: it deletes update exes not newer than the
            // running exe, and sets PackagePath and CloudVerionShow for newer ones.
            get
            {
                bool res = false;
                try
                {
                    //判断客户端是否需要更新
                    string dir = System.AppDomain.CurrentDomain.BaseDirectory+ "cloudUpdate";
                    if (Directory.Exists(dir) == false) return false;
                    string[] files = Directory.GetFiles(dir);
                    string verstring = FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).FileVersion;
                    if (files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            string extLower = Path.GetExtension(file).ToLower();
                            if (extLower == ".exe")
                            {
                                string  fileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion;
                                Version verlisten = new Version(verstring);
                                Version verfile = new Version(fileVersion);
                                if (verfile.CompareTo(verlisten) > 0)
                                {
                                    PackagePath = file;
                                    CloudVerionShow = string.Format("您可以升级至{0}", VersionFormat(fileVersion));
                                    res = true;
                                }
                                else
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the scan early, but res stays true if a newer package was
                    // already found.
                    Common.com.ClassLoger.Error("CloudClient", "AppManager.IsUpData() " + ex.Message);
                }
                return res;
            }
        }
        private string _packagepath;
        /// <summary>
        /// 升级包路径
        /// </summary>
        public string PackagePath
        {
            get
            { return _packagepath; }
            set { _packagepath = value; OnPropertyChanged("PackagePath"); }
        }

        public event EventHandler CanUpdated;

        private string _showTheme;
        public string GetShowTheme
        {
            get
            {
                if (string.IsNullOrEmpty(_showTheme))
                {
                    _showTheme = GetTheme();
                }
                return _showTheme;
            }
        }

        public string GetTheme()
        { 
            // The built string always has the prefix, so _showTheme is non-empty after the first
            // call even when the query fails, and the query is not repeated.
            if (string.IsNullOrEmpty(_showTheme))
            {
                MusicThemeAccess _acs = new MusicThemeAccess();
                DataTable dt = null;
                System.Text.StringBuilder sb = new System.Text.StringBuilder(); ;
                sb.Append("@theme|全部");
                try
                {
                    // IsNormal picks the query argument "0" or "1".
                    dt = _acs.karaok_GetLocalMusicShowTheme(ClientSettingHelper.Setting.IsNormal ? "0" : "1");
                    if (dt != null)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each row adds ",name:ShowId"; rows (Pop,3) and (Rock,5) give
                            // "@theme|全部,Pop:3,Rock:5".
                            sb.Append(string.Format(",{0}:{1}",row["name"].ToString(),row["ShowId"].ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.com.ClassLoger.Error("CloudClient", "AppManager.IsUpData().GetTheme " + ex.Message);
                }
                _showTheme = sb.ToString();
            } 
            return _showTheme;
        }

        #region IDisposable 成员

        public void Dispose()
        {
        }

        #endregion
    }
}
