using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using MySql.Data.MySqlClient;
using Xunit;

namespace Cloud.Tests.DataAccess
{
    /// <summary>
    /// 011 经 Thunder 找库: 工作目录下的 "C:\thunder\thunder.ini" (Linux 上是带反斜杠的文件名),
    /// 指向 stubs/db 的启动脚本准备的 MariaDB (karaok, cloud/cloud); Redis 在 127.0.0.1:6379
    /// </summary>
    public class KaraokDb
    {
        public KaraokDb()
        {
            string ini = "C:\\thunder\\thunder.ini";
            if (!File.Exists(ini))
                File.WriteAllText(ini, "[MainServer]\r\nDataBaseServerIp=127.0.0.1\r\nUserName=cloud\r\nPassword=cloud\r\n");
        }
    }

    [CollectionDefinition("karaok")]
    public class KaraokCollection : ICollectionFixture<KaraokDb> { }

    [Collection("karaok")]
    public class DataAccessTests
    {
        [Fact]
        public void Health_MysqlAndRedisOpen()
        {
            Assert.Equal(2, DataBaseCommon.Int.dbtype);
            Assert.True(DataBaseCommon.Int.judgeSqlOpen());
            Assert.True(DataBaseCommon.Int.judgeRedisOpen());
        }

        [Fact]
        public void Settings_SecondEditUpdatesRowAndUnsetDownTimesGetDefaults()
        {
            var sa = new SettingAccess();
            sa.Karaok_EditSetting(new ShowCloudSettingInfo { MoviePath = "/tmp/m1", DownBTime = 3, DownETime = 4 });
            sa.Karaok_EditSetting(new ShowCloudSettingInfo { MoviePath = "/tmp/m2", DownBTime = -1, DownETime = -1 });
            var got = sa.Karaok_GetSetting();
            Assert.Equal("/tmp/m2", got.MoviePath);
            Assert.Equal(0, got.DownBTime);
            Assert.Equal(20, got.DownETime);
        }

        [Fact]
        public void Blacklist_AddListDelete()
        {
            var la = new LocalAccess();
            la.DelBlackList("7000001", null);
            Assert.True(la.AddBackList(new ShowMusic { Music_No = "7000001", Music_Caption = "黑名单歌", Music_SingerName = "某歌手" }));
            int count;
            var page = la.GetBlackList(1, 1000, 1, out count);
            Assert.Contains(page, m => m.Music_No == "7000001" && m.Music_Caption == "黑名单歌");
            Assert.Equal(page.Count, count);
            Assert.True(la.JudgeBlackMusicno(7000001));
            Assert.True(la.DelBlackList("7000001", null));
            Assert.False(la.JudgeBlackMusicno(7000001));
        }

        [Fact]
        public void Blacklist_SingerOnceAndDeletedByName()
        {
            var la = new LocalAccess();
            string singer = "测试歌手" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(la.AddBackList(singer, 2));
            Assert.False(la.AddBackList(singer, 2));
            Assert.True(la.GetBlackSingerList().ContainsKey(singer));
            Assert.True(la.DelBlackList(null, singer, 2));
            Assert.False(la.GetBlackSingerList().ContainsKey(singer));
        }

        static int Queue(DownAccess da, Guid id, int musicid)
        {
            return da.Insert(id, musicid.ToString(), "歌", "手", "国语", "", "1.0", musicid, DateTime.Now, "/tmp/d", "", "100", "0", 0, "0", 0, "100", "", "0", 3);
        }

        [Fact]
        public void DownQueue_InsertDoneAndPurge()
        {
            var da = new DownAccess();
            int musicid = 8100000 + new Random().Next(99999);
            Guid id = Guid.NewGuid();
            Assert.Equal(1, Queue(da, id, musicid));
            Assert.True(da.Exists(musicid.ToString(), musicid));
            Assert.Contains(da.GetDownList(0), d => d.id == id && d.music_optype == 3);
            Assert.Equal(1, da.Update(musicid.ToString(), id, 1));
            Assert.Contains(da.GetDownList(1), d => d.id == id && d.downtime > DateTime.Now.AddMinutes(-5));
            Assert.True(da.Delete(DateTime.Now.AddMinutes(1)) >= 1);
            Assert.DoesNotContain(da.GetDownList(1), d => d.id == id);
        }

        [Fact]
        public void DownQueue_PendingMusicQueuedOnceUntilDone()
        {
            var da = new DownAccess();
            int musicid = 8200000 + new Random().Next(99999);
            Queue(da, Guid.NewGuid(), musicid);
            Assert.Equal(1, Queue(da, Guid.NewGuid(), musicid));
            Assert.Single(da.GetDownList(0), d => d.musicid == musicid);
            da.Update(musicid.ToString(), Guid.Empty, 1);
            Queue(da, Guid.NewGuid(), musicid);
            Assert.Single(da.GetDownList(0), d => d.musicid == musicid);
            Assert.True(da.DeleteDownFile(musicid.ToString()));
        }

