using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cloud.ShowModels.Json;
using Cloud.Tests.Nginx;
using Cloud.UpdateSong;
using Common.com;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Cloud.Tests.UpdateSong
{
    /// <summary>
    /// 在读 CloudUpdateSong.exe.config 的 AppDomain 中, 如 DownLoadHelper 那样以 WcfService 打开磁盘接口 (21455/disk)
    /// </summary>
    public class DiskHost : MarshalByRefObject
    {
        readonly WcfService wcf = new WcfService();

        public void Start() { wcf.Start(); }

        public void Stop() { wcf.Stop(); }
    }

    public class DiskServiceFixture : IDisposable
    {
        // 不放在 /tmp: createfiles 遍历整个磁盘, 其它测试同时在 /tmp 中删除的目录会使该层遍历中途停止
        public readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "disk-test-" + Guid.NewGuid().ToString("N"));
        public readonly NginxHost Nginx;
        public readonly string NginxEndPoint;
        readonly AppDomain domain;
        readonly DiskHost host;

        public DiskServiceFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "www"));
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            domain = AppDomain.CreateDomain("disk", null, new AppDomainSetup { ApplicationBase = baseDir, ConfigurationFile = baseDir + "CloudUpdateSong.exe.config" });
            host = (DiskHost)domain.CreateInstanceAndUnwrap(typeof(DiskHost).Assembly.FullName, typeof(DiskHost).FullName);
            host.Start();
            Nginx = (NginxHost)AppDomain.CreateDomain("nginx-disk", null, new AppDomainSetup { ApplicationBase = baseDir })
                .CreateInstanceAndUnwrap(typeof(NginxHost).Assembly.FullName, typeof(NginxHost).FullName);
            NginxEndPoint = Nginx.Start(Path.Combine(Root, "www"));
            for (int i = 0; i < 100 && string.IsNullOrEmpty(DiskServiceTests.Get("")); i++)
                Thread.Sleep(200);
        }

        public void Dispose()
        {
            host.Stop();
            // AppDomain 不卸载: Mono 6.8 卸载后测试宿主会在本机代码中崩溃 (SIGSEGV)
            Directory.Delete(Root, true);
        }
    }

    public class DiskServiceTests : IClassFixture<DiskServiceFixture>
    {
        readonly DiskServiceFixture fx;

        public DiskServiceTests(DiskServiceFixture fx) { this.fx = fx; }

        public static string Get(string op)
        {
            return HttpUtils.Ins.GET("http://127.0.0.1:21455/disk/" + op, 10000);
        }

        static JsonT<int> GetT(string op) { return JsonHelper.DeserializeObject<JsonT<int>>(Get(op)); }

        static T Until<T>(Func<T> get, Func<T, bool> done)
        {
            T v = get();
            for (int i = 0; i < 600 && !done(v); i++, v = get())
                Thread.Sleep(200);
            return v;
        }

        string NewFile(string name, string text)
        {
            string path = Path.Combine(fx.Root, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Hello_diskinfo_filelength_exists_and_readdiskstate_answer_as_010_reads_them()
        {
            Assert.Contains("<a href=\"http://127.0.0.1:21455/disk/diskinfo?disk=\">", Get(""));

            Dictionary<string, object> all = JsonHelper.DeserializeObject<Dictionary<string, object>>(Get("diskinfo?disk="));
            Assert.Equal(1, all["code"]);
            Assert.True(Convert.ToInt64(((Dictionary<string, object>)((ArrayList)all["matches"])[0])["size"]) > 0);
            Assert.Equal(0, JsonHelper.DeserializeObject(Get("diskinfo?disk=" + fx.Root + "/nosuch"))["code"]);

            string song = NewFile("8001234.mpg", "hello ktv song");
            Dictionary<string, object> len = JsonHelper.DeserializeObject<Dictionary<string, object>>(Get("filelength?file=" + song));
            Assert.Equal(14, ((Dictionary<string, object>)((ArrayList)len["matches"])[0])["size"]);
            Assert.Equal("文件不存在", JsonHelper.DeserializeObject(Get("filelength?file=" + song + ".x"))["msg"]);
            Assert.Equal(1, GetT("exists?file=" + song).result);
            Assert.Equal(0, GetT("exists?file=" + song + ".x").result);

            string ini = Path.Combine(Environment.CurrentDirectory, @"C:\thunder\ktv\ktvsvr\DiskCheck.ini");
            File.WriteAllText(ini, "[DISKSYNC]\r\nSYNC_Flg=1\r\n");
            try { Assert.Equal(1, GetT("readdiskstate").result); }
            finally { File.Delete(ini); }
        }

        [Fact]
        public void Delfile_removes_the_file_and_unpackfile_unzips_then_deletes_the_zip()
        {
            string song = NewFile("8001234.mpg", "x");
            File.SetAttributes(song, FileAttributes.ReadOnly);
            Assert.Equal(1, JsonHelper.DeserializeObject(Get("delfile?file=" + song))["code"]);
            Assert.False(File.Exists(song));

            string src = Path.GetDirectoryName(NewFile("a.txt", "in the zip"));
            string zip = Path.Combine(fx.Root, "pack.zip");
            new FastZip().CreateZip(zip, src, false, null);
            string unpath = Path.Combine(fx.Root, "unpacked");
            Assert.Equal(1, GetT("unpackfile?file=" + zip + "&unpath=" + unpath).result);
            Assert.Equal("in the zip", File.ReadAllText(Path.Combine(unpath, "a.txt")));
            Assert.False(File.Exists(zip));
            Assert.Equal("需要解压的文件不存在", GetT("unpackfile?file=" + zip + "&unpath=" + unpath).msg);
        }

        [Fact]
        public void Move_pulls_the_file_from_a_running_015_and_then_reports_it_present()
        {
            File.WriteAllText(Path.Combine(fx.Root, "www", "8005678.mpg"), "moved song");
            string file = Path.Combine(fx.Root, "moved", "8005678.mpg");
            string url = "http://" + fx.NginxEndPoint + "/8005678.mpg";
            fx.Nginx.AcceptOne();
            fx.Nginx.AcceptOne();
            Assert.Equal(2, GetT("move?file=" + file + "&url=" + url + "&isexec=0").result);
            Until(() => File.Exists(file), done => done);
            Assert.Equal("moved song", File.ReadAllText(file));
            Assert.Equal(1, GetT("move?file=" + file + "&url=" + url + "&isexec=0").result);
        }

        [Fact]
        public void Move_is_refused_when_the_download_would_leave_under_1_GiB_free()
        {
            string big = Path.Combine(fx.Root, "www", "8009999.mpg");
            using (FileStream fs = File.Create(big))
                fs.SetLength(new DriveInfo(fx.Root).AvailableFreeSpace);
            fx.Nginx.AcceptOne();
            JsonT<int> r = GetT("move?file=" + Path.Combine(fx.Root, "full", "8009999.mpg") + "&url=http://" + fx.NginxEndPoint + "/8009999.mpg&isexec=0");
            Assert.Equal(3, r.result);
            Assert.EndsWith("空间不足或磁盘不存在无法移动", r.msg);
        }

        [Fact]
        public void Createfiles_lists_the_songs_on_disk_and_getallfiles_returns_the_list()
        {
            string name = "s" + Guid.NewGuid().ToString("N");
            string song = NewFile(name + ".mpg", "x");
            string list = name + ".txt";
            Assert.Equal("0", Get("getallfiles?file=" + list));
            Assert.Equal(1, GetT("createfiles?file=" + list).result);
            string text = Until(() => Get("getallfiles?file=" + list), t => t.Contains(song));
            Assert.Contains(name + "|" + song + "\r\n", text.Replace(Environment.NewLine, "\r\n"));
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, list));
        }
    }
}
