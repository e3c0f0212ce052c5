using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.UpLoad;
using Cloud.ShowModels;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Xunit;

namespace Cloud.Tests.Views
{
    /// <summary>
    /// 001 CloudClient 各页按钮之下的非 WPF 部分 (WPF 在 Mono 下不能载入): 每个测试从按钮处理函数调入 010/011/013 的那一步开始.
    /// 启动时的 ManageHelper.Init 设好 EndPoint (云平台替身 stubs/CloudStandIn); 库为 stubs/db 的 MariaDB, 故在 karaok 集合里依次运行
    /// </summary>
    [Collection("karaok")]
    public class ClientJobTests
    {
        static readonly string Tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "client-test-" + Guid.NewGuid().ToString("N"))).FullName;

        static ClientJobTests()
        {
            ManageHelper.Init();
        }

        static void SignIn()
        {
            LoginViewModel lvm = new LoginViewModel { UserName = "ktvadmin", PassWord = "ktv123456" };
            lvm.LoginCmd.Execute(true);
            Assert.Equal(1001, Global.Instance.UID);
        }

        /// <summary>登录窗口: 云平台登录后填登录状态; 主窗口 "退出" 清空</summary>
        [Fact]
        public void LoginThenLogout_FillsAndClearsSession()
        {
            LoginViewModel lvm = new LoginViewModel { UserName = "ktvadmin", PassWord = "wrong" };
            lvm.LoginCmd.Execute(true);
            Assert.False(string.IsNullOrEmpty(lvm.Message));
            SignIn();
            Assert.Equal(new[] { 501, -1 }, new[] { Global.Instance.StoreId, Global.Instance.MealType }); // 替身不给套餐
            Assert.False(string.IsNullOrEmpty(UserValidateInfo.ValidInfo.validkey));
            Assert.True(Global.Instance.IsLogin);
            new LoginViewModel().LogOutCmd.Execute(true);
            Assert.Equal(new[] { 0, 0 }, new[] { Global.Instance.UID, Global.Instance.StoreId });
        }

        /// <summary>ThunderMusic 页翻页 (ThunderMusicViewModel → GetThunderMusicList); 搜索框回车 (QueryResultViewModel): 关键字分页</summary>
        [Fact]
        public void BrowseThunderPagesAndSearchKeyword()
        {
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { DepotType = 1, IsNormal = true };
            ObservableCollection<ShowMusic> page = new MusicAccess().GetThunderMusicList(2, 3, 1, true, out int total);
            Assert.Equal(3, page.Count);
            Assert.True(total > 6);

            QueryResultViewModel q = QueryResultViewModel.Instance;
            ManualResetEventSlim done = new ManualResetEventSlim();
            EventHandler<CustomEventArgs<int>> h = (s, e) => done.Set();
            q.LoadComplete += h;
            try
            {
                q.KeyWord = "beyond"; q.PageIndex = 1;
                q.QueryCommand.Execute(true);
                Assert.True(done.Wait(10000));
                Assert.Equal(2, q.PageCount);
                Assert.All(q.Musics, m => Assert.Equal("Beyond", m.Music_SingerName));
                Assert.Equal(2, q.Musics.Count);
            }
            finally { q.LoadComplete -= h; }
        }

        /// <summary>
        /// 曲库页 "下载": DownLoadHelper.Add 过了下载门槛后对每首歌调用的 DownLoad (Add 里标记 WPF 类型的列表页, Mono 下不能载入):
        /// 向云平台取下载地址, eMule 引擎 (替身) 下完; 启动时接上的完成事件把下载记录记为完成
        /// </summary>
        [Fact]
        public void DownloadButton_QueuesSongEmuleFetchesItCompletionRecorded()
        {
            SignIn();
            ClientSettingHelper.Setting = new ShowCloudSettingInfo { DepotType = 1, IsNormal = true, DownLoadPath = Tmp, HostIp = "127.0.0.1" };
            DownLoadManage m = DownLoadManage.Instance;
            m.AppType = 1;
            m.InitDownEngine(DownLoadEngine.FlashDown);
            EmuleDownViewModel.Instance.StartEngine();
            new DownAccess().DeleteDownFile("1000005");

            ShowMusic song = new MusicAccess().GetMusicInfo("1000005", 1, true, 501, 1001).Single();
            ManualResetEventSlim done = new ManualResetEventSlim();
            DownLoadHandler h = (s, a) => { if (a.MusicInfo.MusicNo == "1000005") done.Set(); };
            m.OnDownComplete += h;
            try
            {
                Assert.Equal(1, DownLoadHelper.Instance.DownLoad(song, true));
                Assert.Equal("4", song.Operation);                 // 已入下载队列
                Assert.True(done.Wait(30000));                     // StartEngine 先接上完成事件, 故记录已记完成
                Assert.True(new FileInfo(Path.Combine(Tmp, "1000005.ts")).Length > 0);
                Assert.Contains(new DownAccess().GetDownList(1), d => d.musicno == "1000005");
                Assert.Equal(Path.Combine(Tmp, "1000005"), DataBaseCommon.Int.GetSingle("select Music_DownPath from Cloud_Music where Music_No=@no", new MySql.Data.MySqlClient.MySqlParameter("@no", 1000005))); // 曲库记下的歌曲路径
            }
            finally { m.OnDownComplete -= h; }
        }

        /// <summary>启动第 4 步 (EmuleDownViewModel.Load): 未下完的下载记录以暂停装回下载队列 (全部开始时才开始), 已在队列里的不重复装</summary>
        [Fact]
        public void Startup_LoadPutsPendingDownloadRecordsBackInQueue()
        {
            DownLoadManage.Instance.AppType = 1;
            DownAccess da = new DownAccess();
            int musicid = 8300000 + new Random().Next(99999);
            Guid id = Guid.NewGuid();
            da.Insert(id, musicid.ToString(), "歌", "手", "国语", "", "1.0", musicid, DateTime.Now, Tmp, "", "100", "0", 0, "0", 0, "100", "", "0", 0);
            try
            {
                Assert.True((int)EmuleDownViewModel.Instance.Load() >= 1);
                Assert.Equal(id, DownLoadManage.Instance.DownAbsDict[musicid + "_0"].MusicInfo.ID);
                Assert.Equal(Cloud.FileTransmit.EmuleDownLoad.EPartFileStatus.PS_PAUSED, DownLoadManage.Instance.DownAbsDict[musicid + "_0"].Tstatus); // 记录里是 0 (正在下载)
                int queued = DownLoadManage.Instance.DownList.Count;
                EmuleDownViewModel.Instance.Load();
                Assert.Equal(queued, DownLoadManage.Instance.DownList.Count);
            }
            finally
            {
                DownLoadManage.Instance.ChangeDownList(DownLoadManage.Instance.DownAbsDict[musicid + "_0"], DownLoadManage.ListOp.remove);
                da.DeleteDownFile(musicid.ToString());
            }
        }

        /// <summary>上传页 "上传" (UploadMusicViewModel.UploadFile 之下): 向云平台取上传目录, 文件 PUT 到上传主机 (替身); 完成后 "保存" 记上传记录</summary>
        [Fact]
        public void UploadButton_PathFromCloudFilePutThenRecordSaved()
        {
            string rpath = new UploadMusicAccess().GetUploadPath(1001, 501);
            Assert.Equal("/upload/501/1001/", rpath);

            string file = Path.Combine(Tmp, "海阔天空-Beyond-粤语-流行.mp3");
            File.WriteAllBytes(file, Enumerable.Range(0, 256000).Select(i => (byte)i).ToArray());
            MemberUploadManager up = MemberUploadManager.Instance;
            ManualResetEventSlim done = new ManualResetEventSlim();
            UpLoadInfo info = null;
            MyEventHandler h = (s, e) => { info = (UpLoadInfo)s; done.Set(); };
            up.OnComplete += h;
            up.OnError += h;
            try
            {
                up.Init(ManageHelper.UploadHost, 0);                 // 云平台替身的上传主机
                up.AddUpLoad(file, rpath);
                Assert.True(done.Wait(10000));
                Assert.Equal(UpLoadState.Complete, info.State);
                Assert.Equal(256000, info.ReadySize);
            }
            finally { up.OnComplete -= h; up.OnError -= h; }

            string name = "上传" + Guid.NewGuid().ToString("N").Substring(0, 6);
            UploadMusicAccess ua = new UploadMusicAccess();
            Assert.True(ua.AddUploadMusic(new ShowUploadMusic { Upload_Name = name, Upload_Singer = "Beyond", Upload_Path = rpath + Path.GetFileName(file), Upload_Uid = 1001, Upload_Size = 256000 }, 501));
            Assert.Contains(ua.GetUploadMusic(1001, 501, 1, 100, -1, out int count), u => u.Upload_Name == name);
        }

        /// <summary>设置窗口 "保存" (SettingViewModel.SaveCommand): 不自动选路径时主组路径必填 (通过后的保存见 010 的 SaveSetting 测试)</summary>
        [Fact]
        public void SettingsSave_RequiresMainPathWhenNotAuto()
        {
            SettingViewModel svm = SettingViewModel.Int;
            ManualResetEventSlim done = new ManualResetEventSlim();
            bool saved = false;
            string tip = null;
            EventHandler<CustomEventArgs<bool>> h = (s, e) => { saved = e.Result; done.Set(); };
            EventHandler<Cloud.Foundations.MessageBoxArgs> t = (s, e) => tip = e.Message;
            svm.SaveComplete += h;
            svm.OnShowMessageBox += t;
            try
            {
                svm.Setting = new ShowCloudSettingInfo { HostIp = "127.0.0.1", DownLoadPath = Tmp, IsAutoPath = false, MainPath = "" };
                svm.SaveCommand.Execute(false);
                Assert.True(done.Wait(10000));
                Assert.False(saved);
                Assert.Contains("不能为空", tip);
            }
            finally
            {
                svm.SaveComplete -= h; svm.OnShowMessageBox -= t;
            }
        }
    }
}
