using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Cloud.DataAccess;
using Cloud.DownEngine;
using Cloud.DownEngine.DownManage;
using Cloud.DownEngine.op;
using Cloud.FileTransmit.DownManage;
using Cloud.Tests.IISServices;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes;
using Common.cache;
using Common.com;
using MySql.Data.MySqlClient;
using Xunit;

namespace Cloud.Tests.DownEngine
{
    /// <summary>
    /// 004 引擎的工作经其自身代码: 21454 命令, 实时点歌队列, 下载完成按 OpType/FileType 交给各工作
    /// (推送歌曲从云平台替身真实下载并记入 karaok), 设置的时段判断. 库与 Redis 同 011 的测试.
    /// </summary>
    [Collection("karaok")]
    public class CloudEngineTests
    {
        static readonly string dir = Path.Combine(Path.GetTempPath(), "engine-test-" + Guid.NewGuid().ToString("N"));

        static CloudEngineTests()
        {
            DownLoadManage.Instance.InitDownEngine(DownLoadEngine.FTP);     // 同 Main_Load
            ManageHelper.Init();
        }

        static byte[] Send(string cmd, int replyLength)
        {
            using (TcpClient c = new TcpClient("127.0.0.1", 21454))
            {
                byte[] b = Encoding.UTF8.GetBytes(cmd);
                c.GetStream().Write(b, 0, b.Length);
                byte[] reply = new byte[replyLength];
                c.ReceiveTimeout = 10000;
                for (int n = 0; n < replyLength;)
                    n += c.GetStream().Read(reply, n, replyLength - n);
                Thread.Sleep(300);
                return reply;
            }
        }

        [Fact]
        public void Port21454_ParsesCommandLinesAndReplies()
        {
            ServiceSocket s = new ServiceSocket("127.0.0.1", 21454);
            s.CreateServiceSocket();
            s.BindServiceSocket();
            s.ListenServiceSocket(10);
            s.BeginAcceptServiceSocket();
            try
            {
                byte[] status = Send("GetMediaDownLoadInfo musicno:9100001", 4 + 116);
                Assert.Equal(1, BitConverter.ToInt32(status, 0));
                Assert.Equal(2, BitConverter.ToInt32(status, 4));     // 9 开头的云端编号: 状态 2
                Send("DEBUG debug:3", 0);
                Assert.Equal(3, ClassLoger.LogLevel);
                byte[] error = Send("SendMediaDownLoad musicno:abc type:0", 4 + 64);
                Assert.Equal("歌曲编号错误", Encoding.UTF8.GetString(error, 4, 64).TrimEnd('\0'));
            }
            finally
            {
                s.CloseServiceSocket();
                ClassLoger.LogLevel = 0;
            }
        }

