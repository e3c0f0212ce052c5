using System;
using System.IO;
using Cloud.DataAccess;
using Cloud.ShowModels;
using Cloud.Tools.UpDateCheck;
using Cloud.ViewModes;
using Xunit;

namespace Cloud.Tests.UpDateCheck
{
    /// <summary>
    /// 009 CloudUpDate 的检查: MainWindowViewModel (WPF 类型, Mono 下不能载入) 先 ManageHelper.Init (EndPoint 指向云平台
    /// 替身), 再 AppUpdateAccess.GetVersion(本机 CloudClient.exe 的版本), 把结果照 CheckUpData 的样子交给 UpDataInfo.Init;
    /// Init 比较最低可增量升级版本 (uplastversion) 与本机版本, 定下载方式与打开方式
    /// </summary>
    [Collection("karaok")]
    public class UpDataInfoTests
    {
        static UpDataInfo Init(string current, AppVersion v)
        {
            UpDataInfo info = new UpDataInfo { CurrentVersion = current };
            info.Init(v.version, v.versioninfo, (CloudUpDateType)1, v.packurl, "", v.uplastversion, v.clientver);
            return info;
        }

        [Fact]
        public void CheckUpData_CloudVersion_InstalledAtMinimumGetsFileDownload()
        {
            ManageHelper.Init();
            string dir = AppDomain.CurrentDomain.BaseDirectory, client = Path.Combine(dir, "CloudClient.exe");
            File.Copy(Path.Combine(dir, "CloudUpDate.exe"), client, true);        // 同一构建的程序: 版本同客户端
            try
            {
                string current = new UpDataInfo().CurrentVersion;                   // 本机 CloudClient.exe 的文件版本
                Assert.Equal("5.0.0.0", current);
                AppVersion v = new AppUpdateAccess().GetVersion(current);
                UpDataInfo info = Init(current, v);
                Assert.Equal("V5.0.1.0", info.ShowNewVer);
                Assert.Equal(CloudDownType.DOWNFILE, info.DownType);
                Assert.Equal(CloudUpDateType.STARTSET, info.OpenType);
                Assert.EndsWith("CloudClient_5.0.1.0.zip", info.PackUrl);
            }
            finally
            {
                File.Delete(client);
            }
        }

        [Fact]
        public void Init_BelowMinimumOrNoClientExe_FullPackageToDownloadFolder()
        {
            AppVersion v = new AppVersion { version = "5.0.1.0", versioninfo = "a\\r\\nb", uplastversion = "5.0.0.0", packurl = "http://127.0.0.1/p.zip" };
            UpDataInfo below = Init("4.9.0.0", v);
            Assert.Equal(CloudDownType.DOWNPACK, below.DownType);
            Assert.Equal(CloudUpDateType.OPENDOWNDIR, below.OpenType);
            Assert.Equal("a\r\nb", below.NewVersionInfo);
            // 本机版本读不到 (旁边没有 CloudClient.exe): 比较抛错后保持默认的整包下载
            UpDataInfo none = new UpDataInfo { CurrentVersion = null };
            none.Init(v.version, v.versioninfo, CloudUpDateType.STARTCLIENT, v.packurl, "", v.uplastversion, null);
            Assert.Equal(CloudDownType.DOWNPACK, none.DownType);
            Assert.Equal(CloudUpDateType.STARTCLIENT, none.OpenType);
        }
    }
}
