/*
 * Windows service that first waits about a minute, reads database settings from an INI file, and
 * checks that one of this machine's IPv4 addresses appears in the FileServers table. It then loops
 * once per second until stopped. On the first pass and every 3600 seconds after that, it makes
 * sure the CloudUpdateSong service is running and reads the highest-version row from
 * Cloud_SongVersion. If that version is newer than the local CloudUpdateSong.exe, it downloads the
 * installer, stops the service, kills leftover processes of that name and launches the installer.
 * The work runs on a worker thread started by OnStart, and OnStop only clears IsWork, which both
 * loops poll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using Common.com;

namespace Cloud.UpdateApp
{
    /// <summary>
    /// sqlCnn is written once by Start and read by GetServerIP and GetCanUpdate, so those two are
    /// only meaningful after Start has built the connection string.
    /// </summary>
    public class ServerMain : ServiceBase
    {
        /// <summary>
        /// 启停标记
        /// </summary>
        private bool IsWork = true;
        /// <summary>
        /// 数据库连接串
        /// </summary>
        private string sqlCnn = "";
        /// <summary>
        /// Filled by Start with the FileServers entry whose address matches a local IPv4 address;
        /// if it stays null, Start stops the service.
        /// </summary>
        VideoServer videoServer;
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ServerMain()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 本地服务调试
        /// </summary>
        public void Test()
        {
            // Runs the same work synchronously on the calling thread, so it blocks until IsWork is
            // cleared or Start returns.
            Start();
        }

        protected override void OnStart(string[] args)
        {
            // The work runs on its own thread so OnStart returns at once; a blocking OnStart would
            // leave the service stuck in the start-pending state.
            Thread threadWork = new Thread(Start);
            threadWork.Start();
        }

        protected override void OnStop()
        {
            // Only clears the flag; the worker notices it after its current one-second sleep, or
            // after any update pass in progress finishes.
            IsWork = false;
        }

        /// <summary>
        /// 启动前先等待60秒，然后读取配置文件中的数据库连接地址
        /// </summary>
        private void Start()
        {
            #region 读取数据库连接地址
            // Startup delay counter: the loop breaks once current_five exceeds 60, so about 61
            // seconds pass before the INI file is read. If OnStop clears IsWork first, the wait
            // ends early, but the configuration is still read.
            int second_5 = 60;
            int current_five = 0;
            while (IsWork)
            {
                Thread.Sleep(1000);
                current_five++;
                if (current_five > second_5)
                    break;
            }

            string sInIPath = "C:\\thunder\\thunder.ini";
            IniFile ini = new IniFile(sInIPath);
            string dbip = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            // Missing keys fall back to empty strings; an empty server address or user name stops
            // the service below, while an empty password is still accepted.
            dbip = ini.ReadString("MainServer", "DataBaseServerIp", "");
            username = ini.ReadString("MainServer", "UserName", "");
            password = ini.ReadString("MainServer", "Password", "");
            if (!string.IsNullOrEmpty(dbip) && !string.IsNullOrEmpty(username))
            {
                this.sqlCnn = "Data Source=" + dbip + " ;Initial Catalog=karaok; User ID=" + username + ";PassWord=" + password + ";";
            }
            //如果读取配置文件失败，就直接把服务停掉
            else
            {
                // Stop asks the service control manager to stop this service, and the return keeps
                // the worker from going on without a connection string.
                Stop();
                return;
            }
            #endregion

            #region 获取本地IP对应的服务器编码
            // If the query fails, the dictionary comes back empty, no address matches, and the
            // service stops below.
            Dictionary<string, VideoServer> dgdh = GetServerIP();
            //本地计算机中的网络接口信息 
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in nis)
            {
                IPInterfaceProperties ipp = ni.GetIPProperties();
                //获取IP地址、子网掩码 
                UnicastIPAddressInformationCollection uipc = ipp.UnicastAddresses;
                //判断子网掩码和IP地址是否可用 
                if (uipc.Count > 0)
                {
                    foreach (UnicastIPAddressInformation ipa in uipc)
                    {
                        // Only IPv4 addresses are looked up, using their dotted-decimal ToString
                        // text, so a key matches only if it is stored in exactly that form.
                        if (ipa.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (dgdh.ContainsKey(ipa.Address.ToString()))
                            {
                                videoServer = dgdh[ipa.Address.ToString()];
                                // The break leaves only the address loop; the outer loop moves on
                                // to the next interface, so a match found on a later interface
                                // replaces this one.
                                break;
                            }
                        }
                    }
                }
            }
            if (videoServer == null)
            {
                Stop();
                return;
            }
            #endregion

            //如果没有停止标记则活动
            while (IsWork)
            {
                // Counting continues from the startup wait, where current_five ended at 61, so the
                // first check fires after one second (62 >= 60). After the reset to 0 with
                // second_5 set to 3600, each later check fires after 3600 one-second sleeps.
                Thread.Sleep(1000);
                current_five++;
                if (current_five >= second_5)
                {
                    GC.Collect();
                    current_five = 0;
                    //之后每3600秒检查一次
                    second_5 = 3600;
                    // Each check first starts the target service if it is installed and neither
                    // running nor starting, whether or not an update is found.
                    StartService("CloudUpdateSong");

                    #region 获取是否有更新的版本，有就开始更新
                    // Returns an empty table on any database error, so the Rows.Count test skips
                    // the update until the next period.
                    DataTable dt = GetCanUpdate();
                    //程序可访问地址
                    string path = AppDomain.CurrentDomain.BaseDirectory;
                    //如果更新表中有数据
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        //更新包下载到的本地位置
                        string newVersionFilePath = Path.Combine(path, "SongSetup.exe");
                        // Any failure while reading the row, comparing versions, downloading or
                        // replacing processes lands in the empty catch below, and the next attempt
                        // comes one period later.
                        try
                        {
                            // Only the first row is used, because the query returns just the
                            // single row with the highest version.
                            DataRow drUpdateInfo = dt.Rows[0];
                            string strNewVersionDownLoadUrl = drUpdateInfo["url"].ToString();
                            string strNewVersion = drUpdateInfo["version"].ToString();
                            //定义欲更新的更新包本地位置
                            string strCloudUpdateLocalPath = Path.Combine(path, "CloudUpdateSong.exe");
                            //获取本机更新文件版本
                            string strLocalVersion = FileVersionInfo.GetVersionInfo(strCloudUpdateLocalPath).FileVersion;
                            Version newVersion = new Version(strNewVersion);
                            Version thisVersion = new Version(strLocalVersion);

                            //如果数据库中的版本比本机的新
                            if (newVersion.CompareTo(thisVersion) > 0)
                            {
                                //如果安装包已经存在，则删掉他
                                if (File.Exists(newVersionFilePath))
                                {
                                    // The previous installer is removed first; FileMode.Create
                                    // below would also truncate an existing file.
                                    File.Delete(newVersionFilePath);
                                }
                                //下载更新包
                                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strNewVersionDownLoadUrl);
                                request.UserAgent = "DrateZo_CloudClient_Project";
                                request.Method = "GET";
                                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                                Stream responseStream = response.GetResponseStream();
                                // Copies the response in 10 KB chunks until Read returns 0; the
                                // final Write of 0 bytes has no effect.
                                byte[] arr = new byte[1024 * 10];
                                FileStream fsWrite = File.Open(newVersionFilePath, FileMode.Create);
                                int size;
                                do
                                {
                                    size = responseStream.Read(arr, 0, arr.Length);
                                    fsWrite.Write(arr, 0, size);
                                } while (size > 0);
                                fsWrite.Close();
                                fsWrite.Dispose();
                                responseStream.Close();
                                responseStream.Dispose();
                                response.Close();

                                //让所有CloudUpdateSong全部停止
                                if (StopService("CloudUpdateSong"))
                                {
                                    // Exits only when no process with that name remains. Each pass
                                    // waits one second and kills every process still found, so it
                                    // repeats until the kills take effect, and then the downloaded
                                    // installer is launched.
                                    while (true)
                                    {
                                        Process[] processDlls = Process.GetProcessesByName("CloudUpdateSong");
                                        if (processDlls.Length <= 0) break;
                                        Thread.Sleep(1000);
                                        foreach (Process item in processDlls)
                                        {
                                            item.Kill();
                                        }
                                    }
                                    //开始升级
                                    Process.Start(newVersionFilePath);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// 获取IP地址对应的服务器ID字典
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, VideoServer> GetServerIP()
        {
            // Keys are the address text, so a repeated address keeps the last row read. A
            // FileServer_Group_ID that cannot be converted throws, and the catch leaves the
            // entries gathered before that row.
            Dictionary<string, VideoServer> dic = new Dictionary<string, VideoServer>();
            using (SqlConnection sqlCon = new SqlConnection(this.sqlCnn))
            {
                try
                {
                    sqlCon.Open();
                    SqlDataAdapter da = new SqlDataAdapter("select * from FileServers", sqlCon);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            dic[dr["FileServer_IpAddress"].ToString()] = new VideoServer()
                            {
                                VideoIP = dr["FileServer_IpAddress"].ToString(),
                                GroupId = Convert.ToInt32(dr["FileServer_Group_ID"].ToString())
                            };
                        }
                    }
                    da.Dispose();
                }
                catch (Exception)
                {

                }
                finally
                {
                    sqlCon.Close();
                    sqlCon.Dispose();
                }
            }
            return dic;
        }
        /// <summary>
        /// 查找可以更新的版本
        /// </summary>
        /// <returns></returns>
        private DataTable GetCanUpdate()
        {
            // Starts as an empty table, so callers get a non-null result with zero rows if the
            // connection or query fails.
            DataTable dt = new DataTable();
            using (SqlConnection sqlCon = new SqlConnection(sqlCnn))
            {
                try
                {
                    sqlCon.Open();
                    // The server sorts on the [version] column, so which row counts as highest
                    // follows that column's own ordering; the caller then compares it with
                    // Version.
                    SqlDataAdapter da = new SqlDataAdapter("select top 1 * from Cloud_SongVersion order by [version] desc", sqlCon);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        dt = ds.Tables[0];
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    sqlCon.Close();
                }
            }
            return dt;
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool StartService(string serviceName)
        {
            // Checks that the service is installed by scanning every service name for an exact,
            // case-sensitive match, disposing each controller as it goes. Reading Status from a
            // ServiceController made for an unknown name would throw.
            bool flag = false;
            //本机的服务列表
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    flag = true;
                }
                service.Close();
                service.Dispose();
            }
            if (flag)
            {
                ServiceController sc = new ServiceController(serviceName);
                try
                {
                    // A service already running or start-pending needs no action and falls through
                    // to return true.
                    if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
                    {
                        sc.Start();
                        // Polls up to 60 times, each pass refreshing the status, sleeping one
                        // second and then testing it, so it gives up with false after about 60
                        // seconds.
                        for (int i = 0; i < 60; i++)
                        {
                            sc.Refresh();
                            Thread.Sleep(1000);
                            if (sc.Status == ServiceControllerStatus.Running)
                            {
                                return true;
                            }
                            if (i == 59)
                            {
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    sc.Close();
                    sc.Dispose();
                }
                // Reached when no start was needed or when Start threw, because the empty catch
                // swallows the exception; the finally block runs before any return inside the try.
                return true;
            }
            else
            {
                // The service is not installed.
                return false;
            }
        }
        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool StopService(string serviceName)
        {
            // Same installed-service check as StartService.
            bool flag = false;
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    flag = true;
                }
                service.Close();
                service.Dispose();
            }
            if (flag)
            {
                ServiceController sc = new ServiceController(serviceName);
                try
                {
                    // Only a running service is stopped; any other state, including StopPending or
                    // Stopped, falls through to true, which lets the caller go on to kill leftover
                    // processes and install.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();

                        // Same 60-pass, one-second wait as StartService, here waiting for Stopped;
                        // a false result makes the caller skip the install for this period.
                        for (int i = 0; i < 60; i++)
                        {
                            sc.Refresh();
                            Thread.Sleep(1000);
                            if (sc.Status == ServiceControllerStatus.Stopped)
                            {
                                return true;
                            }
                            if (i == 59)
                            {
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    sc.Close();
                    sc.Dispose();
                }
                // Also returned after an exception, since the catch is empty.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the name on this service instance.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }

    /// <summary>
    /// One FileServers row as built by GetServerIP, which keys it by VideoIP.
    /// </summary>
    public class VideoServer
    {
        /// <summary>
        /// 服务器ip地址
        /// </summary>
        public string VideoIP { get; set; }
        /// <summary>
        /// 服务器编码
        /// </summary>
        public int GroupId { get; set; }
    }
}