        [Fact]
        public void LostFiles_PartLoseBookkeeping()
        {
            var ra = new RecoveryAccess();
            string no = "91" + new Random().Next(99999);
            Assert.Equal(1, ra.InsertPartLoseFile(no, "/video/disk-01/" + no + ".ts", "/tmp/d", 1));
            Assert.Equal(0, ra.InsertPartLoseFile(no, "/video/disk-01/" + no + ".ts", "/tmp/d", 1));
            Assert.True(ra.PartLoseFile().ContainsKey(no));
            Assert.Equal(1, ra.UpdateLoseState(no, 0));
            Assert.False(ra.PartLoseFile().ContainsKey(no));
            Assert.Equal(1, ra.InsertPartLoseFile(no, "/video/disk-01/" + no + ".ts", "/tmp/d", 1));
            ra.EngineDelAllLose(no, 1);
            Assert.False(ra.PartLoseFile().ContainsKey(no));
        }

        [Fact]
        public void LostFiles_AllLoseKeepsOnlySongsInMedias()
        {
            var ra = new RecoveryAccess();
            ra.EngineDelAllLose("6000002");
            Assert.Equal(1, ra.InsertAllLoseFile("6000002", "/video/disk-01/6000002.ts", 1));
            Assert.Equal(1, ra.InsertAllLoseFile("6999999", "/video/disk-01/6999999.ts", 1));
            var lost = ra.AllLostFile();
            Assert.True(lost.ContainsKey("6000002"));
            Assert.False(lost.ContainsKey("6999999"));
            ra.EngineDelAllLose("6000002");
            Assert.False(ra.AllLostFile().ContainsKey("6000002"));
        }

        [Fact]
        public void MovieKeys_DownMovieInRedis()
        {
            var ma = new MovieAccess();
            var movie = new MovieInfo { ID = 990001, Title = "电影" };
            Assert.True(ma.InsertMovieListToRedis("moviedown", "990001", 1));
            Assert.True(ma.InsertDownMovie(movie, new Movie_file { Type = 0, Ktvsavepath = "/m/990001.ts" }, 0));
            Assert.True(ma.InsertDownMovie(movie, new Movie_file { Type = 1, Ktvsavepath = "/m/990001_p.ts" }, 1));
            var got = ma.GetDownMovie(0)["990001"];
            Assert.Contains("/m/990001.ts", got["zhengpian"]);
            Assert.Contains("/m/990001_p.ts", got["pianhua"]);
            Assert.True(ma.RemoveMovieListFromRedis("moviedown", "990001"));
            Assert.True(ma.DeleteMovieInfoToRedis("movie_990001"));
            Assert.False(ma.GetDownMovie(0).ContainsKey("990001"));
        }

        [Fact]
        public void MovieKeys_PushQueueKeepsOneEntryPerMovie()
        {
            var ma = new MovieAccess();
            ma.AddPushDown("990002", "first", "0");
            ma.AddPushDown("990002", "second", "0");
            Assert.Single(ma.GetPushDownList(), v => v == "second" || v == "first");
            Assert.Contains("second", ma.GetPushDownList());
            ma.DelPushDown("990002", "0");
            Assert.DoesNotContain("second", ma.GetPushDownList());
        }

        [Fact]
        public void IIS_MusicRecordInsertListDelete()
        {
            var a = new IISAccess();
            a.DeleteMusicRecord("6000003");
            Assert.Equal(1, a.InsertMusicRecord(new Cloud.ShowModels.local.MusicRecord { R_No = "6000003", R_State = 1, R_MusicSavePath = "/video/disk-01/1/6000003.ts", R_GroupId = 1 }));
            Assert.Equal("/video/disk-01/1/6000003.ts", a.GetMusicRecordList()["6000003"]);
            Assert.Equal(1, a.DeleteMusicRecord("6000003"));
            Assert.False(a.GetMusicRecordList().ContainsKey("6000003"));
        }

        /// <summary>点播系统版本 (sp_ReadNewKaraokVersion, 库中 5.0.1.2) 与所需版本比较</summary>
        [Fact]
        public void IIS_KaraokVersionReadAndCompared()
        {
            var a = new IISAccess();
            Assert.Equal("5.0.1.2", a.ShowKaraokVer("0"));
            Assert.True(a.GetKaraokVersions("5.0.1.2", false));
            Assert.False(a.GetKaraokVersions("5.0.2.0", true));
        }

