using System;
using System.IO;
using System.Linq;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Common.com;
using Xunit;

namespace Cloud.Tests.DataAccess
{
    /// <summary>
    /// 011 的云端调用对云平台替身 (stubs/CloudStandIn/start.sh 启动, .ci/run 在测试前运行);
    /// EndPoint.* 如 010 ManageHelper.Init 所设 (ServerHost http://service.cloud-api.example, 登录走 https);
    /// GetMusicUrl 经 IISAccess 读库, 故与库测试同一集合 (先有 thunder.ini)
    /// </summary>
    [Collection("karaok")]
    public class CloudStandInTests
    {
        const string Password = "ktv123456";

        static CloudStandInTests()
        {
            string uri = "http://service.cloud-api.example/";
            EndPoint.OpenAddress = uri.Replace("http", "https") + "OpenService.aspx";
            EndPoint.MusicAddress = uri + "MusicService.aspx";
            EndPoint.AppUpdateAddress = uri + "AppUpdateService.aspx";
            EndPoint.SingerAddress = uri + "SingerService.aspx";
        }

        static LoginInfo Login(string password, out int code, out string msg)
        {
            return new OpenAccess().UserLogin("ktvadmin", password, "", "127.0.0.1", "5.0.0.0", 0, "", "", out code, out msg);
        }

        [Fact]
        public void UserLogin_ListedAccount_GetsSessionKey()
        {
            LoginInfo li = Login(Password, out int code, out string msg);
            Assert.Equal(2, code);
            Assert.Equal(1001, li.uid);
            Assert.Equal(501, li.storeid);
            Assert.False(string.IsNullOrEmpty(li.validkey));
            Assert.Equal(0, li.Wpayment);
        }

        [Fact]
        public void UserLogin_WrongPassword_Refused()
        {
            Assert.Null(Login("wrong", out int code, out string msg));
            Assert.NotEqual(2, code);
            Assert.False(string.IsNullOrEmpty(msg));
        }

        [Fact]
        public void GetMusicInfo_KeywordAndPage_PagesMatches()
        {
            var page = new MusicAccess().GetMusicInfo("beyond", 2, 1, 1, 0, true, 501, 1001, out int count);
            Assert.Equal(2, count);
            Assert.Single(page);
            Assert.Equal("Beyond", page[0].Music_SingerName);
            Assert.Contains(page[0].Music_No, new[] { "1000004", "1000005" });
        }

        /// <summary>搜索框提示 (getkeywordlist): 含关键词的歌名与歌星名</summary>
        [Fact]
        public void GetKeyWordList_NamesSongsAndSingersWithKeyword()
        {
            var names = new MusicAccess().GetKeyWordList("guang", 0, 501, 1001).Select(k => k.SearchText).OrderBy(n => n);
            Assert.Equal(new[] { "光辉岁月", "广岛之恋", "光良" }.OrderBy(n => n), names);
        }

        /// <summary>歌星页 (getsingerlist_new): 按类别筛选后分页, total 为全部条数</summary>
        [Fact]
        public void GetSinger_TypeAndPage_PagesMatches()
        {
            var page = new SingerAccess().Karaok_GetSinger(2, 2, "", "港台男歌星", 0, out int count);
            Assert.Equal(4, count);
            Assert.Equal(new[] { "光良", "张洪量" }, page.Select(x => x.Singer_Name));
        }

        [Fact]
        public void GetMusicUrl_SignedIn_LinkServesFileWithMd5()
        {
            LoginInfo li = Login(Password, out int code, out string msg);
            UserValidateInfo.ValidInfo = new UserValidKey { uid = li.uid.ToString(), uname = li.uname, validkey = li.validkey, storeid = li.storeid.ToString() };
            var access = new MusicAccess();
            MusicLink link = access.GetMusicUrl("1000004", 1, "ts", out msg, "1");
            Assert.EndsWith("/media/1000004.ts", link.Music_Link);
            string md5 = access.GetMusicUrlMD5(link.Music_Link, out long length);
            Assert.Equal(link.Music_md5, md5);
            Assert.Equal(link.Music_Size, length);
        }

        [Fact]
        public void GetMusicUrl_StaleKey_GivesErrorLink()
        {
            UserValidateInfo.ValidInfo = new UserValidKey { uid = "1001", uname = "ktvadmin", validkey = "stale", storeid = "501" };
            MusicLink link = new MusicAccess().GetMusicUrl("1000004", 1, "ts", out string msg, "1");
            Assert.Equal("error", link.Music_Link);
            Assert.False(string.IsNullOrEmpty(msg));
        }

        [Fact]
        public void GetVersion_ReturnsNewestReleasedVersion()
        {
            AppVersion v = new AppUpdateAccess().GetVersion("5.0.0.0");
            Assert.Equal("5.0.1.0", v.version);
            Assert.EndsWith("CloudClient_5.0.1.0.zip", v.packurl);
        }
    }
}
