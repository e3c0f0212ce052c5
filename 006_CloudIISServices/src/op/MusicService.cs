using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes;
using Cloud.ViewModes.ViewService;
using Common.com;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceProcess;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 音乐服务
    /// </summary>
    public class MusicService : IWork
    {
        private bool IsWork = true;

        public void start()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RefDataBase));

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetMsgData));

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetDriveInfo));

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetMusicData));

            //点击量
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(MediaClickCount));
            //检查更新
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CheckUpdate));
            //同步常唱歌曲
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetSongRank));
            //客户端自动升级
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ClientUpgrade));
        }
        AppUpdateAccess _appupdateaccess = new AppUpdateAccess();

        private void ClientUpgrade(object obj)
        {
            int sendvertime = 3000;
            int oldsendvertime = 3600;
            while (IsWork)
            {
                sendvertime++;
                System.Threading.Thread.Sleep(1000);
                if (sendvertime >= oldsendvertime)
                {
                    sendvertime = 0;
                    if (SettingCheck.Ins.IsStop)
                    {
                        oldsendvertime = 3600;
                        continue;
                    }
                    try
                    {
                        if (!System.IO.Directory.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library")))
                        {
                            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library"));
                        }
                        string model = _appupdateaccess.GetUpgradeModel();
                        if (ValidHelper.IsNull(model))
                        {
                            continue;
                        }
                        string upgradefile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library", "Upgrade.zip");
                        string upgradedir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library", "Upgrade");
                        string upgradeexe = System.IO.Path.Combine(upgradedir, "CloudUpgrade.exe");
                        bool success = false;
                        //本地文件存在
                        if (System.IO.File.Exists(upgradefile))
                        {
                            ClassLoger.DEBUG("MusicService", "ClientUpgrade", "资源文件存在");
                            long size = 0;
                            success = MLSManage.Int.FileHash(upgradefile, model, out size);
                            if (size == 0)
                            {
                                ClassLoger.DEBUG("MusicService", "ClientUpgrade", "线上资源文件不存在，跳出当前任务");
                                continue;
                            }
                            else if (success && System.IO.File.Exists(upgradeexe))
                            {
                                //文件相同并本地文件解压过
                                ClassLoger.DEBUG("MusicService", "ClientUpgrade", "资源文件未更新，使用资源");
                                ProcessExe(upgradeexe);
                                continue;
                            }
                            else if (success && !System.IO.File.Exists(upgradeexe))
                            {
                                ClassLoger.DEBUG("MusicService", "ClientUpgrade", "资源文件解压，使用资源");
                                //文件相同但未解压过
                                try
                                {
                                    ICSharpCode.SharpZipLib.Zip.ZipPack.UnZipFile(upgradefile, upgradedir);
                                }
                                catch (System.Exception e)
                                {
                                    ClassLoger.Error("ClientUpgrade", e.Message);
                                }

                                ProcessExe(upgradeexe);
                                continue;
                            }
                        }
                        if (!success)
                        {
                            ClassLoger.DEBUG("MusicService", "ClientUpgrade", "下载资源文件");
                            //直接进行下载
                            if (System.IO.File.Exists(upgradefile))
                                System.IO.File.Delete(upgradefile);
                            if (System.IO.Directory.Exists(upgradedir))
                                System.IO.Directory.Delete(upgradedir, true);
                            int i = 0;
                            while (i <= 3)
                            {
                                i++;
                                if (HttpUtils.Ins.DownFile(model, upgradefile, false))
                                    break;
                            }
                            long downsize = 0;
                            if (System.IO.File.Exists(upgradefile) && MLSManage.Int.FileHash(upgradefile, model, out downsize))
                            {
                                //下载后解压
                                try
                                {
                                    ICSharpCode.SharpZipLib.Zip.ZipPack.UnZipFile(upgradefile, upgradedir);
                                }
                                catch (System.Exception e)
                                {
                                    ClassLoger.Error("ClientUpgrade", e.Message);
                                }
                                ProcessExe(upgradeexe);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        ClassLoger.Error("ClientUpgrade", e.Message);
                    }
                }
            }
        }

        private void ProcessExe(string ExeFile)
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = ExeFile;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
                p.Close();
            }
            catch (System.Exception e)
            {
                ClassLoger.Error("MusicServerice", "ProcessExe", e.Message);
            }
        }

        /// <summary>
        /// 同步常唱歌曲
        /// </summary>
        /// <param name="obj"></param>
        private void GetSongRank(object obj)
        {
            MusicAccess MusicAccess = new MusicAccess();
            MessageAccess MA = new MessageAccess();
            SettingAccess SettingAccess = new SettingAccess();
            int flag = 0;
            while (IsWork)
            {
                flag += 1;
                if (flag < 60)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                flag = 0;
                string SyncOftenSong = "";
                ShowCloudSettingInfo model = SettingAccess.Karaok_GetSetting();
                if (model != null) SyncOftenSong = model.SyncOftenSong;
                DateTime lastsync = System.DateTime.Now.Date;
                if (ValidHelper.TryToDateTime(SyncOftenSong) != lastsync)
                {
                    ClassLoger.Info("Cloud.IISServices.MusicService/GetSongRank", "同步常唱歌曲开始");

                    int HotDegree = 80;
                    try
                    {
                        ControlInfo ci = MA.getcontrol();
                        if (ci != null) HotDegree = ci.oftencount;
                        List<Dictionary<string, object>> hitlist = MusicAccess.getsongrank();
                        if (hitlist != null && hitlist.Count > 0)
                        {
                            MusicAccess.UpdateMusicInfo();
                            int i = 1;
                            foreach (Dictionary<string, object> item in hitlist)
                            {
                                int MusicNo = ValidHelper.TryToInt(item["musicno"], -1);
                                if (MusicAccess.isupdateMusicInfo(MusicNo))
                                {
                                    MusicAccess.UpdateMusicInfo(MusicNo, ValidHelper.TryToInt(item["count"], 0), i, HotDegree);
                                    i++;
                                }
                            }
                            SettingAccess.EditSetting("同步常唱歌曲时间", lastsync);
                            ClassLoger.Info("Cloud.IISServices.MusicService/GetSongRank", "同步常唱歌曲完成");
                        }
                    }
                    catch (System.Exception e)
                    {
                        ClassLoger.Error("Cloud.IISServices.MusicService/GetSongRank", e);
                    }
                }
            }
        }

        /// <summary>
        /// 歌库相关数据
        /// </summary>
        /// <param name="obj"></param>
        private void GetMusicData(object obj)
        {
            DateTime ClickTime = DateTime.MinValue;
            int Second = 60 * 30;
            int nFlag = 0;

            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;

                if (nFlag >= Second)
                {
                    nFlag = 0;
                    Second = 1800;//60*60*4
                    double tmpsecond = 0;
                    try
                    {
                        DateTime nowsychrotime = System.DateTime.Now.AddDays(-5);
                        string stime = "";
                        if (TempleteHelper.GetValue(out stime, "thunderudate", "synchro.db"))
                        {
                            DateTime.TryParse(stime, out nowsychrotime);
                        }
                        Second = ClientSettingHelper.Setting.Datasyntime * 60 * 60;
                        tmpsecond = (System.DateTime.Now - nowsychrotime).TotalSeconds;
                    }
                    catch
                    {
                        tmpsecond = Second + 1;
                    }
                    if (tmpsecond > Second)
                    {
                        try
                        {
                            MusicUpdateViewModel.Ins.SyncMusicInfo();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        Second = (Second - Convert.ToInt32(tmpsecond));
                    }
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// 拉取Notice信息
        /// </summary>
        /// <param name="obj"></param>
        private void GetMsgData(object obj)
        {
            int Second = 60 * 60;
            int nFlag = 0;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;
                if (nFlag >= Second)
                {
                    nFlag = 0;
                    ClientMsgViewModel.Ins.Query();
                    Second = 60 * 60 * 24;
                }
            }
        }

        private void GetDriveInfo(object obj)
        {
            int Second = 60 * 5;
            int nFlag = 0;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;
                if (nFlag >= Second)
                {
                    nFlag = 0;
                    Second = 3600;
                    try
                    {
                        MusicUpdateViewModel.Ins.ServerDiskMsg();
                    }
                    catch { }
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// 刷新数据库
        /// </summary>
        /// <param name="obj"></param>
        private void RefDataBase(object obj)
        {
            int Second = 60 * 30;
            int nFlag = 0;
            var Hour = DateTime.Now.Hour;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;
                if (nFlag >= Second)
                {
                    Second = 60 * 60 * 24;
                    nFlag = 0;
                    try
                    {
                        Cloud.ViewModes.ViewService.LibraryRefViewModel.Ins.UpdateMediaInfo();
                    }
                    catch { }
                }
            }
        }

        private void MediaClickCount(object obj)
        {
            int Second = 60 * 30;
            int nFlag = 0;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;
                if (nFlag >= Second)
                {
                    nFlag = 0;
                    try
                    {
                        ClassLoger.DEBUG("CloudIISService", "MusicService:mediaclickcount", "Click on the quantity");
                        MediaClickViewModel.Instance.UploadData();
                    }
                    catch { }
                    Second = 60 * 60 * 24;
                }
            }
        }

        private void CheckUpdate(object obj)
        {
            int Second = 60 * 10;
            int nFlag = 0;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                nFlag += 1;
                if (nFlag >= Second)
                {
                    nFlag = 0;
                    try
                    {
                        DetectUpdateViewModel.Instance.StartDetect();
                    }
                    catch { }
                    Second = 60 * 60;
                }
            }
        }

        public void stop()
        {
            IsWork = false;
        }
    }
}
