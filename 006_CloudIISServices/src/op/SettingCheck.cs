/*
 * Holds runtime settings and disk choices shared by the other background jobs. start() loads the
 * supported-format list and then launches two loops. One loop recomputes IsStop and IsAlway from
 * ClientSettingHelper.Setting every 60 seconds. The other, once at start and then once per
 * calendar day, rebuilds the usable disk lists for the main file-server group and for the first
 * other group that qualifies. InputDisk, IsCanAdd and the second InputDisk overload decide where a
 * file of a given length can go by combining those lists with DiskCheck.CheckCanDown on the
 * servers in ServerDiskCheck.Ins.FileServers.
 */
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cloud.IISServices.op
{
    public class SettingCheck : IWork
    {
        private static SettingCheck _ins = null;
        public static SettingCheck Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SettingCheck();
                }
                return _ins;
            }
        }
        private DownLoadAccess _dlaccess = new DownLoadAccess();
        private MusicAccess _musicaccess = new MusicAccess();

        /// <summary>
        /// A disk is kept only when the value GetFileServerDisk reports for it exceeds this
        /// constant, 11 × 1024³; the same bound applies to main and secondary servers.
        /// </summary>
        private long minlong = 11811160064;//设置除C盘以外的盘最小值
        public string maindisc = "";//主控机磁盘
        public string fromdisc = "";//从服务器磁盘
        /// <summary>
        /// Group id chosen by GetFromDisc for secondary placement; it starts at 1 and keeps its
        /// last value when no other group qualifies.
        /// </summary>
        public int fromid = 1;//从服务器gid
        /// <summary>
        /// Lowercased names of qualifying disks, rebuilt by GetMainDisc and GetFromDisc; InputDisk
        /// removes d:\ and z:\ from these same list objects.
        /// </summary>
        private List<string> maindisclist = new List<string>();
        private List<string> fromdisclist = new List<string>();
        private List<string> _musicextension = new List<string>();

        //磁盘信息
        public DiskCheck dc = new DiskCheck();
        /// <summary>
        /// FileServer
        /// </summary>
        public Dictionary<int, List<FileServer>> Fs_disc
        {
            get
            {
                return ServerDiskCheck.Ins.FileServers;
            }
        }

        /// <summary>
        /// 是否在当前的设置区间
        /// </summary>
        public bool IsStop { get; set; }

        /// <summary>
        /// 是否提前下载
        /// </summary>
        public bool IsAlway { get; set; }

        private bool IsWork = true;

        /// <summary>
        /// IIS端支持的下载格式 默认MPG
        /// </summary>
        public List<string> MusicExtension
        {
            get
            {
                // The list is fetched through GetMusicExtension only while it is empty, and a
                // value such as ".mpg|.ts" splits on '|' into ".mpg" and ".ts". Every read also
                // passes formats to EditSetting; on later reads formats keeps its default value.
                string formats = ".mpg|.ts";
                if (_musicextension == null || _musicextension.Count == 0)
                {
                    formats = _musicaccess.GetMusicExtension();
                    string[] ts = formats.Split('|');
                    foreach (string s in ts)
                    {
                        _musicextension.Add(s);
                    }
                }
                SettingAccess sa = new SettingAccess();
                //将当前云端支持的歌曲格式写到设置表(方便第三方调用)
                sa.EditSetting("云端支持的歌曲格式", formats);
                return _musicextension;
            }
            set
            {
                _musicextension = value;
            }
        }

        public void start()
        {
            // Reading the property here loads the format list before either loop starts.
            List<string> list = MusicExtension;
            ThreadPool.QueueUserWorkItem(o =>
              {
                  int sleepcount = 0;
                  while (IsWork)
                  {
                      Thread.Sleep(1000);
                      sleepcount = sleepcount + 1;
                      //60冲刷一次软件配置
                      if (sleepcount >= 60)
                      {
                          sleepcount = 0;
                          // Passing false re-evaluates the already loaded
                          // ClientSettingHelper.Setting without reading it again, unless Setting
                          // is null, in which case ReadSetting reads it itself.
                          ReadSetting(false);
                      }
                  }
              });

            ThreadPool.QueueUserWorkItem(SelectDisk);
        }
        /// <summary>
        /// 读取设置
        /// </summary>
        public void ReadSetting(bool isref = true)
        {
            try
            {
                // Tries up to three times. The first try reads the settings only when isref is
                // true, later tries always read, and the loop ends as soon as Setting is non-null.
                int i = 0;
                while (true)
                {
                    i++;
                    if (i > 3)
                    {
                        break;
                    }
                    if (isref)
                    {
                        ClientSettingHelper.ReadSetting();
                    }
                    if (ClientSettingHelper.Setting != null)
                    {
                        ClassLoger.DEBUG("CloudIISService.ReadSetting", "刷新软件配置");
                        int currenttime = ClientSettingHelper.Setting.StartTime;
                        int endtime = ClientSettingHelper.Setting.EndTime;
                        IsAlway = ClientSettingHelper.Setting.IsAlwayDown;
                        int hour = DateTime.Now.Hour;
                        // IsStop is false inside the hour window [StartTime, EndTime), and when
                        // StartTime >= EndTime the window wraps past midnight. For 22 to 6, hours
                        // 23 and 3 run while hour 12 stops; for 9 to 18, hour 10 runs. Equal start
                        // and end, such as 5 and 5, run at every hour.
                        if ((hour >= currenttime && hour < endtime) ||
                            (((hour >= currenttime && hour < 24) || (hour >= 0 && hour < endtime)) && ((currenttime >= endtime))))
                        {
                            IsStop = false;
                        }
                        else
                        {
                            IsStop = true;
                        }
                        break;
                    }
                    isref = true;
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISService", "SettingCheck:CheckSetting()", e.Message);
            }
        }
        /// <summary>
        /// 获取软件使用的分区。
        /// </summary>
        public void SelectDisk(object obj)
        {
            // Scans on the first tick and afterwards only when the day of month changes, so at
            // most once a day. If FileServers is null or empty on the scan tick, nothing is
            // scanned until the next day.
            int day = DateTime.Now.Day;
            bool isnow = true;
            while (IsWork)
            {
                Thread.Sleep(1000);
                if (isnow == false)
                {
                    if (DateTime.Now.Day == day)
                    {
                        continue;
                    }
                }
                isnow = false;
                day = DateTime.Now.Day;
                if (Fs_disc != null && Fs_disc.Count > 0)
                {
                    dc.clearcache();
                    GetMainDisc();
                    GetFromDisc();
                }
            }
        }
        /// <summary>
        /// 获取主服务器磁盘
        /// </summary>
        public void GetMainDisc()
        {
            try
            {
                // A missing main group throws KeyNotFoundException, which the catch below logs.
                List<FileServer> m_fileserver = Fs_disc[ServerDiskCheck.Ins.Main_GroupId];
                foreach (FileServer fs in m_fileserver)
                {
                    // The list is recreated for each server, so after the loop it holds only the
                    // last server's qualifying disks. A server with no disks, or none over
                    // minlong, logs a per-IP error through UploadLog and ends the scan early.
                    maindisclist = new List<string>();
                    Dictionary<string, long> disk = DiskCheckViewModel.Ins.GetFileServerDisk(fs.ip, "");
                    if (disk == null || disk.Count == 0)
                    {
                        UploadLog.Int.CloudError(fs.ip + "主服务器未启动", "key_fw" + fs.ip, 2);
                        return;
                    }

                    foreach (string s in disk.Keys)
                    {
                        if (disk[s] > minlong)
                        {
                            maindisclist.Add(s.ToLower());
                        }
                    }

                    if (maindisclist == null || maindisclist.Count == 0)
                    {
                        UploadLog.Int.CloudError(fs.ip + "服务器空间不足", "key_kj" + fs.ip, 2);
                        return;
                    } 
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISServices", "SettingCheck:selectdisk", e.Message);
            }
        }

        /// <summary>
        /// 在从服务器里查配置文件
        /// </summary>
        public void GetFromDisc()
        {
            try
            {
                // Other groups are tried in ascending id order, and the first one whose check
                // leaves fromdisclist non-empty becomes fromid.
                List<int> keys = Fs_disc.Keys.ToList();
                keys.Remove(ServerDiskCheck.Ins.Main_GroupId);
                if (keys.Count <= 0)
                {
                    return;
                }
                keys.Sort();
                foreach (int i in keys)
                {
                    List<FileServer> s_filesetver = Fs_disc[i];
                    bool diskisvaild = false;
                    // The list is rebuilt per server, and the first unreachable or undersized
                    // server empties it and stops the group's check. A group with servers is
                    // therefore chosen only when every one of them passes, with the last server's
                    // disks in the list.
                    foreach (FileServer fs in s_filesetver)
                    {
                        fromdisclist = new List<string>();
                        Dictionary<string, long> disk = DiskCheckViewModel.Ins.GetFileServerDisk(fs.ip, "");
                        if (disk == null || disk.Count <= 0)
                        {
                            UploadLog.Int.CloudError(fs.ip + "从服务器未启动", "key_fw" + fs.ip, 2);
                            break;
                        }
                        foreach (string s in disk.Keys)
                        {
                            if (disk[s] > minlong)
                            {
                                diskisvaild = true;
                                fromdisclist.Add(s.ToLower());
                            }
                        }
                        if (diskisvaild == false || fromdisclist.Count <= 0)
                        {
                            UploadLog.Int.CloudError(fs.ip + "从服务器空间不足", "key_kj" + fs.ip, 2);
                            break;
                        }
                    }
                    if (fromdisclist != null && fromdisclist.Count > 0)
                    {
                        fromid = i;
                        break;
                    }
                }
                return;
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISServices", "SettingCheck:selectdisk", e.Message);
                return;
            }
        }

        /// <summary>
        /// 给文件找磁盘、groupid
        /// </summary>
        /// <param name="FLength"></param>
        /// <param name="ismain"></param>
        /// <param name="disk"></param>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public string InputDisk(long FLength, bool ismain, string disk, out int groupid)
        {
            // Returns the location CheckCanDown gives for a file of FLength, or "" when none is
            // found. groupid is the main group when ismain is true; otherwise it is fromid of the
            // last attempt, or the main group if no attempt was made.
            groupid = 0;

            string ret = "";
            int currentid = ServerDiskCheck.Ins.Main_GroupId;
            List<FileServer> mian_fileserver = new List<FileServer>();
            int j = 0;
            if (ismain)
            {
                //主控机
                while (true)
                {
                    // The main branch makes at most two passes: an empty maindisclist is refreshed
                    // once with GetMainDisc, and a second empty result gives up.
                    j++;
                    if (maindisclist != null && maindisclist.Count > 0)
                    {
                        // mainlists is the same list object as maindisclist, so d:\ and z:\ are
                        // removed from the field itself until the next rescan.
                        List<string> mainlists = maindisclist;
                        mainlists.Remove("d:\\");
                        mainlists.Remove("z:\\");
                        // An explicit disk is used as given. Otherwise GetDisk picks one by day of
                        // month, and if that pick fails CheckCanDown is asked again with no disk
                        // so it can choose one itself.
                        string path = disk;
                        if (ValidHelper.IsNull(disk))
                        {
                            path = GetDisk(mainlists);
                        }
                        mian_fileserver = Fs_disc[ServerDiskCheck.Ins.Main_GroupId];
                        //主控机应该能直接下载所以也验证磁盘是否正确
                        ret = dc.CheckCanDown(FLength, currentid, false, path, mian_fileserver);
                        if (ValidHelper.IsNull(ret) && ValidHelper.IsNull(disk))
                        {
                            //验证不通过则不指定盘再验证
                            ret = dc.CheckCanDown(FLength, currentid, false, "", mian_fileserver);
                        }
                        break;
                    }
                    else if (j == 1)
                    {
                        GetMainDisc();
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                //来源服务器
                List<int> grousids = Fs_disc.Keys.ToList();
                if (grousids == null || grousids.Count <= 0)
                {
                    return "";
                }
                grousids.Remove(ServerDiskCheck.Ins.Main_GroupId);
                // kk limits the secondary branch to one attempt per other group. Every failed
                // attempt rescans with GetFromDisc, which may change fromid before the next try.
                int kk = grousids.Count;
                while (true)
                {
                    if (fromdisclist != null && fromdisclist.Count > 0)
                    {
                        if (kk <= 0)
                        {
                            break;
                        }
                        kk--;
                        List<string> lists = fromdisclist;

                        lists.Remove("d:\\");
                        lists.Remove("z:\\");
                        string path = disk;
                        if (ValidHelper.IsNull(disk))
                        {
                            path = GetDisk(lists);
                        }
                        mian_fileserver = Fs_disc[fromid];
                        currentid = fromid;
                        ret = dc.CheckCanDown(FLength, fromid, false, path, mian_fileserver);
                        if (ValidHelper.IsNull(ret) && ValidHelper.IsNull(disk))
                        {
                            ret = dc.CheckCanDown(FLength, fromid, false, "", mian_fileserver);
                        }
                        if (!ValidHelper.IsNull(ret))
                        {
                            break;
                        }
                        else
                        {
                            j++;
                            GetFromDisc();
                        }
                    }
                    else
                    {
                        // An empty list triggers a rescan only if this call has not rescanned yet;
                        // otherwise the loop ends.
                        j++;
                        if (j != 1)
                        {
                            break;
                        }
                        GetFromDisc();
                    }
                }
            }
            groupid = currentid;
            return ret;
        }

        /// <summary>
        /// 验证是否有盘符
        /// </summary>
        /// <param name="flength"></param>
        /// <param name="groupid"></param>
        /// <param name="disk"></param>
        /// <returns></returns>
        public bool IsCanAdd(long flength, int groupid, string disk)
        {
            // For dbtype 1 the answer comes from CheckCanDown with its third argument true. For
            // other database types db keeps its non-empty placeholder, so any known group with at
            // least one server returns true.
            if (Fs_disc != null && Fs_disc.Keys.Contains(groupid))
            {
                List<FileServer> mian_fileserver = Fs_disc[groupid];
                if (mian_fileserver != null && mian_fileserver.Count > 0)
                {
                    string db = "liunx";
                    if (DataBaseCommon.Int.dbtype == 1)
                    {
                        db = dc.CheckCanDown(flength, groupid, true, disk, mian_fileserver);
                    }
                    if (!ValidHelper.IsNull(db))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string InputDisk(long flength, int groupid, string disk)
        {
            // Unlike the other overload, this one uses the given group directly, makes a single
            // CheckCanDown call and leaves the disk lists alone; an unknown or serverless group
            // gives "".
            if (Fs_disc != null && Fs_disc.Keys.Contains(groupid))
            {
                List<FileServer> mian_fileserver = Fs_disc[groupid];
                if (mian_fileserver != null && mian_fileserver.Count > 0)
                {
                    return dc.CheckCanDown(flength, groupid, false, disk, mian_fileserver);
                }
            }
            return "";
        }

        private string GetDisk(List<string> DiskList)
        {
            // Rotates the pick daily: with three disks on day 14 of the month, 14 % 3 = 2 selects
            // the third entry.
            int count = DateTime.Now.Day % (DiskList.Count());
            return DiskList[count];
        }

        /// <summary>
        /// MySQL下歌曲的保存路径
        /// </summary>
        /// <param name="musicno"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public string MysqlSavePath(string musicno, string version)
        {
            // For version v1 and song 123 this gives /video/disk-06/music/v1/123, with no file
            // extension added.
            string m = "music";
            return String.Format("/video/disk-06/{0}/{1}/{2}", m, version, musicno);
        }
        public void stop()
        {
            IsWork = false;
        }
    }
}
