/*
 * Runs this machine's side of a song and content sync service: it works out which video server it
 * is, then pulls songs, materials and short videos over HTTP from a host server and records each
 * result through Access.Instance. Start checks the drive layout, then starts a main thread and a
 * settings poller; the main thread validates the cloud settings, matches a local IPv4 address to a
 * server entry and queues the download, move, delete, content and web-server workers. The workers
 * share the isWork and isStop flags. isWork ends every loop. isStop is cleared only inside the
 * configured download hours, and the song and move workers skip their passes while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Net;
using System.Data.SqlClient;
using System.Data;
using System.Net.Sockets;
using Cloud.UpdateSong.Properties;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.NetworkInformation;
using System.Management;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.ServiceModel;
using Common.com;

namespace Cloud.UpdateSong
{
    /// <summary>
    /// Singleton reached through Instance. State set by Start and ReadSetting (videoServer, Point,
    /// sys_dict, the drive map) is read by every worker thread.
    /// </summary>
    public class DownLoadHelper
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static DownLoadHelper _instance = null;

        /// <summary>
        /// Main-server connection string filled by ReadIni; UpdateSetting opens its connection with
        /// it.
        /// </summary>
        private string sqlCnn = string.Empty;

        /// <summary>
        /// Port placed after the host in every download URL; set by Start.
        /// </summary>
        private int Point = 0;

        private List<MusicInfo> list = new List<MusicInfo>();

        /// <summary>
        /// True outside the download window. StartDown and MoveFile skip their passes while it is
        /// set, and StartDown also leaves its current song list when it turns true.
        /// </summary>
        private bool isStop = true;

        /// <summary>
        /// Cleared only by Stop; every worker loop tests it and exits once it is false.
        /// </summary>
        private bool isWork = true;
        /// <summary>
        /// Entry of Access.Instance.dict_server whose key matches a local IPv4 address. It stays
        /// null until ReadSetting finds one, and the workers are only queued after that.
        /// </summary>
        public VideoServer videoServer = null;
        /// <summary>
        /// Thread running ReadSetting; Stop aborts it.
        /// </summary>
        Thread thMain = null;
        /// <summary>
        /// Source of the "song" resource, whose lines of the form X|Y fill driverDict.
        /// </summary>
        ResourceManager rm = new ResourceManager("Cloud.UpdateSong.Properties.Resources", typeof(Cloud.UpdateSong.Properties.Resources).Assembly);
        /// <summary>
        /// Upper-case drive letter to upper-case replacement letter, used by StartDown when a
        /// stored path has to move to another drive.
        /// </summary>
        private Dictionary<string, string> driverDict = new Dictionary<string, string>();
        /// <summary>
        /// Set by CheckServerType when drive E is missing or under 2.7 units of TotalSize/1024^4,
        /// while drive F exists and is at least that large.
        /// </summary>
        private bool isChangeServer = false;
        /// <summary>
        /// Latest non-empty settings dictionary fetched by readserveros; SendUDP reads the relay IP
        /// from it.
        /// </summary>
        private Dictionary<string, string> sys_dict = new Dictionary<string, string>();
        /// <summary>
        /// Private so that Instance is the only way to obtain the object.
        /// </summary>
        DownLoadHelper()
        {

        }

        public static DownLoadHelper Instance
        {
            get
            {
                // No lock is taken, so the first read should happen before several threads use
                // Instance.
                if (_instance == null)
                {
                    _instance = new DownLoadHelper(); ;
                }
                return _instance;
            }
        }
        /// <summary> 
        /// 启动下载服务
        /// </summary>
        /// <param name="point"></param>

        public void Start(int point)
        {
            // Point must be set before the workers build URLs with it, and CheckServerType runs
            // synchronously so driverDict and isChangeServer are ready before StartDown can read
            // them.
            Point = point;
            CheckServerType();
            thMain = new Thread(ReadSetting);
            thMain.Start();
            // The settings and OS-report poller runs on the pool, independent of whether
            // ReadSetting succeeds.
            ThreadPool.QueueUserWorkItem(readserveros);
        }
        /// <summary>
        /// 停止下载服务
        /// </summary>
        public void Stop()
        {
            // Clearing isWork ends every sleep loop within about a second. Setting isStop makes
            // StartDown break out of its song list after the current item. Abort then raises
            // ThreadAbortException in the ReadSetting thread.
            try
            {
                isWork = false;
                isStop = true;
                if (thMain != null)
                {
                    thMain.Abort();
                }
                // Errors from Abort or from stopping the service are swallowed so the final log
                // line is always written.
                wcf.Stop();
            }
            catch (Exception)
            {
            }
            ClassLog.Log("下载服务已停止");
        }

        /// <summary>
        /// Service host started by ReadSetting only after this server is identified, and stopped by
        /// Stop.
        /// </summary>
        private WcfService wcf = new WcfService();
        /// <summary>
        /// 检查服务器上的驱动器字母与数据库中的字母是否对应
        /// </summary>
        private void CheckServerType()
        {
            // Any exception, including a resource line without a '|' (the [1] index then throws),
            // ends the check silently. isChangeServer keeps the value it had when the exception
            // was thrown.
            try
            {
               
                // Each non-empty line of the "song" resource is split on '|'; the first field is
                // the key and the second the value, both upper-cased.
                string[] listDri = rm.GetString("song").Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string _item in listDri)
                {
                    var _temparr = _item.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    driverDict[_temparr[0].ToUpper()] = _temparr[1].ToUpper();
                }
                if (Directory.Exists("E:\\"))
                {
                    DriveInfo info = new DriveInfo("E:\\");
                    // TotalSize is divided as long integers down to whole GiB, so fractions are
                    // dropped before the double division. A drive of 2,199,023,255,552 bytes gives
                    // 2048, then 2.0, which is below 2.7.
                    double dsize = info.TotalSize / 1024 / 1024 / 1024;
                    dsize = dsize / 1024;
                    if (dsize < 2.7)
                    {
                        isChangeServer = true;
                    }
                }
                else
                {
                    isChangeServer = true;
                }
                // The flag survives only when F is present and its TotalSize reaches the 2.7
                // threshold, computed the same way as for E.
                if (isChangeServer)
                {
                    if (Directory.Exists("F:\\"))
                    {
                        DriveInfo info = new DriveInfo("F:\\");
                        double dsize = info.TotalSize / 1024 / 1024 / 1024;
                        dsize = dsize / 1024;
                        if (dsize < 2.7)
                        {
                            isChangeServer = false;
                        }
                    }
                    else
                    {
                        isChangeServer = false;
                    }
                }
                if (isChangeServer)
                {
                    ClassLog.Log("该服务器星途盘不是从E盘开始的");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Ticks once a second. The settings dictionary is refreshed whenever times is a multiple
        /// of 60. The ERP version and OS report first run after 60 ticks, then every 86,400 ticks,
        /// or every 1,800 ticks after a failed step.
        /// </summary>
        private void readserveros(object obj)
        {
            int times = -1;
            int maxtimes = 60;
            while (isWork)
            {
                times++;
                Thread.Sleep(1000);
                // The operator order makes this (times % 60) * 60 == 0, which holds exactly when
                // times is a multiple of 60. The first tick raises times from -1 to 0, so the
                // settings are fetched at once.
                if (times % 60 * 60 == 0 || times == -1)
                {
                    try
                    {
                        Dictionary<string, string> dict = Access.Instance.GetSystemSettingInfo();
                        if (dict != null && dict.Count > 0)
                        {
                            // An empty or null result leaves the previous dictionary in place, so
                            // SendUDP keeps its last known relay address.
                            sys_dict = dict;
                        }
                    }
                    catch
                    { }

                }
                if (times >= maxtimes)
                {
                    times = 0;
                    // The daily interval is set first; each failure path below shortens it to 30
                    // minutes.
                    maxtimes = 60 * 60 * 24;
                    try
                    {
                        // An empty string means the ErpServer section lacks an IP or user name;
                        // the retry then comes 30 minutes later.
                        string erpcnn = GetConnectionServer("ErpServer", "thundererp");
                        if (string.IsNullOrEmpty(erpcnn))
                        {
                            maxtimes = 60 * 30;
                            continue;
                        }
                        string erpver = GetErpVersion(erpcnn);
                        if (string.IsNullOrEmpty(erpver))
                        {
                            maxtimes = 60 * 30;
                            continue;
                        }


                        OperatingSystem osInfo = Environment.OSVersion;
                        string addressWidth = "";
                        try
                        {
                            ConnectionOptions oConn = new ConnectionOptions();
                            ManagementScope oMs = new ManagementScope("\\\\localhost", oConn);
                            ObjectQuery oQuery = new ObjectQuery("select AddressWidth from Win32_Processor");
                            //EXECUTE QUERY
                            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                            foreach (ManagementObject oReturn in oSearcher.Get())
                            {
                                // With several processors the value of the last one returned wins.
                                // If the query fails, an empty width is sent.
                                addressWidth = oReturn["AddressWidth"].ToString();
                            }
                        }
                        catch { }

                        // Short-circuit: UpdateServerOs runs only when the version row was
                        // written. The version goes into the main database through sqlCnn, not
                        // into the ERP database. If videoServer is still null here, the exception
                        // is caught and the daily interval set above stays in force.
                        if (UpdateSetting("erpversion", erpver) <= 0 || (Access.Instance.UpdateServerOs(videoServer.VideoIP, osInfo.Version.ToString(), (int)(osInfo.Platform), addressWidth) == 0))
                        {
                            maxtimes = 60 * 30;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// 读取配置文件返回数据库连接字符串
        /// </summary>
        /// <returns></returns>
        private string GetConnectionServer(string type, string database)
        {
            // Reads the ini file's [type] section. Both the IP and the user name must be
            // non-empty, while the password may be empty; otherwise the result is an empty string.
            string sqlStr = string.Empty;
            IniFile ini = new IniFile("C:\\thunder\\thunder.ini");
            string ip_address = string.Empty;
            string userid = string.Empty;
            string password = string.Empty;

            ip_address = ini.ReadString(type, "DataBaseServerIp", "");
            userid = ini.ReadString(type, "UserName", "");
            password = ini.ReadString(type, "Password", "");
            if (!string.IsNullOrEmpty(ip_address) && !string.IsNullOrEmpty(userid))
            {
                sqlStr = "Data Source=" + ip_address + " ;Initial Catalog=" + database + " ; User ID=" + userid + ";PassWord=" + password + ";";
            }
            return sqlStr;
        }
        /// <summary>
        /// 读取业务信息
        /// </summary>
        public void ReadIni()
        {

            // ReadSetting reports an error and returns when Access.Instance.ConnectionString is
            // empty, and this is where that string is filled from the MainServer section.
            sqlCnn = GetConnectionServer("MainServer", "karaok");
            Access.Instance.ConnectionString = sqlCnn;
        }

        /// <summary>
        /// 配置配置信息
        /// </summary>
        private void ReadSetting()
        {
            // Caps the pool at 20 worker threads and lets the HTTP downloads open up to 512
            // connections per host.
            ThreadPool.SetMaxThreads(20, 100); System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            if (string.IsNullOrEmpty(Access.Instance.ConnectionString))
            {
                IsError = true;
                if (DownEventArgs != null)
                {
                    DownEventArgs(this, new ErrorMsg { Error = "当前服务器可能不是视频服务器", Type = 0 });
                }
                return;
            }
            // Reloads the cloud settings up to 10 times, 2 seconds apart, so about 20 seconds pass
            // before the settings are reported as invalid.
            bool checkSetting = false;
            int _t = 0;
            while (_t < 10)
            {
                _t++;
                Thread.Sleep(2000);
                Access.Instance.ReadSetting();
                if (!Access.Instance.ChectSetting())
                {
                    checkSetting = false;
                }
                else
                {
                    checkSetting = true;
                    break;
                }
            }
            if (!checkSetting)
            {
                IsError = true;
                if (DownEventArgs != null)
                {
                    DownEventArgs(this, new ErrorMsg { Error = "云端设置信息可能不正常请手动配置云端启动向导", Type = 0 });
                }
                return;
            }
            if (Access.Instance.dict_server == null || Access.Instance.dict_server.Keys.Count <= 0)
            {
                IsError = true;
                if (DownEventArgs != null)
                {
                    DownEventArgs(this, new ErrorMsg { Error = "无法获取到视频服务器列表", Type = 0 });
                }
                return;
            }

            //读取当前服务器的Ip 地址
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            // Every IPv4 unicast address is compared with the keys of dict_server. The break
            // leaves only the address loop, so a match on a later adapter replaces an earlier one.
            foreach (NetworkInterface adapter in adapters)
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                UnicastIPAddressInformationCollection ips = properties.UnicastAddresses;
                if (ips.Count > 0)
                {
                    foreach (UnicastIPAddressInformation item in ips)
                    {
                        if (item.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ClassLog.Log(item.Address.ToString());
                            if (Access.Instance.dict_server.ContainsKey(item.Address.ToString()))
                            {
                                videoServer = Access.Instance.dict_server[item.Address.ToString()];
                                break;
                            }
                        }
                    }
                }
            }
            //判断服务器是否是本地服务器
            if (videoServer == null)
            {
                IsError = true;
                if (DownEventArgs != null)
                {
                    DownEventArgs(this, new ErrorMsg { Error = "当前服务器不是视频服务器", Type = 0 });
                }
                return;
            }

            // Only currentTime, start_Time and end_Time feed the window loop below; ThreadMinute
            // refreshes them by reference.
            string mainSourceIp = Access.Instance.HostIp;
            int start_Time = Access.Instance.StartTime;
            int end_Time = Access.Instance.EndTime;
            string localfile = Access.Instance.MainPath;
            int currentTime = DateTime.Now.Hour;
            if (DownEventArgs != null)
            {
                DownEventArgs(this, new ErrorMsg { Error = "服务正常运行", Type = 1 });
            }
            // IsError is cleared and the Type 1 event raised only here, after the settings, the
            // server list and this server's entry have all been found.
            IsError = false;
            wcf.Start();
            // The five workers are queued only after videoServer is known, because each of them
            // dereferences it.
            ThreadPool.QueueUserWorkItem(DownContent);
            ThreadPool.QueueUserWorkItem(DeleteMedia);
            ThreadPool.QueueUserWorkItem(StartDown);
            ThreadPool.QueueUserWorkItem(MoveFile);
            ThreadPool.QueueUserWorkItem(StartIIS);
            while (isWork)
            {
                GC.Collect();
                // The window is [start, end) within one day, or, when start >= end, it wraps past
                // midnight. With start 22 and end 6, hour 23 and hour 3 are inside and hour 10 is
                // outside. Equal values such as 8 and 8 make every hour inside.
                while (isWork && ((currentTime >= start_Time && currentTime < end_Time) || ((currentTime >= start_Time && currentTime < 24 || (currentTime >= 0 && currentTime < end_Time)) && start_Time >= end_Time)))
                {
                    //有效下载时间
                    isStop = false;
                    ThreadMinute(ref  currentTime, ref  start_Time, ref  end_Time);
                }
                // Outside the window, isStop pauses the song and move workers, and the loop
                // rechecks about once a minute through ThreadMinute.
                isStop = true;
                ThreadMinute(ref  currentTime, ref  start_Time, ref  end_Time);
                ClassLog.Log("当前不是下载时间");
            }
        }
        /// <summary>
        /// 启动IIS 发布资料库文件服务
        /// </summary>
        /// <param name="obj"></param>
        private void StartIIS(object obj)
        {

            // times starts at 240 so the first check that sees the process already running reloads
            // it at once. After that a reload happens every 241 checks, about 80 minutes at one
            // check per 20 seconds.
            int times = 240;
            string exepath = Path.Combine("c:\\thunder\\cloudlibrary\\", "nginx.exe");
            string cmdpath = "c:\\thunder\\cloudlibrary";
            string cloudenginepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudEngine.exe");
            // Starting copytimes above 20 makes the first process check run after one second
            // instead of twenty.
            int copytimes = 50;
            while (isWork)
            {
                Thread.Sleep(1000);
                copytimes++;
                if (copytimes >= 20)
                {
                    copytimes = 0;
                    times++;

                    try
                    {
                        Process[] pvcPro = Process.GetProcessesByName("nginx"); //此处为程序的名称
                        // When no process with that name exists, the executable is started with
                        // the argument "start", but only if the file is present.
                        if (pvcPro.Length == 0)
                        {
                            if (File.Exists(exepath))
                            {
                                Process.Start(exepath, "start");
                            }
                        }
                        else
                        {
                            if (times > 240)
                            {
                                times = 0;
                                // The batch file runs and is waited for before the running process
                                // is told to reload its configuration.
                                ExecCmd(cmdpath, "reload");
                                Process.Start(exepath, " -s reload");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLog.Log("StartIIS()" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        private void SaveFile(string path, string content)
        {
            // Writes content from the start of the file at path, creating the file when it is
            // absent; any exception is swallowed.
            try
            {
                using (Stream fs = File.Open(path, FileMode.OpenOrCreate))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(content);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 执行cmd命令
        /// </summary>
        /// <param name="path"></param>
        /// <param name="args"></param>
        private void ExecCmd(string path, string args)
        {
            try
            {
                // Runs "<path>\<args>.bat" with args also passed as its argument and path as the
                // working directory. ExecCmd(cmdpath, "reload") runs reload.bat.
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(path, string.Format("{0}.bat", args)));
                info.WorkingDirectory = path;
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.Arguments = args;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                // Blocks the caller until the batch file exits; a missing file or a start failure
                // is swallowed.
                Process.Start(info).WaitForExit();
            }
            catch
            { }
        }
        /// <summary>
        /// 删除不可用的视频文件
        /// </summary>
        /// <param name="obj"></param>
        private void DeleteMedia(object obj)
        {
            // The window hours are reread on each outer pass. While the hour read at that moment
            // is inside the window, DeleteMedia runs and about 601 seconds pass before the next
            // check; outside the window the worker waits the same 601 seconds before rereading.
            while (isWork)
            {
                int start_Time = Access.Instance.StartTime;
                int end_Time = Access.Instance.EndTime;
                int currentTime = DateTime.Now.Hour;
                int copytimes = 0;
                while (isWork && ((currentTime >= start_Time && currentTime < end_Time) || ((currentTime >= start_Time && currentTime < 24 || (currentTime >= 0 && currentTime < end_Time)) && start_Time >= end_Time)))
                {
                    DeleteMedia();

                    while (isWork)
                    {
                        Thread.Sleep(1000);
                        copytimes++;
                        if (copytimes > 600)
                        {
                            break;
                        }
                    }

                    // Reset so the next wait again counts to 601 seconds from zero.
                    copytimes = 0;
                }
                while (isWork)
                {
                    Thread.Sleep(1000);
                    copytimes++;
                    if (copytimes > 600)
                    {
                        break;
                    }
                }
            }


        }
        /// <summary>
        /// 更新配置的网络时间段
        /// </summary>
        private void ThreadMinute(ref int currentTime, ref int startTime, ref int endTime)
        {
            // Updates the caller's hour and window through the ref parameters, so the loop
            // conditions in ReadSetting see fresh values.
            currentTime = DateTime.Now.Hour;
            Access.Instance.GetSetting();
            startTime = Access.Instance.StartTime;
            endTime = Access.Instance.EndTime;
            int t = 0;

            // Waits about 61 seconds, one second per tick, and returns early once isWork is false.
            while (isWork)
            {
                Thread.Sleep(1000);
                t++;
                if (t > 60)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 开始下载
        /// </summary>
        private void StartDown(object obj)
        {
            // Each 30 ticks, while inside the window, fetches this server's pending songs and
            // downloads them one by one.
            int times = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                times++;
                if (times >= 30)
                {
                    times = 0;
                    if (!isStop)
                    {
                        GC.Collect();

                        // This local list hides the field of the same name; only this result is
                        // used here.
                        List<MusicInfo> list = Access.Instance.GetCanDownMusic(videoServer.VideoIP);
                        if (list.Count == 0)
                        {
                            ClassLog.Log("当前无歌曲下载信息");
                        }

                        foreach (var item in list)
                        {
                            // Leaving the download window or a Stop call ends the pass after the
                            // current song.
                            if (isStop)
                            {
                                break;
                            }
                            string savepath = item.savepath;
                            if (string.IsNullOrEmpty(savepath))
                            {
                                continue;
                            }
                            // Drive letter of the stored path. With driverDict mapping E to F and
                            // the conditions below met, "E:\songs\1234567.mpg" becomes
                            // "F:\songs\1234567.mpg".
                            string jsp1 = savepath.Substring(0, 1).ToUpper();

                            // The letter is swapped only for songs flagged Ischangedriver on a
                            // server where isChangeServer is set, and only when jsp1 is a key of
                            // driverDict.
                            if ((isChangeServer == true && item.Ischangedriver && driverDict.ContainsKey(jsp1)))//视频服务器盘符变化过
                            {
                                //替换对应的歌曲盘符信息 
                                savepath = driverDict[jsp1] + savepath.Substring(1);
                            }
                            ClassLog.Log("正在下载:" + savepath);

                            string path = string.Format("http://{0}:{1}/{2}", Access.Instance.HostIp, Point, item.SongNumber);
                            long filelength = FileDownloader.GetFileLength(path);
                            // A zero length is only logged; the download is still attempted.
                            if (filelength == 0)
                            {
                                ClassLog.Log("文件" + savepath + "可能不存在");
                            }
                            string tempanfile = string.Empty;
                            try
                            {
                                // Everything before the last backslash; a path without a backslash
                                // makes Substring throw, and the catch below logs it.
                                string disk_info = savepath.Substring(0, savepath.LastIndexOf("\\"));
                                if (!Directory.Exists(disk_info))
                                {
                                    Directory.CreateDirectory(disk_info);
                                }
                                DriveInfo info = new DriveInfo(disk_info);
                                long freeSpace = info.TotalFreeSpace;
                                // The free space reported is taken before the download, not after.
                                Access.Instance.UpdateDirveInfo(videoServer.VideoIP, info.Name, freeSpace.ToString());
                                // Items with isreplace 0 are skipped when the file does not fit;
                                // the next check applies the same test to every item.
                                if (item.isreplace == 0 && freeSpace < filelength)
                                {
                                    ClassLog.Log(disk_info + "  目录空间不足 请等待再次自动分配目录");
                                    continue;
                                }
                                FileInfo saveFilePath = new FileInfo(savepath);
                                string ffmpegResult = string.Empty;
                                bool isBackup = false;
                                if (freeSpace - filelength < 0)
                                {
                                    ClassLog.Log(disk_info + "    目录空间不足");
                                    continue;
                                }
                                //删除或备份源文件
                                if (saveFilePath.Exists)
                                {
                                    isBackup = true;
                                    string ext = Path.GetExtension(savepath);
                                    // An existing file is kept until the new copy arrives. The new
                                    // copy is written to a name with the hour, minute and second
                                    // before the extension; at 14:05:09, "1234567.mpg" becomes
                                    // "1234567140509.mpg".
                                    tempanfile = savepath.Replace(ext, DateTime.Now.ToString("HHmmss") + ext);
                                    if (File.GetAttributes(savepath).ToString().IndexOf("ReadOnly") != -1)
                                    {
                                        File.SetAttributes(savepath, FileAttributes.Normal);
                                    }
                                }
                                else
                                {
                                    tempanfile =savepath;
                                    string ext = Path.GetExtension(savepath);
                                    string filename = Path.GetFileNameWithoutExtension(savepath);
                                    // When the target is absent, the read-only flag is cleared on
                                    // every file in the folder that shares the base name, whatever
                                    // its extension.
                                    string[] files = Directory.GetFiles(Path.GetDirectoryName(savepath),  filename + ".*");
                                    foreach (var item1 in files)
                                    {
                                        ClassLog.Log(item1 + "文件删除");
                                        if (File.GetAttributes(item1).ToString().IndexOf("ReadOnly") != -1)
                                        {
                                            File.SetAttributes(item1, FileAttributes.Normal);
                                        }

                                    }
                                }

                                FileDownloader.DownFile(path, tempanfile);
                                if (isBackup)
                                {
                                    File.Delete(savepath);
                                    // The old file is replaced only after DownFile returns, so an
                                    // exception during the download leaves the original in place.
                                    File.Move(tempanfile, savepath);
                                }

                                item.savepath = savepath;


                                Access.Instance.UpdateDownInfo(item.MusicId, item.SongNumber, item.savepath);
                                Access.Instance.AddDownLog(item.MusicId, item.SongNumber, videoServer.VideoIP);//更新下载成功记录
                                Dictionary<string, string> dictLog = Access.Instance.GetDownAddLog(item.MusicId);

                                // The song is imported only when every server of this group has a
                                // download log entry. In a group of A and B, A's download alone
                                // imports nothing; B's finished download then triggers ImportMusic
                                // and the UDP notice.
                                bool allServerHaveFile = true;
                                foreach (string itemip in Access.Instance.dict_server.Keys)
                                {
                                    if (Access.Instance.dict_server[itemip].GroupId == videoServer.GroupId && !dictLog.ContainsKey(itemip))
                                    {
                                        allServerHaveFile = false;
                                    }
                                }
                                if (allServerHaveFile)
                                {
                                    Access.Instance.ImportMusic(item.MusicId, item.SongNumber, videoServer, item.savepath);
                                    SendUDP(item.SongNumber);
                                }
                                if (!string.IsNullOrEmpty(ffmpegResult))
                                {
                                    File.Delete(ffmpegResult);
                                }
                                ClassLog.Log("文件:" + savepath + "添加成功");
                            }
                            catch (Exception ex)
                            {
                                ClassLog.Log(ex.Message);
                            }
                            try
                            {
                                // Removes a leftover timestamped copy: a base name of exactly 13
                                // digits, such as 1234567140509 from a 7-digit number plus HHmmss,
                                // is deleted if the file still exists.
                                string filename = Path.GetFileName(tempanfile);
                                // An empty tempanfile or a name without a dot makes Substring
                                // throw; the catch logs it.
                                filename = filename.Substring(0, filename.LastIndexOf("."));
                                long fileId = 0;
                                if (filename.Length == 13 && long.TryParse(filename, out fileId))
                                {
                                    if (System.IO.File.Exists(tempanfile))
                                    {
                                        if (System.IO.File.GetAttributes(tempanfile).ToString().IndexOf("ReadOnly") != -1)
                                        {
                                            System.IO.File.SetAttributes(tempanfile, FileAttributes.Normal);
                                        }
                                        System.IO.File.Delete(tempanfile);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ClassLog.Log(ex.Message);
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// 下载安装的资料
        /// </summary>
        private void DownMaterial()
        {
            // Unlike StartDown, a missing target folder or isStop ends the whole pass rather than
            // only skipping the item.
            List<MaterialInfo> list = Access.Instance.GetCanDownMaterial(videoServer.VideoIP);
            if (list.Count == 0)
            {
                ClassLog.Log("当前无资料下载信息");
            }
            foreach (var item in list)
            {
                if (isStop)
                {
                    return;
                }
                string path = string.Format("http://{0}:{1}/{2}", Access.Instance.HostIp, Point, item.FileName);
                long filelength = FileDownloader.GetFileLength(path);
                // A zero-length answer from the host skips the item without a log line.
                if (filelength == 0)
                {
                    continue;
                }
                try
                {
                    string storeDisk = item.SavePath.Substring(0, item.SavePath.LastIndexOf("\\"));
                    if (!Directory.Exists(storeDisk))
                    {
                        return;
                    }
                    DriveInfo info = new DriveInfo(storeDisk);
                    long freeSpace = info.TotalFreeSpace;
                    if (filelength > freeSpace)
                    {
                        ClassLog.Log(item.SavePath + "对应的硬盘空间不足");
                        continue;
                    }

                    string tempanfile = item.SavePath;
                    if (File.Exists(item.SavePath))
                    {
                        string ext = Path.GetExtension(tempanfile);
                        // An existing file is replaced through a copy whose name ends in a
                        // 14-digit yyyyMMddHHmmss stamp, for example "D:\m\a" plus the stamp plus
                        // ".zip".
                        tempanfile = item.SavePath.Replace(ext, "") + DateTime.Now.ToString("yyyyMMddHHmmss") + ext;
                    }
                    ClassLog.Log("正在下载:" + item.SavePath);
                    FileDownloader.DownFile(path, tempanfile);
                    //保存源文件
                    if (File.Exists(item.SavePath) && item.SavePath.ToLower() != tempanfile.ToLower())
                    {
                        if (File.GetAttributes(item.SavePath).ToString().IndexOf("ReadOnly") != -1)
                        {
                            File.SetAttributes(item.SavePath, FileAttributes.Normal);
                        }
                        File.Delete(item.SavePath);
                        File.Move(tempanfile, item.SavePath);
 
                    }
                   
                    // FileType 1 marks an archive: it is extracted into the folder that holds it
                    // and then deleted, so only the extracted files remain.
                    if (item.FileType == 1)
                    {
                        ZipPack zip2 = new ZipPack();
                        zip2.ServerDir = storeDisk+"\\";
                        zip2.UnZipFile(item.SavePath);
                        File.Delete(item.SavePath);
                    }
                    Access.Instance.ImportMaterialLog(item, videoServer.VideoIP);
                    ClassLog.Log("文件:" + item.SavePath + "添加成功");
                }
                catch (Exception ex)
                {
                    ClassLog.Log(ex.Message);
                }
            }
        }


        /// <summary>
        /// 删除无效的视频文件，只删除数据已被删除的文件
        /// </summary>
        private void DeleteMedia()
        {
            // Each row's FilePath holds one or more paths separated by semicolons, such as
            // "E:\a.mpg;F:\b.mpg"; empty values are skipped.
            List<string> list = new List<string>();
            DataTable dt = Access.Instance.GetDeleteMusic(videoServer.GroupId);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows)
                {
                    string filePath = item["FilePath"].ToString();
                    if (string.IsNullOrEmpty(filePath))
                    {
                        continue;
                    }
                    string[] fileInfr = filePath.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var itempath in fileInfr)
                    {
                        // Failures are caught per path, so one locked or missing file does not
                        // stop the rest from being deleted.
                        try
                        {
                            if (File.Exists(itempath))
                            {
                                if (File.GetAttributes(itempath).ToString().IndexOf("ReadOnly") != -1)
                                {
                                    File.SetAttributes(itempath, FileAttributes.Normal);
                                }
                                File.Delete(itempath);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        ///给文件夹添加权限
        /// </summary>
        /// <param name="FileName">文件夹的绝对路径</param>
        /// <param name="Account">要添加权限的帐户</param>
        /// <param name="UserRights">权限的类型</param>
        private void AddDirectorySecurity(string FileName, string Account, string UserRights)
        {
            // Each letter in UserRights adds one flag: R for Read, C for ChangePermissions, F for
            // FullControl, W for Write. "RW" gives Read | Write.
            FileSystemRights Rights = new FileSystemRights();
            //先判断传进来的权限参数是属于那一种类型，然后将该类型赋给Rights
            if (UserRights.IndexOf("R") >= 0)
            {
                Rights |= FileSystemRights.Read;
            }
            if (UserRights.IndexOf("C") >= 0)
            {
                Rights |= FileSystemRights.ChangePermissions;
            }
            if (UserRights.IndexOf("F") >= 0)
            {
                Rights |= FileSystemRights.FullControl;
            }
            if (UserRights.IndexOf("W") >= 0)
            {
                Rights |= FileSystemRights.Write;
            }
            //定义一个目录的 Directorysecurity 对象。 
            DirectoryInfo di = new DirectoryInfo(FileName);
            //申明需要建立的安全规则
            bool isExist;
            DirectorySecurity ds = di.GetAccessControl();
            InheritanceFlags Ifg = new InheritanceFlags();
            // Container and object inheritance make the rule apply to subfolders and files below
            // FileName.
            Ifg = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            FileSystemAccessRule rule = new FileSystemAccessRule(Account, Rights, Ifg, PropagationFlags.None, AccessControlType.Allow);
            // Add merges the rule with any existing allow rule for the same account instead of
            // replacing that rule.
            ds.ModifyAccessRule(AccessControlModification.Add, rule, out isExist);
            di.SetAccessControl(ds);
        }

        /// <summary>
        /// ///检查目录login用户权限是否已加入 system用户完全控制
        /// </summary>
        /// <param name="filePath">目录存储对象</param>
        /// <param name="Account">检查的帐户参数</param>
        /// <param name="UserRights">检查的权限类型</param>
        /// <returns>规则是否已经存在</returns>
        private bool IsExistsRules(string filePath, string Account, string UserRights)
        {
            // Builds the same flag set as AddDirectorySecurity from the letters in UserRights.
            bool isExists = false;
            FileSystemRights Rights = new FileSystemRights();//建立File System 权限变量

            if (UserRights.IndexOf("R") >= 0)
                Rights |= FileSystemRights.Read;
            if (UserRights.IndexOf("C") >= 0)
                Rights |= FileSystemRights.ChangePermissions;
            if (UserRights.IndexOf("F") >= 0)
                Rights |= FileSystemRights.FullControl;
            if (UserRights.IndexOf("W") >= 0)
                Rights |= FileSystemRights.Write;
            //先获取文件的全部权限 
            DirectorySecurity dSecurity = Directory.GetAccessControl(filePath, System.Security.AccessControl.AccessControlSections.All);
            //获取具体的使用权切片（ACL是由指定Windows组织使用权的切片组成的，常用切片有：查看，修改，运行，更改） 
            AuthorizationRuleCollection rules = dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            // Explicit and inherited rules are both scanned. The first rule for the account
            // (compared case-insensitively) that includes any Read bit decides the result: true
            // only when its rights print the same as the requested set.
            foreach (FileSystemAccessRule IndividualRule in rules)
            {
                //判断文件夹所有者帐户权限的包括值 
                if (IndividualRule.IdentityReference.Value.ToLower() == Account.ToLower() && ((IndividualRule.FileSystemRights & FileSystemRights.Read) != 0))
                {
                    if (IndividualRule.FileSystemRights.ToString() != Rights.ToString())
                    {
                        break;
                    }
                    else
                    {
                        isExists = true;
                        break;
                    }
                }
            }
            return isExists;
        }
        /// <summary>
        /// 读取ERP版本信息
        /// </summary>
        /// <returns></returns>
        private string GetErpVersion(string erpcnn)
        {
            // The adapter opens its own connection from erpcnn. Query errors propagate to
            // readserveros, whose catch keeps the daily interval. An empty string means there is
            // no version row.
            using (SqlConnection conn = new SqlConnection(erpcnn))
            {
                SqlDataAdapter sda = new SqlDataAdapter("select * from systemsettinginfo where settinginfo_name = 'version'", erpcnn);
                DataTable dt = new DataTable();
                sda.Fill(dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return dt.Rows[0]["SettingInfo_Value"].ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// 修改ERP 系统设置的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private int UpdateSetting(string key, string value)
        {
            using (SqlConnection conn = new SqlConnection(sqlCnn))
            {
                // Updates the row named @key, or inserts one with the next id after the largest
                // existing SettingInfo_Id. The INSERT supplies three values in column order: id,
                // name, value.
                SqlCommand cmd = new SqlCommand(" if exists(select * from SystemSettingInfo where SettingInfo_Name=@key) begin update SystemSettingInfo set SettingInfo_Value=@value where SettingInfo_Name=@key end ELSE begin  declare @id int; select @id = MAX(SettingInfo_Id)+1 from SystemSettingInfo; INSERT INTO SystemSettingInfo values(@id,@key,@value) end", conn);
                cmd.Parameters.Add(new SqlParameter("@key", key));
                cmd.Parameters.Add(new SqlParameter("@value", value));
                conn.Open();
                // Returns the number of affected rows; readserveros treats 0 or less as a failure
                // and retries in 30 minutes.
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 移动歌曲
        /// 重点机型移动到轻点机型
        /// </summary>
        /// <param name="obj"></param>
        private void MoveFile(object obj)
        {
            // Every 60 ticks, inside the window and only for the one server model string checked
            // below, copies pending songs from another server onto this one.
            int times = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                times++;
                if (times >= 60)
                {
                    times = 0;
                    if (!isStop)
                    {
                        if (Access.Instance.ServerModel != "主从组")
                        {
                            continue;
                        }
                        DataTable dt = Access.Instance.GetCanMoveInfo(videoServer);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            ClassLog.Log(string.Format("ip:{0}ismain:{1}", videoServer.VideoIP, videoServer.IsMain));
                            foreach (DataRow item in dt.Rows)
                            {
                                if (!isWork)
                                {
                                    break;
                                }
                                try
                                {
                                    int mid = Convert.ToInt32(item["mid"].ToString());
                                    string no = item["no"].ToString();
                                    string name = item["name"].ToString();
                                    string filepath = item["filepath"].ToString();
                                    string savepath = item["savepath"].ToString();
                                    //选取同参数为分组的内容
                                    List<VideoServer> listServer = new List<VideoServer>();
                                    int vedioGroupid = string.IsNullOrEmpty(item["groupid"].ToString()) ? 0 : Convert.ToInt32(item["groupid"]);
                                    foreach (var itemip in Access.Instance.dict_server.Keys)
                                    {
                                        VideoServer server = Access.Instance.dict_server[itemip];
                                        // A server with IsMain 0 fetches from any server with
                                        // IsMain 1. A server with IsMain 1 fetches from servers
                                        // whose GroupId equals the row's groupid, with 0 used when
                                        // that column is empty.
                                        if (((videoServer.IsMain == 0 && server.IsMain == 1) || (videoServer.IsMain ==1 && server.GroupId == vedioGroupid)))
                                        {
                                            listServer.Add(server);
                                        }
                                    }
                                    //在中心服务器选取可下载的服务器

                                    Random ra = new Random(DateTime.Now.Millisecond);
                                    // When no candidate exists, Next(0) returns 0 and the index
                                    // throws; the catch logs it and the loop moves to the next
                                    // row.
                                    int randomindex = ra.Next(listServer.Count);
                                    string ip = listServer[randomindex].VideoIP;
                                    string path = string.Format("http://{0}:{1}/{2}", ip, Point, filepath.Replace(":", "").Replace("\\", "/"));
                                    var filelength = FileDownloader.GetFileLength(path);

                                    string disk_info = savepath.Substring(0, savepath.LastIndexOf("\\"));
                                    if (!Directory.Exists(disk_info))
                                    {
                                        Directory.CreateDirectory(disk_info);
                                    }
                                    DriveInfo info = new DriveInfo(disk_info);
                                    long freeSpace = info.TotalFreeSpace;
                                    // The L suffix makes the last multiplication long, giving
                                    // 10,737,418,240 bytes; the drive needs at least that much
                                    // free before any move.
                                    if (freeSpace < 10 * 1024 * 1024 * 1024L) //10G
                                    {
                                        ClassLog.Log(disk_info + "    目录剩余空间小于10G  无法再添加 请修改添加歌曲目录");
                                        continue;
                                    }
                                    string tempanfile = savepath;
                                    FileInfo saveFilePath = new FileInfo(tempanfile);
                                    string ffmpegResult = string.Empty;
                                    bool isBackup = false;
                                    if (saveFilePath.Exists)
                                    {
                                        // For an existing target, the old and new files must fit
                                        // together, because the old file stays until the new copy
                                        // is renamed over it.
                                        if (freeSpace - saveFilePath.Length - filelength < 0)
                                        {
                                            ClassLog.Log(disk_info + "    目录空间不足");
                                            continue;
                                        }
                                        else
                                        {
                                            isBackup = true;
                                            string ext = Path.GetExtension(tempanfile);
                                            tempanfile = tempanfile.Replace(ext, DateTime.Now.ToString("HHmmss") + ext);
                                            if (File.GetAttributes(savepath).ToString().IndexOf("ReadOnly") != -1)
                                            {
                                                File.SetAttributes(savepath, FileAttributes.Normal);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (filelength > freeSpace)
                                        {
                                            ClassLog.Log(disk_info + "    目录空间不足");
                                            continue;
                                        }
                                    }
                                    ClassLog.Log("正在移动文件" + savepath);
                                    FileDownloader.DownFile(path, tempanfile);
                                    // The recorded free space is the pre-download value minus the
                                    // source length, not a new reading of the drive.
                                    Access.Instance.UpdateDirveInfo(videoServer.VideoIP, info.Name, (freeSpace - filelength).ToString());

                                    if (isBackup)
                                    {
                                        File.Delete(savepath);
                                        File.Move(tempanfile, savepath);

                                    }
                                    Access.Instance.AddMoveLog(mid, no, videoServer.VideoIP);//更新下载成功记录
                                    Dictionary<string, string> dictLog = Access.Instance.GetMoveLog(mid);

                                    // The same group completeness test as for downloads, applied
                                    // to the move log: ImportMoveMusic and the UDP notice follow
                                    // only once every server of this group has logged the song.
                                    bool allServerHaveFile = true;
                                    foreach (string itemip in Access.Instance.dict_server.Keys)
                                    {
                                        if (Access.Instance.dict_server[itemip].GroupId == videoServer.GroupId && !dictLog.ContainsKey(itemip))
                                        {
                                            allServerHaveFile = false;
                                        }
                                    }
                                    if (allServerHaveFile)
                                    {
                                        Access.Instance.ImportMoveMusic(mid, no, videoServer, savepath);
                                        SendUDP(no);
                                    }
                                    ClassLog.Log(savepath + "文件移动成功");


                                }
                                catch (Exception ex)
                                {
                                    ClassLog.Log("文件移动出错:"+ex.Message);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        ///下载短视频
        /// </summary>
        private void DownContent(object obj)
        {
            // The first pass comes after 60 ticks and later passes every 180; passes run
            // regardless of isStop.
            int copytimes = 0;
            int defaultcopytimes = 60;
            while (isWork)
            {
                Thread.Sleep(1000);
                copytimes++;
                if (copytimes >= defaultcopytimes)
                {
                    copytimes = 0;
                    defaultcopytimes = 60 * 3;
                    GC.Collect();
                    try
                    {
                        // Without the ktvcloud_content table the pass is skipped, and the next
                        // check comes three minutes later.
                        if (!Access.Instance.TableExists("ktvcloud_content"))
                        {
                            continue;
                        }
                        DataTable dt = Access.Instance.GetCloudContent(videoServer);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            ClassLog.Log("获取到可以下载的短视频列表 总数:" + dt.Rows.Count);
                            foreach (DataRow item in dt.Rows)
                            {
                                // A value that is not an integer throws out of the row loop; the
                                // outer catch ends this pass and the remaining rows wait for the
                                // next one.
                                int content_id = Convert.ToInt32(item["content_id"].ToString());
                                string content_path = item["content_path"].ToString();
                                string content_unpath = item["content_unpath"].ToString();
                                if (!string.IsNullOrEmpty(content_path))
                                {
                                    if (string.IsNullOrEmpty(content_unpath))
                                    {
                                        // With no local path given, the file goes to a fixed
                                        // folder on drive D, named after content_name with
                                        // content_path's extension.
                                        content_unpath =  Path.Combine(@"D:\云端管理平台\短视频\",  item["content_name"].ToString() + Path.GetExtension(content_path));
                                    }
                                    string relorPath = content_unpath;
                                    try
                                    {
                                        ClassLog.Log("下载短视频" + content_unpath);
                                        string content_name = Path.GetFileName(content_path);
                                        string down_path = string.Format("http://{0}:{1}/{2}", Access.Instance.HostIp, Point,content_name);
                                        string ext = Path.GetExtension(content_unpath);
                                        FileInfo fileinfo = new FileInfo(content_unpath);
                                        // A present, non-empty local file is not downloaded again,
                                        // but it is still logged for this server below.
                                        if (!fileinfo.Exists || fileinfo.Length <= 0)
                                        {
                                            string folder = content_unpath.Substring(0, content_unpath.LastIndexOf("\\"));
                                            if (!Directory.Exists(folder))
                                            {
                                                Directory.CreateDirectory(folder);
                                            }
                                            FileDownloader.DownFile(down_path, content_unpath);
                                        }
                                        if (!Access.Instance.ContentLogExists(videoServer.VideoIP, content_id))
                                        {
                                            Access.Instance.AddContentLog(videoServer.VideoIP, content_id);
                                        }

                                        List<string> listLog = Access.Instance.GetContentLog(content_id);
                                        bool isAllHave = true;
                                        // Unlike songs, completion needs a log entry from every
                                        // server in dict_server, across all groups, before
                                        // UpdateContent is called.
                                        foreach (VideoServer server in Access.Instance.dict_server.Values)
                                        {
                                            if (!listLog.Contains(server.VideoIP))
                                            {
                                                isAllHave = false;
                                            }
                                        }
                                        if (isAllHave)
                                        {
                                            Access.Instance.UpdateContent(content_id);
                                        }
                                        ClassLog.Log("短视频 " + content_unpath + "下载完成");
                                    }
                                    catch (Exception ex)
                                    {
                                        ClassLog.Log("下载短视频出错" + ex.Message);
                                    }

                                    try
                                    {
                                        if (File.Exists(relorPath) && !relorPath.ToLower().Equals(content_unpath.ToLower()))
                                        {
                                            File.Delete(relorPath);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 线程通知
        /// </summary>
        public event DownLoadHandler DownEventArgs;

        /// <summary>
        /// 线程异常
        /// </summary>
        public bool IsError
        {
            // Set true by each failure path of ReadSetting and false once the workers have been
            // started.
            get;
            set;
        }
        /// <summary>
        /// 发送中转UDP
        /// </summary>
        /// <param name="no"></param>
        private void SendUDP(string no)
        {
            // Sends a notice only when sys_dict holds a non-empty relay IP under its key;
            // otherwise it returns without sending anything.
            try
            {
                string ip = "";
                if (sys_dict == null)
                {
                    return;
                }
                if (sys_dict.ContainsKey("中转服务器IP"))
                {
                    ip = sys_dict["中转服务器IP"];
                }
                if (string.IsNullOrEmpty(ip))
                {
                    return;
                }
                // The socket is bound to this server's own address with port 0, letting the system
                // pick the source port.
                UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Parse(videoServer.VideoIP), 0));

                // The extension is stripped from the number, so "1234567.mpg" becomes "STBCMD:
                // -100 musicno:1234567". A number with no extension passes an empty string to
                // Replace, which throws, and the catch drops the message.
                string send_UDPInfo = string.Format("STBCMD: -100 musicno:{0}", no.Replace(Path.GetExtension(no), ""));
                byte[] buff = Encoding.UTF8.GetBytes(send_UDPInfo);
                // The notice goes to port 20151 of the relay IP as one UTF-8 datagram.
                IPEndPoint remote = new IPEndPoint(IPAddress.Parse(ip), 20151);
                client.Send(buff, buff.Length, remote);
            }
            catch
            {

            }


        }
    }
}