        /// <summary>已在下载目录、大小相符的文件一开始就报完成, 不经网络</summary>
        static void CompleteAtOnce(MusicDownLoadInfo info, string file)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, file), new byte[10]);
            info.MusicSize = 10;
            Assert.NotNull(EmuleDown.Instance.AddTask(dir, "http://127.0.0.1:9/" + file, info, true, -1, 1));
        }

        [Fact]
        public void RealTimeRequest_QueuedThenReported_CompletionsGoToTheirWorker()
        {
            IISAccess iis = new IISAccess();
            RedisSortedSet movies = new RedisSortedSet(2);
            try
            {
                AlwayDown.Ins.AddMusicDownInfo(8100001, 0, "room-1", "127.0.0.1");
                Assert.Contains("8100001", iis.GetNeedDownList(0));
                Assert.Equal(0, AlwayDown.Ins.GetMusicStatus(8100001).percent);

                CompleteAtOnce(new MusicDownLoadInfo { MusicID = 8100001, OpType = 2, FileType = "0" }, "8100001.ts");
                Assert.Contains("8100001.ts", iis.GetNeedDownList(1));          // AlwayDown: 等待移到媒体服务器
                Assert.Equal(99, AlwayDown.Ins.GetMusicStatus(8100001).percent);

                CompleteAtOnce(new MusicDownLoadInfo { MusicID = 8100002, OpType = 1, FileType = "3", MovieType = 1 }, "8100002.ts");
                Assert.Contains("8100002", movies.zrang("moviedown", 0, -1));  // PushMovie: 已下电影
            }
            finally
            {
                iis.RemoveNeedDown("8100001", 0);
                iis.RemoveNeedDown("8100001.ts", 1);
                movies.zrem("moviedown", "8100002");
            }
        }

        [Fact]
        public void PushedSong_DownloadsFromStandIn_AndIsRecordedInKaraok()
        {
            LoginInfo li = new OpenAccess().UserLogin("ktvadmin", "ktv123456", "", "127.0.0.1", "5.0.0.0", 0, "", "", out int code, out string msg);
            UserValidateInfo.ValidInfo = new UserValidKey { uid = li.uid.ToString(), uname = li.uname, validkey = li.validkey, storeid = li.storeid.ToString() };
            Global.Instance.StoreId = li.storeid;
            Global.Instance.UID = li.uid;
            MySqlParameter no = new MySqlParameter("@no", 1000005);
            DataBaseCommon.Int.ExecuteSql("delete from Cloud_DownLoad where Music_Id=@no", no);
            EmuleDown engine = EmuleDown.Instance;
            ManualResetEventSlim done = new ManualResetEventSlim();
            DownLoadHandler h = (s, a) => { if (a.MusicInfo.MusicID == 1000005) done.Set(); };
            DownLoadManage.Instance.OnDownComplete += h;
            try
            {
                Assert.NotNull(engine.AddTask(dir, "", new MusicDownLoadInfo { MusicID = 1000005, OpType = 1, FileType = "0" }, true, -1, 1));
                Assert.True(done.Wait(30000));
                Assert.True(File.Exists(Path.Combine(dir, "1000005.ts")));
                Assert.Equal("1000005.ts", DataBaseCommon.Int.GetSingle("select Music_No from Cloud_DownLoad where Music_Id=@no", new MySqlParameter("@no", 1000005)));
            }
            finally
            {
                DownLoadManage.Instance.OnDownComplete -= h;
                Global.Instance.Clear();
            }
        }

        [Fact]
        public void SettingCheck_HourWindows_StartInEndOutAndWrapPastMidnight()
        {
            int h = DateTime.Now.Hour;
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { StartTime = h, EndTime = h + 1, DownBTime = (h + 1) % 24, DownETime = (h + 2) % 24 };
            SettingCheck.Ins.ReadSetting(false);
            Assert.False(SettingCheck.Ins.IsStop);
            Assert.True(SettingCheck.Ins.IsDownStop);

            ClientSettingHelper.Setting = new ShowCloudSettingInfo { StartTime = (h + 1) % 24, EndTime = h, DownBTime = h, DownETime = h };
            SettingCheck.Ins.ReadSetting(false);
            Assert.True(SettingCheck.Ins.IsStop);       // 跨午夜, 只缺这一小时
            Assert.False(SettingCheck.Ins.IsDownStop);  // 起止相同: 全天
        }

        [Fact]
        public void ServerDisk_GroupsAndMainGroupOnOnePass_SelectDiskChoosesTheMainDisk()
        {
            // 006 的 21452 答组 (127.0.0.1, 主组 1); 点播盒替身 8888 答其磁盘 /video/disk-01
            UserHost host = UserHost.StartInDomain("iis-engine");
            ServerDisk.Ins.start();
            try
            {
                // 如 SelectDisk: 组一出现就选盘
                Assert.True(SpinWait.SpinUntil(() => ServerDisk.Ins.File_Dict != null && ServerDisk.Ins.File_Dict.Count > 0, 30000));
                SettingCheck.Ins.GetMainDisc();
                Assert.Equal(new[] { "/video/disk-01" }, (List<string>)typeof(SettingCheck).GetField("maindisclist", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SettingCheck.Ins));
            }
            finally
            {
                ServerDisk.Ins.stop();
                host.Stop();
            }
        }
    }
}
