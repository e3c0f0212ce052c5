/*
 * Keeps a Windows service installed, running, set to automatic start and matching the build the
 * cloud reports as current. start queues a loop on the thread pool that ticks once a second. A
 * full check runs once the shared counter reaches 86400, so about once a day; the first check
 * comes about 300 seconds after start. Each check compares the local executable's file version and
 * MD5 with the cloud info, downloads and swaps in a new file when needed, and then installs or
 * repairs the service. stop clears the flag the loop tests, so the loop ends after its current
 * tick.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using Common.com;
namespace Cloud.IISServices.op
{
    /// <summary>
    /// 自检 服务
    /// </summary>
    class CheckUpgradeService : IWork
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        const string servername = "UpgradeService";
        /// <summary>
        /// 服务路径
        /// </summary>
        const string filepath = @"C:\thunder\ktvservice\UpgradeService.exe";
        /// <summary>
        /// 工作状态
        /// </summary>
        bool IsWord = true;
        /// <summary>
        /// 临时文件夹
        /// </summary>
        string tmppath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "UpgradeService.exe");
        /// <summary>
        /// Every install, stop, kill, start and start-type call goes through this wrapper for the
        /// service named by servername.
        /// </summary>
        WinServiceUtils _server = new WinServiceUtils(servername);
        public void start()
        {
            // Starting at 86100 rather than 0 brings the first check forward: 300 increments reach
            // 86400, so the first check comes after about 300 one-second sleeps.
            int times = 86100;
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback((e) =>
            {
                while (IsWord)
                {
                    try
                    {
                        // times is captured by the lambda and shared across iterations;
                        // incrementing before the sleep means exactly 86400 ticks separate checks
                        // once the counter is reset.
                        int time = ++times;
                        
                        Thread.Sleep(1000);
                        if (time < 86400) continue;
                        // Resetting before the check means a failed check is not retried until a
                        // full cycle later.
                        times = 0;
                        //检测升级服务是否安装
                        bool IsInstall = _server.IsInstall();
                        // Defaults to true, so when the executable is missing a download is
                        // attempted whenever the cloud info carries a url.
                        bool isupgrade = true;
                        //云端获最新本地版本信息
                        Dictionary<string, object> appinfo = _server.getupgradeappinfo();
                        ClassLoger.DEBUG("CloudIISServices", "CheckUpgradeService", "执行服务");
                        //文件是否存在
                        if (File.Exists(filepath))
                        {
                            //比较文件版本
                            Version v1 = new Version(FileVersionInfo.GetVersionInfo(filepath).FileVersion);
                            if (appinfo.Keys.Contains("version") && new Version(ValidHelper.ToStr(appinfo["version"])).CompareTo(v1) <= 0)
                            {
                                isupgrade = false;
                            }
                            else
                            {
                                //比较MD5值
                                string md5 = Common.com.Utils.GetFileMD5(filepath);
                                // Reached when the cloud gives no version or a newer one; a
                                // matching hash still skips the upgrade. The local hash is
                                // lower-cased, but the cloud value is compared as given.
                                if (appinfo != null && appinfo.ContainsKey("md5") && md5.ToLower().Equals(appinfo["md5"].ToString()))
                                {
                                    isupgrade = false;
                                }
                            }
                        }
                        if (isupgrade && appinfo != null && appinfo.ContainsKey("url"))
                        {
                            if (IsInstall)
                            {
                                // The service is stopped and its process killed first, because
                                // Windows will not let a running executable be replaced.
                                _server.Stop();
                                _server.Kill("UpgradeService.exe");
                            }
                            string url = appinfo["url"].ToString();
                            Common.com.HttpUtils.Ins.DownFile(url, tmppath, false);
                            // The download replaces the executable only when its MD5 matches the
                            // cloud value, ignoring case.
                            if (string.Compare(Common.com.Utils.GetFileMD5(tmppath), appinfo["md5"].ToString(), true) == 0)//md5检测
                            {
                                if (File.Exists(tmppath))
                                {
                                    File.Delete(filepath);
                                }
                                // File.Move fails if the destination exists, which is why filepath
                                // is deleted first.
                                File.Move(tmppath, filepath);
                            }
                            Thread.Sleep(1000);
                        }
                        //开始检测服务是否安装
                        if (!IsInstall)
                        {
                            //创建服务
                            ClassLoger.DEBUG("CloudIISServices", "CheckUpgradeService", "安装服务");
                            // The service is started only if creating it from filepath succeeded.
                            if (_server.Create(filepath))
                            {
                                _server.Start();
                            }
                        }
                        else
                        {
                            //检测启动类型
                            if (_server.GetWindowsServiceStartType() != (int)ServiceStartMode.Automatic)
                            {
                                // Forces automatic start so the service comes back after a reboot.
                                _server.SetWindowsServiceStartType((int)ServiceStartMode.Automatic);
                            }
                            //检测服务是否开启
                            if (_server.Status() != ServiceControllerStatus.Running)
                            {
                                _server.Start();
                            }
                        }
                    }
                    catch (Exception ex) 
                    {
                        // Errors are logged and the loop keeps running.
                        ClassLoger.Error("CloudIISServices", "CheckUpgradeService",ex.Message);
                    }
                }

            }));
        }
        public void stop()
        {
            IsWord = false;
        }
    }
}
