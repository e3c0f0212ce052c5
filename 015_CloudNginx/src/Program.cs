/*
 * Starts a small HTTP file server on TCP port 21456, or with a second argument of "stop" or
 * "reload" first kills other processes named nginx. It finds setting.db through an uninstall
 * registry key or next to the executable, and reads HostIp and DownLoadPath from it as XML. It
 * then polls Check until the host IP is accepted, which can happen through a database list of file
 * servers or a local adapter address. If the IP is never accepted, it falls back to a fixed
 * folder. The chosen folder becomes the shared web root, and each pending connection gets its own
 * thread holding the listener.
 */
using Microsoft.Win32;
using Common.com;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace Cloud.Nginx
{
    class Program
    {
        /// <summary>
        /// Shared with every client thread, which receives this same listener through
        /// ClientSocketThread.tcpl.
        /// </summary>
        static TcpListener tcpl;

        static void Main(string[] args)
        {
            Process current = Process.GetCurrentProcess();
            // Only a two-argument call is treated as a command, and only the second argument is
            // read; with "stop" or "reload" in any case other nginx processes are killed, and any
            // other value exits without starting.
            if (args != null && args.Length == 2)
            {
                string arg = args[1];
                if (arg.ToLower() == "stop" || arg.ToLower() == "reload")
                {
                    Console.WriteLine(arg);
                    Process[] pList = Process.GetProcessesByName("nginx");
                    if (pList.Length > 0)
                    {
                        foreach (Process p in pList)
                        {
                            // Skips the current process so stop or reload does not end itself;
                            // kill failures, such as a process that already exited, are swallowed.
                            if (current.Id != p.Id)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // Stop ends here; reload falls through and starts a fresh server after the old
                    // processes are gone.
                    if (arg.ToLower() == "stop")
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                Process[] pList = Process.GetProcessesByName("nginx");
                // Exits only when more than one nginx process exists and the first one returned is
                // not this process; a single match, which is this process, lets startup continue.
                if (pList.Length > 1 && pList[0].Id != current.Id)
                {
                    Console.WriteLine("nginx is running...");
                    return;
                }
            }
            try
            {
                Register rg = new Register(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CloudMusic\", Common.com.RegDomain.LocalMachine);
                string m_SettingPath = "";
                // Prefers the install folder stored under FilePath in the uninstall key and
                // appends setting.db to it.
                if (rg.IsSubKeyExist(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CloudMusic\"))
                {
                    m_SettingPath = rg.ReadRegeditKey("FilePath").ToString() + @"\setting.db";
                }
                else
                {
                    m_SettingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting.db");
                }

                string hostip = "";
                string downloadpath = "";
                Console.WriteLine(string.Format("setting file path is {0}", m_SettingPath));
                if (File.Exists(m_SettingPath))
                {
                    // Only the first HostIp and DownLoadPath elements anywhere in the XML are
                    // used; missing elements leave the values empty.
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.Load(m_SettingPath);
                    XmlNodeList hostiplist = xmldoc.GetElementsByTagName("HostIp");
                    if (hostiplist.Count > 0)
                    {
                        hostip = hostiplist[0].InnerText;
                    }

                    XmlNodeList downloadpathlist = xmldoc.GetElementsByTagName("DownLoadPath");
                    if (downloadpathlist.Count > 0)
                    {
                        downloadpath = downloadpathlist[0].InnerText;
                        Console.WriteLine(string.Format("get downpath from settingdb : {0}", downloadpath));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("settingdb format errror : {0}", m_SettingPath));
                    }
                }
                else
                {
                    Console.WriteLine(string.Format("settingdb is miss: {0}", m_SettingPath));
                }

                var loop = 1;
                int ret = 0;
                // Runs at most 29 rounds, each sleeping one second before Check, so it waits about
                // 29 seconds at most; Check returns only 0 or 1, so the loop ends on the first
                // accepted host IP.
                while (loop < 30)
                {
                    loop++;
                    System.Threading.Thread.Sleep(1000);
                    ret = Check(hostip);

                    if (ret > 0)
                    {
                        break;
                    }
                }

                // Falls back to the fixed htdocs folder when no round accepted the host IP or the
                // settings file gave no download path.
                if (ret != 1 || string.IsNullOrEmpty(downloadpath))
                {
                    downloadpath = @"c:\thunder\apache\htdocs";
                }
                Console.WriteLine(hostip);
                Console.WriteLine(downloadpath);

                SrvInfo info = new SrvInfo();
                info.wwwroot = downloadpath;
                // wwwroot writes a static field of SrvInfo, so every SrvInfo instance reports this
                // folder; the lock is taken on the RequestProcessor type object.
                lock (typeof(RequestProcessor))
                {
                    RequestProcessor.aSrvInfo = info;
                }

                Console.WriteLine("Starting NetWork listening...");
                Console.WriteLine(downloadpath);
                tcpl = new TcpListener(IPAddress.Any, 21456);
                tcpl.Start();
                Console.WriteLine("Listening on {0}", tcpl.LocalEndpoint.ToString());

                Console.WriteLine("Server now waiting for clients to connect");
                Console.WriteLine();

                Console.WriteLine(SrvMain.strGMTDateTime() + " Server Start,Start logging");
                //客户端访问时用该线程响应
                int Index = 0;
                while (true)
                {
                    // Polls every 100 ms instead of blocking; nothing here accepts, and Pending
                    // stays true until a queued connection is accepted, so the new thread gets the
                    // listener rather than a client socket.
                    while (!(tcpl.Pending()))
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    ClientSocketThread cst = new ClientSocketThread();
                    cst.tcpl = tcpl;
                    ThreadStart ts = new ThreadStart(cst.HandleThread);
                    Thread thread = new Thread(ts);
                    thread.Name = (Index++).ToString();
                    thread.Start();
                }
            }
            catch (SocketException e)
            {
                // 10048 is the Winsock address-in-use error, meaning port 21456 is already taken;
                // other socket errors are caught without output.
                if (e.ErrorCode == 10048)
                {
                    Console.WriteLine("Connection to this port failed.  There is another server is listening on this port.");
                }
            }
            catch (FormatException)
            {
                Console.WriteLine("invalid IP Address");
            }
            catch (Exception e)
            {
                Console.WriteLine("Ah O: " + e.ToString());
            }
            // Reached only after a caught exception, since the accept loop never exits; waits for
            // console input before the process ends.
            Console.Read();
        }

        /// <summary>
        /// Returns 1 when the host IP is empty, when its trimmed value appears in the file-server
        /// list, or when it exactly matches an IPv4 address on a local adapter, and returns 0
        /// otherwise. The list is fetched on every call, even when hostip is empty.
        /// </summary>
        private static int Check(string hostip)
        {
            List<string> fileserverip = GetFileList();

            //数据库连接不上时用缓存里的ip
            if (string.IsNullOrEmpty(hostip))
            {
                return 1;
            }
            else if (fileserverip != null && fileserverip.Contains(hostip.Trim()))
            {
                return 1;
            }
            else
            {
                bool found = false;
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in adapters)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();

                    UnicastIPAddressInformationCollection col = properties.UnicastAddresses;

                    if (col.Count > 0)
                    {
                        foreach (UnicastIPAddressInformation info in col)
                        {
                            // Only IPv4 addresses are compared; break leaves just this adapter's
                            // address loop, and found stays true for the rest of the scan.
                            if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (info.Address.ToString() == hostip)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!found)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Reads connection settings from thunder.ini with defaults, queries the fileservers table
        /// in the karaok catalog and returns its FileServer_IpAddress values. Returns null when the
        /// server address or user name is empty or when anything throws, such as an unreachable
        /// server; Check then finds no list match.
        /// </summary>
        private static List<string> GetFileList()
        {
            try
            {
                const string m_iniFilepath = @"c:\thunder\thunder.ini";
                IniFile inifile = new IniFile(m_iniFilepath);
                string m_DbServerip = inifile.ReadString("MainServer", "DataBaseServerIp", "127.0.0.1");
                string m_UserName = inifile.ReadString("MainServer", "UserName", "sa");
                string m_Password = inifile.ReadString("MainServer", "Password", "");
                if (!string.IsNullOrEmpty(m_DbServerip) && !string.IsNullOrEmpty(m_UserName))
                {
                    string DefaultConn = string.Format("Data Source={0};User ID={1};Password={2};Initial Catalog={3};Pooling=true", m_DbServerip, m_UserName, m_Password, "karaok");
                    List<string> fileserverip = new List<string>();
                    DataTable dt = new DataTable();
                    using (SqlConnection conn = new SqlConnection(DefaultConn))
                    {
                        conn.Open();
                        SqlDataAdapter sda = new SqlDataAdapter("select  * from fileservers", conn);
                        sda.Fill(dt);
                    }
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            fileserverip.Add(dr["FileServer_IpAddress"].ToString());
                        }
                    }
                    // The database host always counts as a file server, so a HostIp equal to it
                    // passes Check even when the table is empty.
                    if (!fileserverip.Contains(m_DbServerip))
                    {
                        fileserverip.Add(m_DbServerip);
                    }
                    return fileserverip;
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
