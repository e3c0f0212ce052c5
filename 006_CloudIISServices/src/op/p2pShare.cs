using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.p2pDown;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Common.com;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Cloud.IISServices.op
{
    public class p2pShare : IWork
    {
        private static p2pShare _int;

        public static p2pShare Int
        {
            get
            {
                if (_int == null)
                    _int = new p2pShare();
                return _int;
            }
        }

        private p2pShare() { }

        SettingAccess _settingaccess = new SettingAccess();
        MusicAccess _musicaccess = new MusicAccess();

        bool IsWork = true;
        Dictionary<int, string> SeedDic = new Dictionary<int, string>();
        string SeedPath = string.Empty;
        string p2pClinet = string.Empty;

        Dictionary<int, string> Share_dic = new Dictionary<int, string>();

        /// <summary>
        /// 分享设置
        /// </summary>
        public p2pShareSetting _p2psetting = new p2pShareSetting()
        {
            Openp2p = 0
        };

        bool ShareSuccess;

        public void start()
        {
            //开启分享
            try
            {
                if (ShareUP())
                {
                    SeedPath = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "t");
                    p2pClinet = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderclient", "ThunderClient.exe");
                    _p2psetting = _settingaccess.GetP2PShareSetting();
                    _p2psetting.ClientSave = p2pClinet;
                    if (_p2psetting.Openp2p == 0)
                    {
                        return;
                    }
                    if (!System.IO.File.Exists(p2pClinet))
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Downp2pClient), null);
                    }
                    else
                    {
                        Sharebegin();
                    }
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISServer", "Sharestart", "启动Share失败" + e.Message);
            }
        }

        private void Downp2pClient(object obj)
        {
            int waitnumber = 10;
            int nFlag = 0;
            while (IsWork)
            {
                nFlag++;
                System.Threading.Thread.Sleep(1000);
                if (nFlag >= waitnumber)
                {
                    nFlag = 0;
                    waitnumber = new Random().Next(1, 10) * 60;
                    try
                    {
                        string f = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderclient");
                        string f2 = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderclient.zip");
                        string pc = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderclient", "thunderclient.zip");

                        if (!System.IO.Directory.Exists(f))
                        {
                            System.IO.Directory.CreateDirectory(f);
                        }
                        System.IO.File.SetAttributes(f, System.IO.FileAttributes.Hidden);
                        if (!System.IO.File.Exists(pc) && !System.IO.File.Exists(f2))
                        {
                            string model = this._musicaccess.Getp2pClient();
                            if (!ValidHelper.IsNull(model))
                            {
                                int i = 0;
                                while (i <= 3)
                                {
                                    i++;
                                    if (HttpUtils.Ins.DownFile(model, f2, false))
                                        break;
                                }
                            }
                            else
                            {
                                ClassLoger.DEBUG("Share", "DownClient", "无下载资源链接");
                                continue;
                            }
                        }
                        else if (!System.IO.File.Exists(f2))
                        {
                            System.IO.File.Move(pc, f2);
                            System.IO.Directory.Delete(f, true);
                            System.IO.File.SetAttributes(f, System.IO.FileAttributes.Hidden);
                        }
                        if (System.IO.File.Exists(f2))
                        {
                            ClassLoger.DEBUG("Share", "UnZipFile", "进行文件解压");
                            ICSharpCode.SharpZipLib.Zip.ZipPack.UnZipFile(f2, f);
                        }
                        if (System.IO.File.Exists(p2pClinet))
                        {
                            System.IO.File.Move(f2, pc);
                            System.IO.File.Delete(f2);
                            new UploadMusicAccess().UploadLogCon(Common.com.Utils.DogName, new List<UploadLogModel>() { new UploadLogModel() { LogCon = "Share资源文件下载成功", LogType=6 } });
                            Sharebegin();
                        }
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("CloudIISServer", "UnZipFile", "下载资源文件失败，" + e.Message);
                        continue;
                    }
                    break;
                }
            }
        }

        private void Sharebegin()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(share), null);
            ThreadPool.QueueUserWorkItem(new WaitCallback(keepshare), null);
        }

        /// <summary>
        /// 分享线程
        /// </summary>
        /// <param name="obj"></param>
        private void share(object obj)
        {
            //读取文件
            try
            {
                if (!ValidHelper.IsNull(_p2psetting.p2plog))
                {
                    string dir = System.IO.Path.GetDirectoryName(_p2psetting.p2plog);
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    System.IO.File.SetAttributes(dir, System.IO.FileAttributes.Hidden);
                }
                UpnpcServices();
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ".resume")))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ".resume"));
                }
                System.IO.File.SetAttributes(System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ".resume"), System.IO.FileAttributes.Hidden);

                if (!System.IO.Directory.Exists(SeedPath))
                {
                    System.IO.Directory.CreateDirectory(SeedPath);
                }
                System.IO.File.SetAttributes(SeedPath, System.IO.FileAttributes.Hidden);

                foreach (Process I in Process.GetProcessesByName("ThunderClient"))
                {
                    I.Kill();
                }

                foreach (Process I in Process.GetProcessesByName("ThunderM"))
                {
                    I.Kill();
                }

                System.IO.FileInfo[] Files = GetFiles(SeedPath);
                if (Files.Count() == 0)
                {
                    UpZero();
                    ClassLoger.DEBUG("Share", "share", "无种子文件拉取0分享文件夹");
                    return;
                }

                string[] flst = System.IO.Directory.GetFiles(ClientSettingHelper.Setting.DownLoadPath);
                if (flst == null || flst.Count() == 0)
                {
                    try
                    {
                        ClassLoger.DEBUG("Share", "share", "无资源文件清空种子文件并拉取0分享文件夹");
                        System.IO.Directory.Delete(SeedPath, true);
                        System.IO.Directory.CreateDirectory(SeedPath);
                        System.IO.File.SetAttributes(SeedPath, System.IO.FileAttributes.Hidden);
                        UpZero();
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("Share", "share", "清空种子文件夹失败," + e.Message);
                    }
                    return;
                }
                //清空分享文件夹
                string[] shares = System.IO.Directory.GetDirectories(SeedPath);
                if (shares != null && shares.Count() > 0)
                {
                    ClassLoger.DEBUG("Share", "share", "将旧的分享文件夹删除");
                    foreach (string item in shares)
                    {
                        try
                        {
                            System.IO.Directory.Delete(item, true);
                        }
                        catch (Exception e)
                        {
                            ClassLoger.Error("Share", "share", "删除旧文件夹失败，" + e.Message);
                        }
                    }
                }
                ClassLoger.DEBUG("Share", "share", "进行种子文件分配");
                List<string> SureSeed = new List<string>();
                List<string> FlstFileNames = new List<string>();
                foreach (string item in flst)
                {
                    string fname = System.IO.Path.GetFileNameWithoutExtension(item);
                    string kzm = System.IO.Path.GetExtension(item);
                    if (SettingCheck.Ins.MusicExtension.Contains(kzm.ToLower()))
                    {
                        FlstFileNames.Add(fname);
                    }
                }
                foreach (System.IO.FileInfo item in Files)
                {
                    try
                    {
                        if (FlstFileNames.Contains(System.IO.Path.GetFileNameWithoutExtension(item.Name)))
                        {
                            SureSeed.Add(item.FullName);
                        }
                        else
                        {
                            System.IO.File.Delete(item.FullName);
                        }
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("Share", "share", "删除种子文件失败," + e.Message);
                    }
                }
                if (SureSeed == null || SureSeed.Count == 0)
                {
                    UpZero();
                    ClassLoger.DEBUG("Share", "share", "无资源文件启动0分享文件夹");
                    return;
                }
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(SeedPath, "share"));
                CreateDir(SureSeed);
                ShareSuccess = true;
            }
            catch (Exception e)
            {
                //恢复默认
                ClassLoger.Error("Share", "Share", e.Message);
                ShareSuccess = false;
            }
        }

        private void keepshare(object obj)
        {
            int nFlag = 0;
            while (IsWork)
            {
                nFlag++;
                System.Threading.Thread.Sleep(1000);
                if (nFlag < 60)
                    continue;
                nFlag = 0;
                if (ShareSuccess)
                {
                    //判断是否存活
                    try
                    {
                        List<int> lst = new List<int>();
                        List<int> lst2 = Share_dic.Keys.ToList<int>();
                        foreach (Process I in Process.GetProcessesByName("ThunderClient"))
                        {
                            lst.Add(I.Id);
                        }
                        int num = 0;
                        foreach (int i in lst2)
                        {
                            if (!lst.Contains(i))
                            {
                                ClassLoger.DEBUG("Share", "keepShare", string.Format("进行pid:{0}未启动，进行手动启动", i));
                                string SeedSave = Share_dic[i];
                                if (System.IO.Directory.Exists(SeedSave))
                                {
                                    CreateShare(SeedSave);
                                }
                                else
                                {
                                    num++;
                                }
                                Share_dic.Remove(i);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("Share", "keepshare", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 判断本机是否分享
        /// </summary>
        private bool ShareUP()
        {
            string NowIP = ClientSettingHelper.Setting.HostIp;
            if (ServerDiskCheck.Ins.FileServers == null)
            {
                ServerDiskCheck.Ins.QueryFileServers(true);
                if (ServerDiskCheck.Ins.FileServers == null)
                {
                    return false;
                }
            }
            foreach (int key in ServerDiskCheck.Ins.FileServers.Keys)
            {
                foreach (FileServer S in ServerDiskCheck.Ins.FileServers[key])
                {
                    if (S.ip.Equals(NowIP))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 分享服务关闭删除分发的下载器
        /// </summary>
        public void DelDownClient()
        {
            List<int> pids = Share_dic.Keys.ToList<int>();
            Process[] Process = System.Diagnostics.Process.GetProcessesByName("ThunderClient");
            ClassLoger.Info("DelDownClient", ValidHelper.ToStr(Process.Count()));
            foreach (Process item in Process)
            {
                if (!Share_dic.ContainsKey(item.Id))
                {
                    item.Kill();
                }
            }
        }

        /// <summary>
        /// 0解压
        /// </summary>
        private void UpZero()
        {
            string Seedsave = System.IO.Path.Combine(SeedPath, "share");
            System.IO.Directory.CreateDirectory(Seedsave);
            CreateShare(Seedsave);
        }

        private void CreateShare(string Seedsave, int ShareThreadNum = 1)
        {
            p2pDownHelper _D = new p2pDownHelper();
            int pid = _D.BTShare(p2pClinet, ClientSettingHelper.Setting.DownLoadPath, Seedsave, _p2psetting.connectNum, ShareThreadNum, _p2psetting.downspeed, _p2psetting.uploadspeed, _p2psetting.p2plog);
            Share_dic[pid] = Seedsave;
        }

        /// <summary>
        /// 打开线程穿透服务
        /// </summary>
        private void UpnpcServices()
        {
            try
            {
                Process[] Process = System.Diagnostics.Process.GetProcessesByName("ThunderStatic");
                if (Process != null && Process.Count() > 0)
                {
                    return;
                }
                string UpnpC = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderclient", "upnp", "ThunderStatic.exe");
                if (System.IO.File.Exists(UpnpC))
                {
                    //启动线程穿透服务
                    Process UpnpC1 = new Process();
                    UpnpC1.StartInfo.FileName = UpnpC;
                    UpnpC1.StartInfo.Arguments = string.Format(" -a {0} 6881 6881 TCP ", GetNetworkIp());
                    UpnpC1.StartInfo.CreateNoWindow = true;
                    UpnpC1.StartInfo.UseShellExecute = false;
                    UpnpC1.Start();
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("Share", "UpnpcServices", e.Message);
            }
        }

        /// <summary>
        /// 获取网卡IP
        /// </summary>
        /// <returns></returns>
        private string GetNetworkIp()
        {
            string myip = ClientSettingHelper.Setting.HostIp;
            //获取本地的IP地址
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            List<string> ips = new List<string>();
            foreach (NetworkInterface adapter in fNetworkInterfaces)
            {
                foreach (UnicastIPAddressInformation fIPAddress in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (fIPAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (myip.Contains("127.0.0.1") || !"127.0.0.1".Contains(fIPAddress.Address.ToString()))
                        {
                            return fIPAddress.Address.ToString();
                        }
                    }
                }
            }
            return myip;
        }

        /// <summary>
        /// 创建分享文件夹
        /// </summary>
        /// <param name="SureSeed"></param>
        private void CreateDir(List<string> SureSeed)
        {
            try
            {
                int CreateDirNum = SureSeed.Count % _p2psetting.ShareFileNum == 0 ? SureSeed.Count / _p2psetting.ShareFileNum : SureSeed.Count / _p2psetting.ShareFileNum + 1;
                for (int i = 1; i <= CreateDirNum; i++)
                {
                    if (i > _p2psetting.ShareThreadNum)
                        break;
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(SeedPath, "share" + i.ToString()));
                }
                int i2 = 1;
                int pidNum = CreateDirNum > _p2psetting.ShareThreadNum ? _p2psetting.ShareThreadNum : CreateDirNum;
                foreach (string item in SureSeed)
                {
                    int index = i2 % _p2psetting.ShareFileNum == 0 ? i2 / _p2psetting.ShareFileNum : i2 / _p2psetting.ShareFileNum + 1;
                    if (index > _p2psetting.ShareThreadNum)
                    {
                        break;
                    }
                    string desfile = System.IO.Path.Combine(SeedPath, "share" + index.ToString(), System.IO.Path.GetFileName(item));
                    System.IO.File.Copy(item, desfile);
                    i2++;
                }
                UpZero();
                //启动分享BT
                for (int i = 1; i <= pidNum; i++)
                {
                    string SeedSave = System.IO.Path.Combine(SeedPath, "share" + ValidHelper.ToStr(i));
                    CreateShare(SeedSave);
                }
                new UploadMusicAccess().UploadLogCon(Common.com.Utils.DogName, new List<UploadLogModel>() { new UploadLogModel() { LogCon = string.Format("ThunderClient服务启动，进程{0},种子数：{1}", pidNum, i2), LogType=7 } });
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISServer", "ThunderClient", "CreateDir", e.Message);
            }
        }

        private System.IO.FileInfo[] GetFiles(string path)
        {
            System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] files = folder.GetFiles();
            FileDESComparer comp = new FileDESComparer();
            Array.Sort(files, comp);
            return files;
        }

        public void stop()
        {
            IsWork = false;
        }
    }

    public class FileDESComparer : System.Collections.IComparer
    {
        int System.Collections.IComparer.Compare(object o1, object o2)
        {
            System.IO.FileInfo p1 = o1 as System.IO.FileInfo;
            return (o2 as System.IO.FileInfo).LastWriteTime.CompareTo(p1.LastWriteTime);
        }
    }
}