        [Fact]
        public void IIS_AlwayDownQueuesSurviveRestartExceptRequests()
        {
            var a = new IISAccess();
            a.AddNeedDown("930001", 0);
            a.AddNeedDown("930002", 0);
            a.AddNeedDown("930001", 0);
            Assert.Equal(new[] { "930002", "930001" }, a.GetNeedDownList(0).Where(n => n.StartsWith("9300")));
            a.AddNeedDown("930001.ts", 1);
            a.AddDown("930001", "{\"MusicNo\":\"930001\"}");
            a.DelAlwaykey();
            Assert.Empty(a.GetNeedDownList(0));
            Assert.Contains("930001.ts", a.GetNeedDownList(1));
            Assert.Contains("{\"MusicNo\":\"930001\"}", a.GetDownList());
            a.RemoveNeedDown("930001.ts", 1);
            a.RemoveDown("930001");
            Assert.DoesNotContain("930001.ts", a.GetNeedDownList(1));
            Assert.DoesNotContain("{\"MusicNo\":\"930001\"}", a.GetDownList());
        }

        [Fact]
        public void Tasks_SavedTaskReadBackAndMissingIdGivesEmptyTask()
        {
            var ca = new CloudContentAccess();
            int id = 950000 + new Random().Next(9999);
            Assert.True(ca.TaskSaveSql(new musictask { taskid = id, taskpath = "/tmp/t.ts", filemd5 = "abc", tasktype = 1 }, 1));
            var t = ca.GetTaskSave(id);
            Assert.Equal(new object[] { "/tmp/t.ts", "abc", 1 }, new object[] { t.taskpath, t.filemd5, t.servertype });
            Assert.True(ca.DelCloudTask(id));
            Assert.Null(ca.GetTaskSave(id).taskpath);
        }

        /// <summary>SystemSettingInfo 按名字改值, 新名字以最大 id+1 插入</summary>
        [Fact]
        public void SystemSettinginfo_UpdatesByNameAndInsertsNewName()
        {
            var da = new DownLoadAccess();
            Func<string, DataRowCollection> rows = n => DataBaseCommon.Int.Query("select SettingInfo_ID, SettingInfo_Value from SystemSettingInfo where SettingInfo_Name=@n", new[] { new MySqlParameter("@n", n) }).Tables[0].Rows;
            da.SystemSettinginfo("1", "新增歌曲加载");
            Assert.Equal("1", rows("新增歌曲加载")[0][1].ToString());
            da.SystemSettinginfo("0", "新增歌曲加载");
            Assert.Equal("0", rows("新增歌曲加载")[0][1].ToString());
            DataBaseCommon.Int.ExecuteSql("delete from SystemSettingInfo where SettingInfo_Name=@n", new[] { new MySqlParameter("@n", "测试设置") });
            int next = Convert.ToInt32(DataBaseCommon.Int.Query("select max(SettingInfo_ID)+1 from SystemSettingInfo").Tables[0].Rows[0][0]);
            da.SystemSettinginfo("x", "测试设置");
            Assert.Equal(new object[] { next, "x" }, rows("测试设置")[0].ItemArray);
            DataBaseCommon.Int.ExecuteSql("delete from SystemSettingInfo where SettingInfo_Name=@n", new[] { new MySqlParameter("@n", "测试设置") });
        }

        /// <summary>推送下载的本地歌曲 (点播次数最多者) 在 MySQL 上可查; 云端歌曲表此时为空</summary>
        [Fact]
        public void PushMusic_LocalTopSongsQueryRunsOnMysql()
        {
            Assert.Empty(new MusicAccess().GetLoacPushMusic(5));
        }

        /// <summary>点播盒 (EndPoint.LinuxMuiscAPI) 不可达时加歌星与加歌报失败</summary>
        [Fact]
        public void LinuxMedia_BoxUnreachable_AddsReportFailure()
        {
            string api = EndPoint.LinuxMuiscAPI;
            var lm = new LinuxMediaAccess();
            var singer = new Singer { Singer_Id = 10003, Singer_Name = "测试歌星" };
            try
            {
                EndPoint.LinuxMuiscAPI = "http://127.0.0.1:1";
                Assert.Equal(0, lm.addactors(singer));
                Assert.Equal(0, lm.addmedias(new Music { Music_No = 7000009, Music_Caption = "歌" }, new List<Singer> { singer }, 1, "/tmp/7000009.ts"));
                Assert.Equal(0, lm.addmedias(new Music { Music_No = 7000009, Music_Caption = "歌" }, null, 1, "/tmp/7000009.ts"));
            }
            finally
            {
                EndPoint.LinuxMuiscAPI = api;
            }
        }

        [Fact]
        public void MusicChanage_SimplifiedToTraditionalKeepsCapitals()
        {
            Assert.Equal("張學友ABC", MusicChanage.Int.GetStrChange("张学友ABC"));
        }
    }
}
