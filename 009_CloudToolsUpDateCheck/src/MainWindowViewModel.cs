/*
 * Runs an update checker window. On construction a background thread compares the installed
 * client's file version with what the update service returns, then sets Visibility properties so
 * the view shows checking, update available or no update. The bound commands start worker threads
 * that download the package to Setup.exe, open the update folder, or run the installer and poll it
 * until it exits. Progress goes through the shared CurrnetStatus object. temp_setupfile, written
 * by the download, is the file the install step launches, so install must follow a download.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.com;
using System.ComponentModel;
using System.Windows;
using System.Threading;
using System.Net;
using System.IO;
using System.Windows.Threading;
using Cloud.DataAccess;
using System.Diagnostics;
using System.IO.Packaging;
using Cloud.ShowModels;
using Cloud.Foundations;
using Cloud.ViewModes;

namespace Cloud.Tools.UpDateCheck
{
    public class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Event

        // 当属性值改变时发生
        public event PropertyChangedEventHandler PropertyChanged;
     
        #endregion


        #region 下载更新文件占用内存大小
        /// <summary>
        /// Upper bound of the CopyStream buffer, 4096 bytes; shorter streams get a buffer of their
        /// own length.
        /// </summary>
        private const Int64 BUFFER_SIZE = 1024 * 4;
        #endregion


        #region 公共属性，Model ViewModel 信号交互
       
        AppUpdateAccess _service = new AppUpdateAccess();
        /// <summary>
        /// Path of the downloaded installer; empty until DownUpdateAnsy sets it, and
        /// InstallCloudAnsy launches whatever it holds.
        /// </summary>
        string temp_setupfile = "";

        #region 命令定义接口
        /// <summary>
        /// Caches the command returned by Install, while the DownFile getter caches its command in
        /// _install.
        /// </summary>
        public ICommand _downFile;
        public ICommand _install;
        public ICommand _openupdate;

        #endregion

     

        #endregion


        #region 事件
        public event Checked OnChecked;
        public event EventHandler OnInstallComplete;
        #endregion

        #region 线程定义
        /// <summary>
        /// Worker threads are kept so Dispose can abort them; each field is replaced whenever its
        /// step starts again.
        /// </summary>
        Thread th_updata;
        Thread th_down;
        Thread th_install;
        #endregion

        #region 字段定义

        /// <summary>
        /// True while the window still expects work; cleared when no update is found, when the
        /// update folder is opened, and at the end of every install attempt.
        /// </summary>
        private bool _isWork;
        private UpDataInfo _upDataInfo;
        private CurrnetStatus _currentStatus;
        /// <summary>
        /// Initial view state: the check indicator and download button are shown, and every other
        /// panel stays collapsed until a step reveals it.
        /// </summary>
        private Visibility _checkUp = Visibility.Visible;
        private Visibility _hasUp = Visibility.Collapsed;
        private Visibility _hasNoneUp = Visibility.Collapsed;
        private Visibility _downVis = Visibility.Visible;
        private Visibility _installVis = Visibility.Collapsed;
        private Visibility _openVis = Visibility.Collapsed;
        private Visibility _roessVis = Visibility.Collapsed;
        private bool _isHasUp;

        #endregion
         #region 构建函数
        /// <summary>
        /// ReadSetting and ManageHelper.Init both complete on the calling thread before the check
        /// thread starts.
        /// </summary>
        public MainWindowViewModel()
        {
            _isWork = true;
            _upDataInfo = new UpDataInfo();
            _currentStatus = new CurrnetStatus();
            ClientSettingHelper.ReadSetting(0);
            ManageHelper.Init();
            th_updata = new Thread(CheckUpData);
            th_updata.Start();
        }
     
        #endregion
        #region 命令接口定义，Model ViewModel 信号交互

        //开始下载更新按钮
        public ICommand DownFile
        {
            // Builds one RelayCommand on the first read and returns that same instance afterwards;
            // executing it starts a download thread through DownUpdate.
            get
            {
                if (_install == null)
                {
                    _install = new RelayCommand((param) =>
                    {
                        /*下载更新*/
                        DownUpdate();
                    });
                }
                return _install;
            }
        }
        //安装更新按钮
        public ICommand Install
        {
            // Same lazy caching as DownFile; executing it starts the installer thread.
            get
            {
                if (_downFile == null)
                {
                    _downFile = new RelayCommand((param) =>
                    {
                        InstallCloud();
                    });
                }
                return _downFile;
            }
        }
        //打开更新按钮
        public ICommand OpenUpdate
        {
            // Same lazy caching; executing it opens the update folder on a new thread.
            get
            {
                if (_openupdate == null)
                {
                    _openupdate = new RelayCommand((param) =>
                    {
                        OpenUpdateFile();
                    });
                }
                return _openupdate;
            }
        }

        #endregion

        #region 方法定义，Model ViewModel 信号交互
        /// <summary>
        /// 获取http请求的文件长度
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private long GetUrlHead(string url)
        {
            // Sends a HEAD request and returns ContentLength; a null or empty url or any exception
            // yields 0, and the response is closed in finally on every path.
            if (string.IsNullOrEmpty(url)) return 0;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                response = (request.GetResponse() as HttpWebResponse);
                return response.ContentLength;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs on th_updata: the client executable's FileVersion goes to the service, and a
        /// non-null AppVersion is then checked by IsHasUp; null switches straight to the no-update
        /// view.
        /// </summary>
        private void CheckUpData()
        {
            try
            {
                //获得当前程序版本
                String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe");
                var ver = FileVersionInfo.GetVersionInfo(path);
                string currentVer = ver.FileVersion;
                //服务器上的程序版本
                AppVersion appver = _service.GetVersion(currentVer);

                //存在更新
                if (appver != null)
                {
                    // The kind is fixed at 1 and cast to CloudUpDateType, the package URL passed
                    // to Init stays empty, and the service's packurl goes in as the file URL.
                    int kind = 1;
                    string newVersion = appver.version;
                    string description = appver.versioninfo;
                    string lastVersionString = appver.uplastversion;
                    string filesUrl = appver.packurl;
                    string packageUrl = "";
                    string updateTimeString = appver.appdate;
                    UpdateInfo.Init(newVersion, description, (CloudUpDateType)kind, filesUrl, packageUrl, lastVersionString,appver.clientver);

                    // Reading IsHasUp parses both versions and sets HasUp or HasNoneUp and
                    // collapses CheckUp, so this read alone switches the view.
                    if (IsHasUp)
                    {
                        if (OnChecked != null)
                            OnChecked(UpdateInfo);
                        _currentStatus.CurrentPro = 0;
                        // Total comes from a HEAD on packurl and becomes 0 if that request fails.
                        _currentStatus.Total = GetUrlHead(appver.packurl);
                    }
                }
                else
                {
                    //不存在更新
                    _isWork = false;
                    HasNoneUp = Visibility.Visible;
                    CheckUp = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                // Errors from the version read, the service call, Init or an OnChecked handler
                // only show this box; the visibility flags stay as they were when the exception
                // hit.
                MessageBox.Show("检查更新失败!");
            }

        }

        /// <summary>
        /// 下载更新
        /// </summary>
        private void DownUpdate()
        {
            // Each press creates a new thread and overwrites th_down, so Dispose can abort only
            // the latest one.
            th_down = new Thread(DownUpdateAnsy);
            th_down.Start();
        }


        /// <summary>
        /// 下载更新
        /// </summary>
        private void DownUpdateAnsy()
        {
            // The progress panel replaces the download button before any network work and nothing
            // here hides it again, even on failure.
            ProessVis = Visibility.Visible;
            DownVis = Visibility.Collapsed;

            HttpWebRequest request;
            HttpWebResponse response = null;
            FileStream fs = null;

            Int64 currnetLength = 0;
            Int64 httplength = 0;



            // The target folder defaults to a temp subfolder named after the new version; DOWNPACK
            // moves it to cloudUpdate under the base directory, the folder OpenUpdateFileAnsy
            // opens.
            string updatePath = Path.Combine(Path.GetTempPath(), UpdateInfo.NewVersion);
            string updateUrl = UpdateInfo.FileUrl;
            switch (UpdateInfo.DownType)
            {
                case CloudDownType.DOWNPACK:
               
                    updateUrl = UpdateInfo.PackUrl;
                     updatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloudUpdate");
                    break;
                case CloudDownType.DOWNFILE:
                    break;
            }


            // An existing target folder is deleted recursively first; if that fails the error is
            // ignored and FileMode.Create later overwrites Setup.exe in place.
            if (Directory.Exists(updatePath))
            {
                try
                {
                    Directory.Delete(updatePath, true);
                }
                catch { }
            }

            try
            {
                string type = ((int)UpdateInfo.DownType).ToString();
                // This HEAD length is the figure the completion check below compares the
                // downloaded byte count against.
                httplength = GetUrlHead(UpdateInfo.PackUrl);
                CurrentStat.Status = "正在下载更新";
                CurrentStat.Total = httplength;
                // The download is saved as Setup.exe inside the target folder, and this path is
                // what InstallCloudAnsy runs.
                temp_setupfile = Path.Combine(updatePath,"Setup.exe");
                request = (HttpWebRequest)WebRequest.Create(UpdateInfo.PackUrl);
                request.Method = "GET";
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                    Stream ns = response.GetResponseStream();

                    var path = Path.GetDirectoryName(temp_setupfile);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    fs = new FileStream(temp_setupfile, FileMode.Create);
                    // Copies in 1024-byte chunks, adding each chunk's size to CurrentPro before
                    // writing it, e.g. reads of 1024, 1024 and 300 bytes give 1024, 2048, 2348.
                    byte[] nbytes = new byte[1024];
                    int nReadSize = 0;
                    nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                    while (nReadSize > 0)
                    {
                        currnetLength += nReadSize;
                        CurrentStat.CurrentPro = currnetLength;

                        // A write or read error closes the file and leaves the loop; the count
                        // reached so far is kept and judged by the length check below.
                        try
                        {
                            fs.Write(nbytes, 0, nReadSize);
                          
                            nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                            fs.Flush();

                        }
                        catch (Exception ex)
                        {
                            fs.Close();
                            break;
                        }
                        finally
                        {
                            if (fs != null)
                                fs.Flush();
                        }

                    }
                }
                catch (Exception ex)
                {
                   // Errors from the GET, folder creation or file open are logged, not shown, and
                   // the length check below still runs.
                   Common.com.ClassLoger.Error("CloudUpdate2", ex.Message); 
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
                //更新下载完成
                if (httplength == currnetLength)
                {
                    CurrentStat.Status = "下载更新完成";
                    switch (UpdateInfo.DownType)
                    {
                        case CloudDownType.DOWNFILE:
                            InstallVis = Visibility.Visible;
                            break;
                        case CloudDownType.DOWNPACK:
                            OpenVis = Visibility.Visible;
                            break;
                    }

                }
                else
                {
                    CurrentStat.Status = "下载更新失败";
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the inner try, such as the Path or Directory calls
                // failing.
                MessageBox.Show("下载更新失败");
                Common.com.ClassLoger.Error("CloudUpdate1", ex.Message); 
            }
        }

        #region 打开更新文件
        private void OpenUpdateFile()
        {
            Thread th = new Thread(OpenUpdateFileAnsy);
            th.Start();
        }
        private void OpenUpdateFileAnsy()
        {
            // Work is marked done before the shell is asked to open the folder; the path is built
            // by concatenation and relies on BaseDirectory ending in a separator.
            _isWork = false;
            string updatePath = AppDomain.CurrentDomain.BaseDirectory + "cloudUpdate\\";
            if (Directory.Exists(updatePath))
            {
                Process.Start(updatePath);
            }
            else
            {
                MessageBox.Show("无法打开更新!", "错误");
            }
        }
        #endregion




        #region 安装更新
        /// <summary>
        /// 更新云访问平台
        /// </summary>
        private void InstallCloud()
        {
            // Runs the install on its own thread so the polling loop below does not block the
            // caller.
            th_install = new Thread(InstallCloudAnsy);
            th_install.Start();
        }

        private void InstallCloudAnsy()
        {
          
            // Progress is reset to a 0 to 100 scale because the installer reports no real
            // progress.
            CurrentStat.Status = "正在准备安装";
            CurrentStat.Total = 100;
            CurrentStat.CurrentPro = 0;

            try
            {
                //安装更新文件
                Register reg = new Register("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\CloudMusic\\", RegDomain.LOCAL_MACHINE);
                Process ps = null;
                if (reg.IsSubKeyExist())
                {
                    ps = Process.Start(temp_setupfile, "new_auto");
                
                }
                else
                {
                    ps = Process.Start(temp_setupfile);
                }
               

                // Polls every 50 ms: until the process exits CurrentPro climbs by 1 and wraps to 0
                // at 100, so one sweep takes about 5 seconds, and it is set to 100 on exit.
                while (true)
                {
                    Thread.Sleep(50);
                    if (ps.HasExited)
                    {
                        CurrentStat.CurrentPro = 100;
                        break;
                    }
                    else
                    {
                        CurrentStat.CurrentPro = CurrentStat.CurrentPro + 1;
                        if (CurrentStat.CurrentPro >= 100)
                            CurrentStat.CurrentPro = 0;
                    }
                }

              

                // Success requires the key to exist after the installer exits; its FilePath value
                // locates the installed client whose FileVersion is compared with NewVersion.
                if (reg.IsSubKeyExist())
                {
                    var filepath = reg.ReadRegeditKey("FilePath").ToString();
                    var localClientPath = Path.Combine(filepath, "CloudClient.exe");
                    var localVer = FileVersionInfo.GetVersionInfo(localClientPath).FileVersion;

                    Version ver = new Version(UpdateInfo.NewVersion);
                    Version localVersion = new Version(localVer);
                    if (ver.CompareTo(localVersion) <= 0)
                    {
                        string world = "http://{0}:21456/{1}/SongSetup.exe";
                        string ip = (Cloud.ViewModes.ClientSettingHelper.Setting.HostIp);
                        // The base directory becomes a URL path by dropping colons, turning
                        // backslashes into slashes and trimming the trailing slash, e.g.
                        // C:\App\Upd\ becomes C/App/Upd.
                        string path = AppDomain.CurrentDomain.BaseDirectory.Replace(":", "").Replace("\\", "/").TrimEnd(new char[] { '/' });
                        var updatepath = string.Format(world, ip, path);
                        new LocalAccess().Karaok_AddSongVersion(updatepath, UpdateInfo.ClientVersion);
                    }
                    CurrentStat.Status = "安装更新完成";
                    // The completion status is set one second before OnInstallComplete is raised.
                    Thread.Sleep(1000);
                    _isWork = false;
                    if (OnInstallComplete != null)
                        OnInstallComplete(this, null);
                }
                else
                {
                    CurrentStat.Status = "安装失败请重新安装";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an empty temp_setupfile when no download ran, ends here
                // with the failure status and a log entry.
                CurrentStat.Status = "安装失败请重新安装";
                Common.com.ClassLoger.Error("CloudUpdate3", ex.Message);
            }
            // _isWork is cleared after every attempt, successful or not.
            _isWork = false;
        }
        #endregion

        #endregion

        #region 属性
        public UpDataInfo UpdateInfo
        {
            get { return _upDataInfo; }

            set
            {
                // Only replacing the object raises UpdateInfo; changes made through its members,
                // such as UpdateInfo.Init, raise nothing here.
                _upDataInfo = value;
                OnPropertyChanged("UpdateInfo");
            }
        }

        public CurrnetStatus CurrentStat
        {
            get { return _currentStatus; }

            set
            {
                // As with UpdateInfo, only a new object raises CurrentStat; member updates notify
                // through CurrnetStatus itself.
                _currentStatus = value;
                OnPropertyChanged("CurrentStat");
            }
        }


        /// <summary>
        /// Unlike the other properties, IsWork raises no change notification.
        /// </summary>
        public bool IsWork
        {
            get { return _isWork; }

            set
            {
                _isWork = value;
            }
        }

        /// <summary>
        /// Each Visibility property raises PropertyChanged with its own name on every set, even for
        /// an unchanged value, and worker threads set them too.
        /// </summary>
        public Visibility CheckUp
        {
            get { return _checkUp; }

            set
            {
                _checkUp = value;
                OnPropertyChanged("CheckUp");
            }
        }
        public Visibility HasUp
        {
            get { return _hasUp; }

            set
            {
                _hasUp = value;
                OnPropertyChanged("HasUp");
            }
        }

        public Visibility HasNoneUp
        {
            get { return _hasNoneUp; }

            set
            {
                _hasNoneUp = value;
                OnPropertyChanged("HasNoneUp");
            }
        }
        public Visibility InstallVis
        {
            get { return _installVis; }

            set
            {
                _installVis = value;
                OnPropertyChanged("InstallVis");
            }
        }
        public Visibility DownVis
        {
            get { return _downVis; }

            set
            {
                _downVis = value;
                OnPropertyChanged("DownVis");
            }
        }
        public Visibility OpenVis
        {
            get { return _openVis; }

            set
            {
                _openVis = value;
                OnPropertyChanged("OpenVis");
            }
        }

        /// <summary>
        /// ProessVis is backed by _roessVis.
        /// </summary>
        public Visibility ProessVis
        {
            get { return _roessVis; }

            set
            {
                _roessVis = value;
                OnPropertyChanged("ProessVis");
            }
        }

        public bool IsHasUp
        {
            get
            {
                Version cuse = new Version("0.0.0.0");
                Version use = new Version("0.0.0.0");
                try
                {
                    use = new Version(UpdateInfo.NewVersion);
                    cuse = new Version(UpdateInfo.CurrentVersion);
               
                    if (use.CompareTo(cuse) > 0)
                    {
                        _isHasUp = true;
                        HasUp = Visibility.Visible;

                    }
                    else
                    {
                        _isWork = false;
                        HasNoneUp = Visibility.Visible;
                    }
                    CheckUp = Visibility.Collapsed;
                }
                catch { }
              
                // A missing or malformed version makes a Version constructor throw, and the catch
                // then leaves every flag unchanged and returns the previous _isHasUp, false on the
                // first read; once true it is never reset.
                return _isHasUp;
            }
        }
        // 触发事件
        private void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on whichever thread ran the setter.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region 解压缩
        /// <summary>
        /// 解压缩
        /// </summary>
        /// <param name="zipFilename"></param>
        /// <param name="outPath"></param>
        private void DecompressFile(string zipFilename, string outPath)
        {
            // Only outPath itself is created; each part is written to a file named by its URI
            // without the leading slash, e.g. /bin/app.dll becomes outPath\bin/app.dll, so
            // subfolders must already exist.
            if (!Directory.Exists(outPath))
            {
                Directory.CreateDirectory(outPath);
            }

            // Package.Open reads an Open Packaging Conventions archive, and GetParts lists its
            // parts but not the content-types entry.
            using (Package package = Package.Open(zipFilename, FileMode.Open))
            {
                foreach (PackagePart part in package.GetParts())
                {
                    string outFilename = Path.Combine(outPath, part.Uri.OriginalString.Substring(1));
                    using (FileStream outFile = new FileStream(outFilename, FileMode.Create))
                    using (Stream inFile = part.GetStream())
                    {
                        CopyStream(inFile, outFile);
                    }
                }
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="outputStream"></param>
        private void CopyStream(Stream inputStream, Stream outputStream)
        {
            // The buffer is the smaller of the stream length and BUFFER_SIZE, e.g. 1500 bytes
            // gives 1500 and 10000 gives 4096; a zero-length stream gets an empty buffer and the
            // loop ends at once.
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bufferSize];

            int bytesRead = 0;
            long bytesWritten = 0;

            // Copies until Read returns 0, writing exactly the bytes each read returned.
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {

                outputStream.Write(buffer, 0, bytesRead);
                bytesWritten += bufferSize;
            }
        }
        #endregion

        #region 递归获取文件夹中的所有文件
        private List<string> GetFiles(string path)
        {
            // Lists this folder's files first, then descends into each subfolder depth-first, each
            // entry built as path + backslash + name, e.g. C:\a\x.txt before C:\a\sub\y.txt.
            List<string> pathList = ToList(Directory.GetDirectories(path));
            List<string> fileList = ToList(Directory.GetFiles(path));
            List<string> pFile = new List<string>();
            foreach (string file in fileList)
            {
                pFile.Add(path + '\\' + Path.GetFileName(file));
            }
            foreach (string pathString in pathList)
            {
                List<string> mFileList = GetFiles(pathString);
                pFile.AddRange(mFileList);
            }
            return pFile;
        }

        private List<string> ToList(string[] strs)
        {
            // Copies the array into a new list; null gives an empty list.
            List<string> temStrList = new List<string>();
            if (strs != null)
            {
                for (int i = 0; i < strs.Length; i++)
                {
                    temStrList.Add(strs[i]);
                }
            }
            return temStrList;
        }

        #endregion

        public void Dispose()
        {
            // Aborts each worker thread that was ever created, whether or not it is still running.
            if (th_updata != null)
                th_updata.Abort();
            if (th_down != null)
                th_down.Abort();
            if (th_install != null)
                th_install.Abort();
        }


     
    }

    /// <summary>
    /// Progress holder shared with the view: CurrentPro out of Total plus a status text, each set
    /// raising PropertyChanged with the property's name.
    /// </summary>
    public class CurrnetStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Total starts at 1 and CurrentPro at 0 until the check, the download or the install sets
        /// them.
        /// </summary>
        private long _currntPro, _total = 1;
        private string _status;

        public long CurrentPro
        {
            get { return _currntPro; }

            set
            {
                _currntPro = value;
                OnPropertyChanged("CurrentPro");
            }
        }

        public long Total
        {
            get { return _total; }

            set
            {
                _total = value;
                OnPropertyChanged("Total");
            }
        }

        public string Status
        {
            get { return _status; }

            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        /// 当属性值改变时发生
        public event PropertyChangedEventHandler PropertyChanged;
        // 触发事件
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
