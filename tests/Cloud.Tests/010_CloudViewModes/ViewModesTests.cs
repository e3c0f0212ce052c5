using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Cloud.ViewModes.IISService;
using Cloud.ViewModes.Wcf;
using Common.cache;
using Common.com;
using EndPoint = Cloud.ShowModels.EndPoint;
using Xunit;

namespace Cloud.Tests.ViewModes
{
    /// <summary>
    /// 010 的设置、启动、登录状态、下载时段、磁盘与 21453 端口. 用 .ci/run 起的 MariaDB (stubs/db; thunder.ini 由
    /// karaok 集合的 KaraokDb 写在工作目录)、Redis、memcached. 与其他 karaok 测试共用 Cloud_AppSetting 和 21454 端口,
    /// 共用静态状态 (ClientSettingHelper.Setting, Global), 所以在 karaok 集合里依次运行
    /// </summary>
    [Collection("karaok")]
    public class ViewModesTests
    {
        static readonly string Tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vm-test-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>IPv6 回环上的 HTTP 应答 (替代点播盒; IPv4 的 8888 可能已由云平台替身 stubs/CloudStandIn 占用)</summary>
        static TcpListener Serve(int port, string body)
        {
            TcpListener l = new TcpListener(IPAddress.IPv6Loopback, port);
            l.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        using (TcpClient c = l.AcceptTcpClient())
                        {
                            StreamReader r = new StreamReader(c.GetStream());
                            while (r.ReadLine() != "") { }
                            byte[] b = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                            c.GetStream().Write(b, 0, b.Length);
                        }
                    }
                    catch { return; }
                }
            });
            return l;
        }

        [Fact]
        public void SaveSetting_WritesDbAndFileAndNotifiesEngine_ReadSettingTakesThemBackWithIni()
        {
            TcpListener engine = new TcpListener(IPAddress.Loopback, 21454);
            engine.Start();
            Task<string> notice = Task.Run(() =>
            {
                using (TcpClient c = engine.AcceptTcpClient())
                    return new StreamReader(c.GetStream()).ReadToEnd();
            });
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { HostIp = "127.0.0.1", DownLoadPath = Tmp, MainPath = Tmp, MoviePath = Tmp,
                STBName = "KTV-A", DeleteTimeOut = 7, StartTime = 1, EndTime = 5, DownBTime = 2, DownETime = 6, DepotType = 1, IsNormal = true };
            ClientSettingHelper.SaveSetting(true);
            Assert.True(notice.Wait(5000));
            engine.Stop();
            Assert.Equal("UpdateCloudSetting", notice.Result);

            ClientSettingHelper.Setting = null;
            ClientSettingHelper.ReadSetting(1);
            File.Delete(Cloud.Foundations.MemoryUser.FilePath + @"\setting.db");
            ShowCloudSettingInfo s = ClientSettingHelper.Setting;
            Assert.Equal(7, s.DeleteTimeOut);                       // setting.db
            Assert.Equal(5, s.MaxJob);
            Assert.Equal(new[] { "127.0.0.1", "cloud", "cloud" }, new[] { s.DataServerIp, s.UserId, s.Password }); // thunder.ini
            Assert.Equal(new object[] { "127.0.0.1", Tmp, "KTV-A", 2, 6 }, new object[] { s.HostIp, s.DownLoadPath, s.STBName, s.DownBTime, s.DownETime }); // Cloud_AppSetting
        }

        [Fact]
        public void ManageHelperInit_SetsEndPointsAndRelayCachesFromSystemSettingInfo()
        {
            ManageHelper.Init();
            Assert.Equal("https://service.cloud-api.example/OpenService.aspx", EndPoint.OpenAddress);
            Assert.Equal("http://service.cloud-api.example/MusicService.aspx", EndPoint.MusicAddress);
            Assert.Equal("http://127.0.0.1:8888", EndPoint.LinuxMuiscAPI);
            // 中转服务器IP (host fixture: 127.0.0.1) -> Redis :6379, memcached :11211
            string key = "vm-test-" + Guid.NewGuid().ToString("N");
            MemcacheManager.Ins.AddObject(key, "m");
            Assert.Equal("m", MemcacheManager.Ins.RetrieveObject(key));
            Assert.True(new RedisString(2).set(key, "r"));
            Assert.Equal("r", new RedisString(2).get(key));
        }

        [Fact]
        public void LoginClient_FillsSessionFromReply_StoreZeroSignsOutButKeepsPayment()
        {
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { DownSpeed = 1000 };
            LoginInfo li = new LoginInfo { uid = 12, uname = "ktv", storeid = 88, meal = "包年", mealtype = 1, dcount = 30, Wpayment = 1,
                maxspeed = 4096, validkey = "vk", expire = DateTime.UtcNow.AddDays(1), btime = DateTime.UtcNow, etime = DateTime.UtcNow.AddYears(1) };
            int queued = DownLoadManage.Instance.DownList.Count;
            Assert.Equal(1000, LoginAPI.Ins.Login_Client(li));      // the local speed setting is lower than the meal's
            Global g = Global.Instance;
            Assert.Equal(new object[] { 88, 12, 1, 1, 30 - queued, 4096L }, new object[] { g.StoreId, g.UID, g.MealType, g.Wpayment, g.DownCount, g.MaxSpeed });
            Assert.Equal(new[] { "12", "88", "vk" }, new[] { UserValidateInfo.ValidInfo.uid, UserValidateInfo.ValidInfo.storeid, UserValidateInfo.ValidInfo.validkey });

            Assert.Equal(0, LoginAPI.Ins.Login_Client(new LoginInfo { storeid = 0, Wpayment = 0 }));
            Assert.Equal(new object[] { 0, -1, 1 }, new object[] { g.StoreId, g.MealType, g.Wpayment });
            Assert.Null(UserValidateInfo.ValidInfo.validkey);
        }

        [Fact]
        public void DownLoadHelper_OutsideDownloadWindowStopsDownloads()
        {
            // 下载时段 [h-2, h-1): 现在不在其中 (不跨零点的时段, 晚于结束的时刻也算在外). 门槛本身 (DownLoad 的 -5/-1/-4/-3)
            // 与标记 WPF 类型列表页的代码同在一个方法里, Mono 下不能编译, 只能照代码查看
            int h = DateTime.Now.Hour;
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { DownLoadPath = Path.Combine(Tmp, "down"), DownBTime = (h + 22) % 24, DownETime = (h + 23) % 24 };
            SettingViewModel.Int.IsDownStop = false;
            new DownLoadHelper();                                    // 时段在建 DownLoadHelper 时判定
            Assert.True(SettingViewModel.Int.IsDownStop);            // DownLoad 对此答 -5
            SettingViewModel.Int.IsDownStop = false;
        }

        [Fact]
        public void CheckCanDown_PicksVideoMountWithRoomAboveReserve_BooksSizePerGroup()
        {
            const long GiB = 1024L * 1024 * 1024;
            // 点播盒 /sql/get_disk_stat: left 以 KiB 计; 只取 mp 含 video、size > 100 MiB 的盘
            string disks = "[{\"mp\":\"/boot\",\"size\":" + 50 * GiB + ",\"left\":" + 40 * GiB / 1024 + "},"
                         + "{\"mp\":\"/video1\",\"size\":" + 100 * GiB + ",\"left\":" + 12 * GiB / 1024 + "}]";
            TcpListener box = Serve(8888, disks);
            try
            {
                List<FileServer> servers = new List<FileServer> { new FileServer { ip = "[::1]", groupid = 1 } };
                DiskCheck check = new DiskCheck();
                Assert.Equal("/video1", check.CheckCanDown(GiB, 1, false, "", servers));
                Assert.Equal("/video1", check.CheckCanDown(GiB, 1, false, "", servers));
                Assert.Equal("", check.CheckCanDown(GiB, 1, false, "", servers)); // 10 GiB stay free: 3 GiB booked > 2 GiB
                Assert.Equal("/video1", check.CheckCanDown(GiB, 2, false, "", servers));
            }
            finally { box.Stop(); }
        }

        [Fact]
        public void Endpoint21453_AnswersTheEnginesCallsAsTheySpellThem()
        {
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { HostIp = "127.0.0.1" };
            Global.Instance.StoreId = 88;
            WcfService.Ins.Start();
            try
            {
                string debug = null;                                                   // HttpUtils 出错时返回 null
                for (int i = 0; i < 100 && debug == null; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    debug = HttpUtils.Ins.GET("http://127.0.0.1:21453/cloud/debug?isdebug=3", 2000); // 003
                }
                Assert.Equal(3, ClassLoger.LogLevel);
                ClassLoger.LogLevel = 0;

                List<MusicDownLoadInfo> list = new List<MusicDownLoadInfo> { new MusicDownLoadInfo { MusicNo = "8001", MusicID = 8001, Rate = 120 } };
                LoginAPI.Ins.MusicDownList(JsonHelper.SerializeObject(list));          // 004 CloudDown
                Assert.Equal("8001", Assert.Single(EmuleDownViewModel.Instance.CloudDownList).MusicNo);
                LoginAPI.Ins.PushEngineStatus(1);                                      // 004 KtvManage
                Assert.Equal(1, EmuleDownViewModel.Instance.EngineState);
                LoginAPI.Ins.donwCurrentStatus(250);
                Assert.Equal(250, MusicDownStateViewModel.Instance.DownLoadTotalRate);
            }
            finally { WcfService.Ins.Stop(); }
        }
    }
}
