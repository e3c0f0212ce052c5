/*
 * Holds the client's static configuration: host addresses chosen by the private apptype switch, a
 * cached client version, a page size, and startup and shutdown routines. Init should run before
 * any service is called. It fills the EndPoint addresses from ServerHost, connects the Redis and
 * Memcache pools to a relay IP read from local settings, and initializes the linuxsync and Thunder
 * singletons. Dispose releases the cache pools and, for the windowed front end, the download
 * manager.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Net.Sockets;

using Common.com;
using Common.db;

using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit;
using System.IO.Compression;

namespace Cloud.ViewModes
{
    public class ManageHelper
    {
        /// <summary>
        /// Nothing in this class assigns apptype, so at 0 each host property below falls through to
        /// its last return.
        /// </summary>
        private static int apptype = 0;//0:正式库 1：公网测试库  2：局域网
        public static string ServerHost
        {
            get
            {
                if (apptype == 1)
                {
                    return "http://service.cloud-api.example";
                }
                else if (apptype == 2)
                {
                    return "http://10.0.3.156:8003/";
                }

                return "http://service.cloud-api.example";
            }
        }

        public static string DownLoadHost
        {
            get
            {
                if (apptype == 1)
                {
                    return "http://10.0.3.175:9000";
                }
                else if (apptype == 2)
                {
                    return "http://10.0.3.175";
                }

                return "http://download.cloud-api.example";
            }
        }

        /// <summary>
        /// When apptype is 0, this returns an empty string rather than a host.
        /// </summary>
        public static string SokectHost
        {
            get
            {
                if (apptype == 1)
                {
                    return "192.168.3.178";
                }
                else if (apptype == 2)
                {
                    return "10.0.3.177";
                }

                return "";
            }
        }

        public static string UploadHost
        {
            get
            {
                if (apptype == 2)
                {
                    return "http://192.168.3.205:8010/";
                }

                return "http://upload.cloud-api.example/";
            }
        }

        private static string clientVersion;
        public static string ClientVersion
        {
            get
            {
                //debug 也获取
                if (string.IsNullOrEmpty(clientVersion))
                {
                    clientVersion = "4.0.0.0";
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudClient.exe");
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            clientVersion = FileVersionInfo.GetVersionInfo(filePath).FileVersion ?? "";
                        }
                    }
                    catch { }
                }

                // Runs on every read, not only the first, so Common.CurrentVersion is always
                // refreshed from the cached value.
                Cloud.Foundations.Common.CurrentVersion = clientVersion;
                return clientVersion;
            }
        }

        /// <summary>
        /// Falls back to 20 when there are no settings or the stored size is zero or negative.
        /// </summary>
        public static int PageSize
        {
            get
            {
                if (ClientSettingHelper.Setting != null && ClientSettingHelper.Setting.PageSize > 0)
                {
                    return ClientSettingHelper.Setting.PageSize;
                }

                return 20;
            }
        }

        public static void Init()
        {
            Common.com.HttpUtils.Ins.InitHttpUtils("Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1;SampleVendor; CloudKtvSong,CloudClient)  AppleWebKit/537.36 (KHTML, like Gecko) Chrome/37.0.2062.120 Safari/537.36", "3");
            string _uri = "";
            // Makes sure the base ends with a slash, so each service name below can simply be
            // appended. A host with no trailing slash gets one added.
            if (ServerHost.EndsWith("/"))
            {
                _uri = ServerHost;
            }
            else
            {
                _uri = ServerHost + "/";
            }

            // A failure anywhere in here, including a null setting value reaching Trim, is only
            // logged. The endpoint assignments below still run.
            try
            {
                linuxsync.Ins.Init("root", "YOUR_PASSWORD");
                Thunder.Ins.Init("cloudclient");
                string ip = new LocalAccess().GetSystemSettingInfo("中转服务器IP").Trim();
                // The caches are connected only when the relay IP setting is not blank. They use
                // ports 6379 and 11211, the usual Redis and Memcached ports.
                if (!ValidHelper.IsNull(ip))
                {
                    Common.cache.RedisPool.Ins.Host = new string[] { ip + ":6379" };
                    MemcacheManager.Ins.Init(new string[] { ip + ":11211" });
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudVieModes", new string[] { "ManageHelper", ex.Message });
            }

            EndPoint.OpenAddress = _uri.Replace("http","https") + "OpenService.aspx";
            EndPoint.MusicAddress = _uri + "MusicService.aspx";
            EndPoint.MusicLostAddress = _uri + "MusicLostService.aspx";
            EndPoint.MusicMealAddress = _uri + "MusicMealService.aspx";
            EndPoint.KtvInfoCountAddress = _uri + "KTVInfoCount.aspx";
            EndPoint.MusicThemeAddress = _uri + "MusicThemeService.aspx";
            EndPoint.RoleActionAddress = _uri + "RoleActionService.aspx";
            EndPoint.RoleAddress = _uri + "RoleService.aspx";
            EndPoint.SingerAddress = _uri + "SingerService.aspx";
            EndPoint.SysLogAddress = _uri + "SysLogService.aspx";
            EndPoint.TradeRecordAddress = _uri + "TradeRecordService.aspx";
            EndPoint.UploadMusicAddress = _uri + "UploadMusicService.aspx";
            EndPoint.UserInfoAddress = _uri + "UserInfoService.aspx";
            EndPoint.UserRoleAddress = _uri + "UserRoleService.aspx";
            EndPoint.ActionAddress = _uri + "ActionService.aspx";
            EndPoint.UserMealAddress = _uri + "UserMealService.aspx";
            EndPoint.MusicDepotAddress = _uri + "MusicDepotService.aspx";
            EndPoint.UploadFileAddress = _uri + "UploadFileService.aspx";
            EndPoint.MessageAddress = _uri + "MessageService.aspx";
            EndPoint.AppUpdateAddress = _uri + "AppUpdateService.aspx";
            EndPoint.ValidCodeAddress = _uri + "ValidCode.aspx";
            EndPoint.AuthAreaAddress = _uri + "AuthAreaService.aspx";
            EndPoint.P2PServicesAPI = _uri + "P2PServices.aspx";

            // These addresses are fixed and do not follow apptype or ServerHost.
            EndPoint.CloudContentAddress = "http://api.cloud-api.example/cloudmanage.aspx";
            EndPoint.MovieAddress = "http://api.cloud-api.example/ThunderMovie.aspx";
            EndPoint.StoreAddress = "http://api.cloud-api.example/ktvappservice.aspx";
            EndPoint.WaringMsgAddress = "http://api.cloud-api.example/thundersir.aspx";
            EndPoint.OpenKtvAPI = "http://open.cloud-api.example/ktvservice.aspx";
            EndPoint.ktv_90API = "http://v1.cloud-api.example";
            EndPoint.ktv_logAPI = "http://log.cloud-api.example";
            // Built from dbip on the Thunder singleton, which is initialized earlier inside the
            // try block.
            EndPoint.LinuxMuiscAPI = string.Format("http://{0}:8888", Thunder.Ins.Karaok.dbip);

            string filePath = Cloud.Foundations.MemoryUser.FilePath;
            // Reading ClientVersion here caches the version and publishes it to
            // Common.CurrentVersion during startup.
            string clinetVersion = ClientVersion;
        }

        /// <summary>
        /// 在前端主动关闭应用程序时，现在没有办法把应用程序的所有线程都主动关闭，导致线程无奈的阻塞。
        /// 所以要提供windows service 下载服务 这样还可以提高用户体验
        /// </summary>
        /// <param name="engine">0 窗口式前端触发进程的主动关闭程序 1 windows service 前端触发进程的主动关闭程序</param>
        public static void Dispose(int engine = 0)
        {
            // The cache pools are released whatever engine value is passed.
            Common.cache.RedisPool.Ins.Dispose();
            MemcacheManager.Ins.Dispose();
            // Only engine 0 disposes the download manager. Any other value leaves it running.
            if (engine == 0)
            {
                DownLoadManage.Instance.Dispose();
            }
        }

        /// <summary>
        /// Untyped holder for the main window reference, which callers must cast themselves.
        /// </summary>
        public static object MainWindow { get; set; }
    }
}
