using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cloud.DataAccess;
using Cloud.IISServices;
using Cloud.IISServices.op;
using Cloud.ShowModels.Json;
using ShowCloudSettingInfo = Cloud.ShowModels.ShowCloudSettingInfo;
using UserValidKey = Cloud.ShowModels.UserValidKey;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;
using MySql.Data.MySqlClient;
using Xunit;

namespace Cloud.Tests.IISServices
{
    /// <summary>
    /// 在读 CloudIISService.exe.config 的 AppDomain 中如服务那样打开 21452/cloud (wcf.WcfService)
    /// </summary>
    public class UserHost : MarshalByRefObject
    {
        readonly Cloud.IISServices.wcf.WcfService wcf = new Cloud.IISServices.wcf.WcfService();

        public void Start() { wcf.start(); }

        public void Stop() { wcf.stop(); }

        public int LogLevel { get { return ClassLoger.LogLevel; } }

        /// <summary>在另一个 AppDomain 里 (配置为 CloudIISService.exe.config) 打开 21452</summary>
        public static UserHost StartInDomain(string name)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            AppDomain domain = AppDomain.CreateDomain(name, null, new AppDomainSetup { ApplicationBase = baseDir, ConfigurationFile = baseDir + "CloudIISService.exe.config" });
            UserHost host = (UserHost)domain.CreateInstanceAndUnwrap(typeof(UserHost).Assembly.FullName, typeof(UserHost).FullName);
            host.Start();
            return host;
        }
    }

    /// <summary>
    /// 006 的 REST 接口与工作线程的规则; 数据库为 stubs/db 的 karaok (KaraokDb 写 thunder.ini)
    /// </summary>
    [Collection("karaok")]
    public class IISServiceTests
    {
        static readonly string Tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iis-test-" + Guid.NewGuid().ToString("N"))).FullName;

        static void Sql(string sql, params object[] values)
        {
            MySqlParameter[] ps = new MySqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
                ps[i] = new MySqlParameter("@p" + i, values[i]);
            DataBaseCommon.Int.ExecuteSql(sql, ps);
        }

        static object Private(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(o, args);
        }

        [Fact]
        public void Rest21452_LoginStatusHelloFileServersIncerDownDebug()
        {
            UserHost host = UserHost.StartInDomain("iis");
            try
            {
                for (int i = 0; i < 100 && string.IsNullOrEmpty(HttpUtils.Ins.GET("http://127.0.0.1:21452/cloud/clouduse", 2000)); i++)
                    Thread.Sleep(200);
                LoginAPI api = LoginAPI.Ins;
                Assert.Null(api.Hello("501", "ktvadmin"));                       // 未登录: 门店不符
                LoginInfo li = new LoginInfo { uid = 1001, uname = "ktvadmin", storeid = 501, validkey = "vk501", token = "tk", maxspeed = 4096,
                    expire = DateTime.UtcNow.AddHours(2), btime = DateTime.UtcNow, etime = DateTime.UtcNow.AddYears(1) };
                // 本机别的程序也可能向 21452 登录 (同一账号), 读回不是本次的则重来
                LoginInfo back = null;
                UserValidKey hello = null;
                for (int i = 0; i < 5 && (back == null || hello == null || hello.validkey != "vk501" || back.token != "tk"); i++)
                {
                    Assert.Equal(1, api.Login(li).code);                           // POST 正文为 DES 文本
                    back = api.UserStatus();
                    hello = api.Hello("501", "ktvadmin");
                }
                Assert.Equal(new object[] { 1001, 501, "vk501", "tk" }, new object[] { back.uid, back.storeid, hello.validkey, back.token });
                Assert.Null(api.Hello("502", "ktvadmin"));

                Dictionary<int, List<FileServer>> fs = api.getfileservers();      // FileServers: 127.0.0.1 主组 1
                Assert.Equal("127.0.0.1", Assert.Single(fs[1]).ip);
                Assert.Equal(1, api.getmaingroup());

                List<string> ids = new List<string> { "7300001", "7300002" };
                Assert.Equal(1, api.saveincerdown(ids));
                PushRecord pr = api.getincerdown();
                Assert.Equal(ids, pr.incer_down);
                Assert.False(pr.allowdown);                                        // 门店权限取不到: 不许定时下载

                HttpUtils.Ins.GET("http://127.0.0.1:21452/cloud/debug?isdebug=2", 5000); // 003
                Assert.Equal(2, host.LogLevel);
            }
            finally
            {
                host.Stop();
                // AppDomain 不卸载: Mono 6.8 卸载后测试宿主会在本机代码中崩溃 (SIGSEGV)
            }
        }

        [Fact]
        public void AssignTasksFillData_OldFileKeepsItsPathWithNewExtension_MissingDownloadIsDropped()
        {
            string video = Directory.CreateDirectory(Path.Combine(Tmp, "video-disk-01", "1")).FullName;
            string old = Path.Combine(video, "7300011.mpg");
            File.WriteAllText(old, "old");
            File.WriteAllText(Path.Combine(Tmp, "7300011.ts"), "new");
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { DownLoadPath = Tmp, StartTime = 0, EndTime = 0 };
            SettingCheck.Ins.ReadSetting(false);
            Sql("insert into medias (Media_SerialNo,Media_Manage_ID,Media_IsReserved4,Media_Name) values ('7300011',730011,1,'t')");
            Sql("insert into mediafiles (MediaFile_Name,MediaFile_SerialNo,MediaFile_MediaManage_ID,MediaFile_ServerID,MediaFile_RegisterTime) values (@p0,'730001100',730011,1,now())", old);
            Sql("insert into cloud_download (Music_Id,Music_No,Music_Caption,Music_Singer,Music_Version) values (7300011,'7300011.ts','a','s','1'),(7300012,'7300012.ts','b','s','1')");
            try
            {
                Private(AssignTasks.Int, "FillData", true);
                var added = DataBaseCommon.Int.Query("select savepath,GroupId from cloud_canadd where mid=7300011").Tables[0];
                Assert.Equal(old.ToLower().Replace(".mpg", ".ts"), added.Rows[0]["savepath"]);
                Assert.Equal(1, Convert.ToInt32(added.Rows[0]["GroupId"]));
                Assert.Equal(0, DataBaseCommon.Int.Query("select * from cloud_download where Music_Id=7300012").Tables[0].Rows.Count);
            }
            finally
            {
                Sql("delete from cloud_download where Music_Id in (7300011,7300012)");
                Sql("delete from cloud_canadd where mid=7300011");
                Sql("delete from mediafiles where MediaFile_MediaManage_ID=730011");
                Sql("delete from medias where Media_SerialNo='7300011'");
            }
        }

        [Fact]
        public void SettingCheckWindow_SameDayEndsAtEndTime_WrappedWindowCrossesMidnight()
        {
            int h = DateTime.Now.Hour;
            Func<int, int, bool> stop = (b, e) =>
            {
                ClientSettingHelper.Setting = new ShowCloudSettingInfo { StartTime = (h + b) % 24, EndTime = (h + e) % 24 };
                SettingCheck.Ins.ReadSetting(false);
                return SettingCheck.Ins.IsStop;
            };
            Assert.True(stop(23, 24));                                          // [h-1, h): 已过结束时刻
            Assert.True(stop(1, 2));                                            // 尚未开始
            Assert.False(stop(0, 23));                                          // 跨零点的 [h, h-1)
            Assert.False(stop(1, 1));                                           // 相等: 全天
        }

        [Fact]
        public void CanExec_NeverRunDue_SameDayOrWithinIntervalNot()
        {
            ServiceWork w = Cloud.IISServices.op.DeleteMusic.Ins;
            long keep = w.last_exectime;
            try
            {
                w.last_exectime = 0;
                Assert.True(w.canexec(3600));
                w.last_exectime = Utils.GetUnixTime() - 60;                       // 间隔未到
                Assert.False(w.canexec(3600));
                w.last_exectime = Utils.GetUnixTime() - 2 * 86400;                // 间隔已过, 不同日
                Assert.True(w.canexec(3600));
                w.last_exectime = Utils.GetUnixTime() - 120;                      // 间隔已过, 同一天
                Assert.Equal(Utils.UnixToDateTime(w.last_exectime).Day != DateTime.Now.Day, w.canexec(60));
            }
            finally { w.last_exectime = keep; }
        }

        [Fact]
        public void ServerDiskCheckIsCanMove_ChoosesSecondaryGroupWithRoom_RefusesNameNotNumberOrFileMissing()
        {
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { IsAutoPath = true };
            string f = Path.Combine(Tmp, "7300021.ts");
            File.WriteAllText(f, "x");
            var main = new List<int> { 1 };
            // 从组 2 的服务器 [::1]: 点播盒 /sql/get_disk_stat 由此回答 (IPv4 的 8888 是云平台替身)
            TcpListener box = new TcpListener(IPAddress.IPv6Loopback, 8888);
            box.Start();
            Task.Run(() =>
            {
                string body = "[{\"mp\":\"/video-disk-02\",\"size\":209715200,\"left\":52428800}]"; // KiB: 200 GiB, 50 GiB 可用
                while (true)
                    try
                    {
                        using (TcpClient c = box.AcceptTcpClient())
                        {
                            StreamReader r = new StreamReader(c.GetStream());
                            while (r.ReadLine() != "") { }
                            byte[] b = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            c.GetStream().Write(b, 0, b.Length);
                        }
                    }
                    catch { return; }
            });
            Sql("insert into fileservers (FileServer_ID,FileServer_Group_ID,FileServer_IpAddress,FileServer_IsMainGroup) values (73,2,'[::1]',0)");
            try
            {
                ServerDiskCheck.Ins.QueryFileServers(true);
                MediaOrder m = new MediaOrder { filepath = f, mediano = "7300021", mediaid = 7300021, name = "t", savepath = "", type = 1, GroupID = 1 };
                Assert.True((bool)Private(ServerDiskCheck.Ins, "IsCanMove", m, main, false));
                Assert.Equal(2, m.GroupID);
                Assert.Equal("/video-disk-02/cloudmusic/" + DateTime.Now.ToString("yyyyMM") + "/7300021.ts", m.savepath);
                Assert.Equal(1, DataBaseCommon.Int.Query("select * from cloud_canmove where no='7300021' and groupid=2").Tables[0].Rows.Count);
                // 文件名不是歌曲编号: 不查磁盘就拒绝; 源组的服务器上没有此文件: 拒绝
                Assert.False((bool)Private(ServerDiskCheck.Ins, "IsCanMove", new MediaOrder { filepath = f, mediano = "7300022" }, main, false));
                Assert.False((bool)Private(ServerDiskCheck.Ins, "IsCanMove", new MediaOrder { filepath = Path.Combine(Tmp, "7300023.ts"), mediano = "7300023" }, main, false));
            }
            finally
            {
                box.Stop();
                Sql("delete from fileservers where FileServer_IpAddress='[::1]'");
                Sql("delete from cloud_canmove where no='7300021'");
                ServerDiskCheck.Ins.QueryFileServers(true);
            }
        }
    }
}
