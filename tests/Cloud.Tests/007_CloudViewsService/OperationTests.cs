using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Cloud.ViewModes.ViewService;
using Common.com;
using Xunit;

namespace Cloud.Tests.ViewsService
{
    /// <summary>
    /// 007 CloudMusicService 的 Operation: 各作业先等几分钟到几小时, 这里直接调用它每轮调用的方法, 对着 MariaDB (karaok)
    /// 与云平台替身 (stubs/CloudStandIn). 服务弹出的消息 (MessageBlock) 经 Trace 写出, 这里收下
    /// </summary>
    [Collection("karaok")]
    public class OperationTests
    {
        static OperationTests() { ManageHelper.Init(); }

        class Shown : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string m) { Text.Append(m); }
            public override void WriteLine(string m) { Text.AppendLine(m); }
        }

        static string Capture(Action pass)
        {
            Shown shown = new Shown();
            Trace.Listeners.Add(shown);
            try { pass(); }
            finally { Trace.Listeners.Remove(shown); }
            return shown.Text.ToString();
        }

        static DataRowCollection Rows(string sql) { return DataBaseCommon.Int.Query(sql).Tables[0].Rows; }

        [Fact]
        public void RefDataBase_OnlyInsideTheHours_TakesTheCloudSingerLibraryIntoActors_AndRecordsBothMaterials()
        {
            // 替身的点播库资料: 11 歌曲 (type 3), 12 歌星 (type 4)
            DataBaseCommon.Int.ExecuteSql("delete from Cloud_Material where mid in (11,12)");
            DataBaseCommon.Int.ExecuteSql("update actors set Actor_No='10001', Actor_PictureFilePath='dlj.jpg' where Actor_Name='邓丽君'");
            SettingAccess sa = new SettingAccess();
            int h = DateTime.Now.Hour;
            sa.EditSetting("开始时间", (h + 1) % 24);
            sa.EditSetting("结束时间", (h + 2) % 24);
            LibraryRefViewModel.Ins.UpdateMediaInfo();
            Assert.Empty(Rows("select mid from Cloud_Material where mid in (11,12)"));

            sa.EditSetting("开始时间", 0);
            sa.EditSetting("结束时间", 0);                                // 开始等于结束: 全天
            LibraryRefViewModel.Ins.UpdateMediaInfo();
            Assert.Equal(new[] { "11 3 1 2", "12 4 1 2" }, Rows("select mid, type, state, operation from Cloud_Material where mid in (11,12) order by mid")
                .Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            Assert.Equal(new object[] { "1", "dlj", "dlj.jpg" }, Rows("select Actor_No, Actor_JianPin, Actor_PictureFilePath from actors where Actor_Name='邓丽君'")[0].ItemArray);
            Assert.Empty(Rows("select 1 from actors where Actor_Name='张学友'"));   // 只改本店已有的歌星
            Assert.Empty(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"library\")));
        }

        [Fact]
        public void GetMsgData_ShowsTheStoresMessagesInState1Only()
        {
            Global.Instance.StoreId = 501;
            string shown = Capture(ClientMsgViewModel.Ins.Query);
            Assert.Contains("本周新增歌曲 2 首。", shown);
            Assert.DoesNotContain("贵店曲库服务将于年底到期。", shown);
        }

        [Fact]
        public void GetDriveInfo_ReadsTheVodBoxDisks_WarnsWhenAllHaveAtMost10GiBFree()
        {
            // 替身的点播盒 (8888) 把本机 "/" 所在的文件系统报作 /video/disk-01
            long free = DiskCheckViewModel.Ins.GetFileServerDisk("127.0.0.1", "")["/video/disk-01"];
            Assert.InRange(free, new DriveInfo("/").AvailableFreeSpace - (1L << 28), new DriveInfo("/").AvailableFreeSpace + (1L << 28));
            Assert.Equal(free <= 10L << 30, Capture(MusicUpdateViewModel.Ins.ServerDiskMsg).Contains("您的服务器[127.0.0.1]空间已不足10G"));
        }

        [Fact]
        public void MediaClickCount_UploadsNothingWithoutTheDongle()
        {
            Assert.Equal("", Utils.DogName);
            Assert.Equal(0, MediaClickViewModel.Instance.UploadData());
        }

        [Fact]
        public void CheckUpdate_StoresTheSongSetupAddress_ThenFetchesTheNewerClientPack()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory, client = Path.Combine(dir, "CloudClient.exe");
            string pack = Path.Combine(dir, "cloudUpdate") + @"\CloudClient_5.0.1.0.zip";
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { HostIp = "127.0.0.1" };
            new LocalAccess().Karaok_AddSongVersion("old", "4.0.0.0");
            File.Delete(client);
            DetectUpdateViewModel.Instance.StartDetect();                        // 没有装客户端: 只存地址
            Assert.Equal(new object[] { "http://127.0.0.1:21456/" + dir.TrimEnd('/') + "/SongSetup.exe", "4.0.0.0" },
                Rows("select url, version from Cloud_SongVersion")[0].ItemArray);

            File.Copy(Path.Combine(dir, "CloudDebug.exe"), client);               // 装了 5.0.0.0 版的客户端
            try
            {
                DetectUpdateViewModel.Instance.StartDetect();
                DataRow row = Rows("select url, version from Cloud_SongVersion")[0];
                Assert.EndsWith("/5.0.1.0/SongSetup.exe", (string)row["url"]);
                Assert.Equal("5.0.1.0", row["version"]);
                Assert.True(new FileInfo(pack).Length > 0);
            }
            finally
            {
                File.Delete(client);
                File.Delete(pack);
            }
        }
    }
}
