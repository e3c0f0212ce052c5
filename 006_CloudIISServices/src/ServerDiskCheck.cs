/*
 * Plans moves of song files between a main server group and follower groups so the main group's
 * disks keep free space. Start queues three loops on the thread pool. One re-checks pending move
 * records about every ten minutes, one plans new moves about every two hours, and one deletes
 * source copies of moved files about every hour. Each loop polls IsWork once per second, so Stop
 * ends them after their current pass. The loops share the group-to-server map and main group id
 * that QueryFileServers loads. Every planned move goes through IsCanMove, which finds the file's
 * size on its source servers, asks SettingCheck for a target disk and records the move with
 * InsertCanMove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.ShowModels.local;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Common.com;
using System.Threading;
using Cloud.ViewModes;
using System.IO;
using Cloud.ViewModes.IISService;
using System.ServiceProcess;
using Common;
using System.Configuration.Install;
using System.ServiceModel;
using Cloud.IISServices.op;
using System.ServiceModel.Web;
using Microsoft.Win32;
namespace Cloud.IISServices
{
    /// <summary>
    ///磁盘检查
    /// </summary>
    public class ServerDiskCheck
    {
        /// <summary>
        /// Created on first read of Ins; because the constructor loads the server list, that first
        /// read already queries the database.
        /// </summary>
        private static ServerDiskCheck _ins = null;
        /// <summary>
        /// Main group id as returned by GetFileServer; IsMove reloads the server list when this is
        /// 0 or has no entry in _fileservers, and QueryFileServers logs a negative value.
        /// </summary>
        private int _main_groupid;//主组
        /// <summary>
        /// Maps a group id to the file servers in that group; QueryFileServers replaces the whole
        /// dictionary rather than editing it, so readers on other threads see either the old or the
        /// new map.
        /// </summary>
        private Dictionary<int, List<FileServer>> _fileservers;//服务器列表

        /// <summary>
        /// 单个实例
        /// </summary>
        public static ServerDiskCheck Ins
        {
            get
            {
                if (_ins == null)
                    _ins = new ServerDiskCheck();
                return _ins;
            }
        }

        /// <summary>
        /// 服务器列表
        /// </summary>
        public Dictionary<int, List<FileServer>> FileServers
        {
            get
            {
                return _fileservers;
            }
        }

        /// <summary>
        /// 主组id
        /// </summary>
        public int Main_GroupId
        {
            get
            {
                return _main_groupid;
            }
        }

        /// <summary>
        /// Read by all three worker loops once per second; nothing sets it back to true, so a Start
        /// after Stop queues loops that exit on their first check.
        /// </summary>
        private bool IsWork = true;//检查服务开关
        private DownLoadAccess _dlaccess = new DownLoadAccess();//数据库访问类
        private MediasAccess _mediaaccess = new MediasAccess();//数据库访问类

        /// <summary>
        /// 构造函数
        /// </summary>
        private ServerDiskCheck()
        {
            this._fileservers = new Dictionary<int, List<FileServer>>();
            // Loading here lets IsMove normally find the main group on its first pass without
            // reloading.
            this.QueryFileServers(true);
        }

        /// <summary>
        /// 开始
        /// </summary>
        public void Start()
        {

            // Each loop keeps its pool thread until IsWork is cleared; calling Start twice runs
            // two copies of every loop.
            ThreadPool.QueueUserWorkItem(DeleteMove);
            ThreadPool.QueueUserWorkItem(checkcanmove);
            ThreadPool.QueueUserWorkItem(IsMove);
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Loops see the flag only after their current one-second sleep or current pass;
            // Compute and Compute_Follow also check it between candidates.
            this.IsWork = false;
        }

        /// <summary>
        /// 检查已经存在的数据
        /// </summary>
        /// <param name="o"></param>
        private void checkcanmove(object o)
        {
            // Counts one-second ticks and fires when the count exceeds check_seconds, so the first
            // pass runs after 61 seconds and later ones every 601 seconds once the interval
            // becomes 600.
            int seconds = 0;
            int check_seconds = 60;//检查间隔时间
            while (this.IsWork)
            {
                Thread.Sleep(1000);
                seconds++;
                if (seconds > check_seconds)
                {
                    seconds = 0;
                    check_seconds = 600;
                    // While SettingCheck reports a stop the pass is skipped, but the counter has
                    // already reset, so the next attempt is a full interval later.
                    if (!SettingCheck.Ins.IsStop)
                    {
                        ClassLoger.DEBUG("CloudIISService", "Diskcheck:checkcanmove", "检测可移动文件的数据是否正常");
                        //检查主服务器
                        try
                        {
                            // The main and follower checks have separate try blocks so a failure
                            // in one still lets the other run.
                            this.checkmain();
                        }
                        catch (Exception ex)
                        {
                            ClassLoger.Error("CloudIISService", "Diskcheck:checkcanmove", ex);
                        }

                        //检查从服务器
                        try { this.checkfollow(); }
                        catch (Exception ex)
                        {
                            ClassLoger.Error("CloudIISService", "Diskcheck:checkcanmove", ex);
                        }

                        ClassLoger.DEBUG("CloudIISService", "Diskcheck:checkcanmove", "检测完成");
                    }
                }
            }
        }

        /// <summary>
        /// 检查主服务器 可移动数据的正确性
        /// </summary>
        /// <returns></returns>
        private int checkmain()
        {
            // Only the count of non-main groups matters here: with no follower group there is no
            // target, so records are checked against the media table but not re-planned.
            List<int> source_groupid = this._fileservers.Keys.ToList();
            source_groupid.Remove(_main_groupid);//主组

            int canRefreshCount = 0;
            // Type 1 records are moves out of the main group into a follower group.
            List<MediaOrder> canmove = _dlaccess.GetCanMove(1);//获取可以移动到从组的歌曲
            if (canmove != null && canmove.Count > 0)
            {
                foreach (MediaOrder m in canmove)
                {
                    try
                    {
                        // Waits 50 ms per record to spread database and file-server load; 1000
                        // records add about 50 seconds to a pass.
                        Thread.Sleep(50);

                        bool error = true;
                        Medias me = _mediaaccess.GetMedias(m.mediano);
                        // A record is stale when its media number no longer resolves or resolves
                        // to a different media id; it goes to UpdateCanMove and is neither counted
                        // nor re-planned.
                        if (me != null && m.mediaid == me.mediaid)
                        {
                            error = false;
                        }
                        if (error)
                        {
                            _dlaccess.UpdateCanMove(m.mediaid, m.mediano);
                            continue;
                        }
                        //文件已经存在
                        if (source_groupid.Count > 0)
                        {
                            // Re-runs full planning with the main group as source, which picks a
                            // new target, deletes the old target file and inserts the record
                            // again; the count returned feeds the 1000 cap in Compute.
                            bool iscanmove = this.IsCanMove(m, new List<int> { _main_groupid }, false);
                            if (iscanmove)
                            {
                                canRefreshCount++;
                            }
                            else
                            {
                                // IsCanMove refused (name mismatch, file missing on every source
                                // server, or no target disk), so the pending record is removed.
                                _dlaccess.DelErrorCanMove(m.mediaid, m.mediano);
                            }
                        }
                    }
                    catch
                    {
                        // One bad record is skipped so it does not end the whole pass.
                        continue;
                    }
                }
            }
            return canRefreshCount;
        }

        /// <summary>
        /// 检查从服务器 可移动数据的正确性
        /// </summary>
        /// <returns></returns>
        private int checkfollow()
        {
            int canRefreshCount = 0;
            // Type 0 records move a file from its follower group back to the main group, so
            // IsCanMove below uses the record's own GroupID as source and ismain true.
            List<MediaOrder> canmove = _dlaccess.GetCanMove(0);//获取可以移动到主组的歌曲
            if (canmove != null && canmove.Count > 0)
            {
                foreach (MediaOrder m in canmove)
                {
                    try
                    {
                        Thread.Sleep(50);
                        bool error = true;
                        Medias me = _mediaaccess.GetMedias(m.mediano);
                        if (me != null && m.mediaid == me.mediaid)
                        {
                            error = false;
                        }
                        if (error)
                        {
                            _dlaccess.UpdateCanMove(m.mediaid, m.mediano);
                            continue;
                        }
                        //文件已经存在
                        bool iscanmove = this.IsCanMove(m, new List<int> { m.GroupID }, true);
                        if (iscanmove)
                        {
                            canRefreshCount++;
                        }
                        else
                        {
                            // Refused records are dropped the same way as in checkmain.
                            _dlaccess.DelErrorCanMove(m.mediaid, m.mediano);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return canRefreshCount;
        }

        /// <summary>
        /// 移动的时候 删除原始磁盘上的异地歌曲，便于节省磁盘空间
        /// </summary>
        /// <param name="o"></param>
        private void DeleteMove(object o)
        {
            // The interval is never changed, so every pass, the first included, comes 3601 seconds
            // after the previous one.
            int seconds = 0;
            int check_seconds = 3600;//检查间隔时间
            while (this.IsWork)
            {
                Thread.Sleep(1000);
                seconds++;
                if (seconds > check_seconds)
                {
                    seconds = 0;
                    // An exception from any record ends the pass silently; the remaining records
                    // wait for the next hour.
                    try
                    {
                        foreach (MediaOrder m in _dlaccess.GetCanDelMove())
                        {
                            // Servers are chosen by direction: type 1 files came from the main
                            // group, type 0 files from the follower group stored in GroupID; if no
                            // group matches, the list stays empty.
                            List<FileServer> diskverr = new List<FileServer>();
                            foreach (int key in this.FileServers.Keys)
                            {
                                if (m.type == 1 && key == this.Main_GroupId)
                                    diskverr.AddRange(this.FileServers[key]);
                                if (m.type == 0 && key == m.GroupID)
                                    diskverr.AddRange(this.FileServers[key]);
                            }
                            // Passes -1 as the group id, whereas the public DelMediaFile passes
                            // the real one.
                            DiskCheckViewModel.Ins.DelMediaFile(diskverr, m.filepath, -1);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// 找到可以移动的歌曲
        /// </summary>
        /// <param name="o"></param>
        private void IsMove(object o)
        {
            int seconds = 0;
            int check_seconds = 60;
            while (this.IsWork)
            {
                Thread.Sleep(1000);
                seconds++;
                if (seconds > check_seconds)
                {
                    // After the first pass at 61 seconds the interval becomes 7200, so later
                    // passes run every 7201 seconds.
                    check_seconds = 7200;
                    seconds = 0;
                    try
                    {
                        // Reloads when the main group is unknown, no groups loaded, or the main id
                        // has no entry; if it is still missing, the indexer below throws and the
                        // catch logs it, skipping this pass.
                        if (_main_groupid == 0 || _fileservers.Keys.Count == 0 || !_fileservers.Keys.Contains(_main_groupid))
                        {
                            QueryFileServers(true);
                        }
                        // Planning runs only in main/follower mode; in any other mode the loop
                        // keeps ticking but does nothing.
                        if (ClientSettingHelper.Setting.ServerModel == "主从组")
                        {
                            //转到从组的主组磁盘列表
                            foreach (FileServer fs in this._fileservers[_main_groupid])
                            {
                                //如果剩余空间不足400G，马上开始主从的检查(除D，Z，每个磁盘保留10G安全空间)
                                Dictionary<string, long> disk = GetFileServerDisk(fs.ip, "");
                                // Values are treated as free bytes per drive root; a server that
                                // reports no drives is skipped.
                                if (disk.Count > 0)
                                {
                                    long notsafe = 429496729600;//预计删除歌曲的容量
                                    // Keeps 10 GiB back per drive and leaves out D: and Z:.
                                    // Example: C 50 GiB, D 200 GiB, E 300 GiB gives 550 - 30 - 200
                                    // = 320 GiB, under the 429496729600-byte (400 × 1024³) limit,
                                    // so Compute runs.
                                    long diskfree = (disk.Values.Sum() - disk.Values.Count * 1024L * 1024L * 1024L * 10L);
                                    if (disk.Keys.Contains("D:\\"))
                                        diskfree -= disk["D:\\"];
                                    if (disk.Keys.Contains("Z:\\"))
                                        diskfree -= disk["Z:\\"];
                                    if (diskfree <= notsafe)
                                    {
                                        // Runs once for each main server under the limit, so
                                        // several full servers give several Compute passes in one
                                        // cycle, each recounting from checkmain.
                                        this.Compute();
                                    }
                                }
                            }
                            // Moves back to the main group are planned on every pass, whatever the
                            // free space.
                            this.Compute_Follow();
                        }
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("CloudIISService", "Diskcheck:Start", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 获取可以移动到从组的数据
        /// </summary>
        private void Compute()
        {
            List<int> source_groupid = this._fileservers.Keys.ToList();
            source_groupid.Remove(_main_groupid);//主组
            // With only the main group there is no target, so nothing is checked or planned.
            if (source_groupid.Count <= 0)
                return;//没有从组

            source_groupid.Sort();//放到序号小的从组上
            ClassLoger.DEBUG("CloudIISService", "开始统计可以移动到从组的歌曲");
            //查询已经存在的 
            int error_check = this.checkmain();//error_check检查次数
            List<MediaOrder> canmove = new List<MediaOrder>();//可以移动的
            // When GetZhuMove returns false no new moves are planned, though checkmain has already
            // run.
            if (!_mediaaccess.GetZhuMove())
            {
                ClassLoger.Info("CloudIISServes", "MediasOrder表数据小于10天，不运行进行主从移动");
                return;
            }
            // Maps media id to an order value used by the sort below; the arguments are passed
            // straight to the data layer.
            Dictionary<int, int> order = _mediaaccess.GetMediaOrder(-30, 0);
            List<MediaFiles> fliles = _mediaaccess.GetServerMediasFile(1);//获取主组的歌曲信息
            if (fliles != null && fliles.Count > 0)
            {
                foreach (MediaFiles fs in fliles)
                {
                    if (!this.IsWork)
                        break;
                    // Only media numbers at or above 4000000 become candidates.
                    if (fs.MediaNo >= 4000000)
                    {
                        // savepath starts empty so IsCanMove deletes no earlier target for a new
                        // candidate.
                        MediaOrder mo = new MediaOrder { filepath = fs.MediaFileName, mediaid = fs.MediaID, mediano = ValidHelper.ToStr(fs.MediaNo), name = fs.MediaName, savepath = "", type = 1, GroupID = fs.GroupId };
                        if (order != null && order.ContainsKey(fs.MediaID))
                        {
                            // An order of 0 is stored as 1; media with no entry keep MediaOrder's
                            // default order.
                            mo.order = order[fs.MediaID] == 0 ? 1 : order[fs.MediaID];
                        }
                        canmove.Add(mo);
                    }
                }
            }
            else
            {
                ClassLoger.DEBUG("CloudIISService", "没有获取到可以移动的歌曲");
            }

            if (canmove != null && canmove.Count > 0)
            {
                // Candidates are sorted with AscComparer before selection, so the cap keeps the
                // ones that sort first.
                ClassLoger.DEBUG("CloudIISService", "统计到需要移动的文件" + canmove.Count);

                //1.排序
                canmove.Sort(new AscComparer());

                //2.选择训话要求的歌曲
                int index = error_check;
                foreach (MediaOrder m in canmove)
                {
                    try
                    {
                        if (!this.IsWork)
                            break;
                        if (index >= 1000)
                            break;
                        // Each successful call inserts its record at once; refusals are not
                        // counted and the loop goes on.
                        bool iscanmove = this.IsCanMove(m, new List<int> { _main_groupid }, false);
                        if (iscanmove)
                        {
                            index++;
                        }
                    }
                    catch (Exception) { continue; }
                }
            }

        }

        /// <summary>
        /// 获取可以移动到主组的数据
        /// </summary>
        private void Compute_Follow()
        {
            List<int> source_groupid = this._fileservers.Keys.ToList();
            source_groupid.Remove(_main_groupid);//主组
            if (source_groupid.Count <= 0)
                return;//没有从组

            source_groupid.Sort();//放到序号小的从组上
            ClassLoger.Info("CloudIISService", "开始统计可以移动到主组的歌曲");
            //查询已经存在的 
            int error_check = this.checkfollow();//error_check检查次数
            List<MediaOrder> canmove = new List<MediaOrder>();//可以移动的
            // Unlike Compute, only files with an entry in this order map become candidates, and
            // there is no media-number filter or GetZhuMove gate.
            Dictionary<int, int> order = _mediaaccess.GetMediaOrder(-5, 0);
            List<MediaFiles> fliles = _mediaaccess.GetServerMediasFile(0);//获取从组的歌曲信息
            if (fliles != null && fliles.Count > 0)
            {
                foreach (MediaFiles fs in fliles)
                {
                    if (!this.IsWork)
                        break;

                    MediaOrder mo = new MediaOrder { filepath = fs.MediaFileName, mediaid = fs.MediaID, mediano = ValidHelper.ToStr(fs.MediaNo), name = fs.MediaName, savepath = "", type = 0, GroupID = fs.GroupId };
                    if (order != null && order.ContainsKey(fs.MediaID))
                    {
                        mo.order = order[fs.MediaID];
                        canmove.Add(mo);
                    }
                }
            }
            else
            {
                ClassLoger.Info("CloudIISService", "没有获取到可以移动的歌曲");
            }

            if (canmove != null && canmove.Count > 0)
            {
                // Sorted with DescComparer; entries with order below 10 are then skipped and at
                // most 100 records, counting the valid ones from checkfollow, are kept.
                ClassLoger.Info("CloudIISService", "统计到需要移动的文件" + canmove.Count);
                //1.排序
                canmove.Sort(new DescComparer());

                //2.选择训话要求的歌曲
                int index = error_check;
                foreach (MediaOrder m in canmove)
                {
                    try
                    {
                        if (m.order < 10)
                            continue;

                        if (!this.IsWork)
                            break;
                        if (index >= 100)
                            break;
                        // The source is the group the file sits on now; ismain true selects
                        // MainPath for fixed paths and leaves GroupID unchanged.
                        bool iscanmove = this.IsCanMove(m, new List<int> { m.GroupID }, true);
                        if (iscanmove)
                        {
                            index++;
                        }

                    }
                    catch (Exception) { continue; }
                }
            }

        }

        /// <summary>
        /// 判断文件是否可以移动
        /// </summary>
        /// <param name="source_groupid">源组id</param>
        /// <returns></returns>
        private bool IsCanMove(MediaOrder m, List<int> source_groupid, bool ismain)
        {
            // The file name without extension must parse to the same number as the record's media
            // number; unparsable values become 0. Example: a path ending 4000123.mkv with mediano
            // 4000123 passes, one ending abc.mkv does not.
            int mediano = ValidHelper.TryToInt(Path.GetFileNameWithoutExtension(m.filepath), 0);
            if (mediano < 0 || mediano != ValidHelper.TryToInt(m.mediano, 0))
                return false;

            string save_dir = "";
            // With fixed paths the target is MainPath or FromPath plus the file name and the dated
            // folder below is not used; with automatic paths save_dir stays empty.
            if (!ClientSettingHelper.Setting.IsAutoPath)
            {
                if (ismain)
                    save_dir = Path.Combine(ClientSettingHelper.Setting.MainPath, Path.GetFileName(m.filepath));
                else
                    save_dir = Path.Combine(ClientSettingHelper.Setting.FromPath, Path.GetFileName(m.filepath));
            }
            long length = 0;
            bool iserror = true;
            // Tries each source group in turn and keeps the first non-zero length; zero on every
            // group means the file was not found, so the move is refused.
            foreach (int groupid in source_groupid)
            {
                length = this.GetFileLength(m.filepath, groupid);
                if (length != 0)
                {
                    iserror = false;
                    break;
                }
            }
            if (iserror)
                return false;

            string realpath = string.Empty;
            int realgroupid = 0;
            // InputDisk picks a target for the given size and direction and returns an empty path
            // when none is available; realgroupid is used only for moves into a follower group.
            realpath = SettingCheck.Ins.InputDisk(length, ismain, realpath, out realgroupid);
            if (!ValidHelper.IsNull(realpath))
            {
                if (!ismain)
                {
                    // Only follower-bound moves change GroupID; main-bound records keep their
                    // source group, which DeleteMove later uses to find the original.
                    m.GroupID = realgroupid;
                }
                if (!ValidHelper.IsNull(m.savepath))
                {
                    // A non-empty savepath means the record is being re-planned by checkmain or
                    // checkfollow; the earlier target is deleted from m.GroupID, which for
                    // follower-bound moves is already the new group.
                    DelMediaFile(m.GroupID, m.savepath);
                }
            }
            else
            {
                ClassLoger.DEBUG("CloudIISService", "DiskCheck.IsCanMove() 无法移动文件,可能空间不足或服务未启动");
                return false;
            }
            if (ValidHelper.IsNull(save_dir))
            {
                // Automatic paths nest under realpath by the current year and month, e.g.
                // realpath\云端加歌\yyyyMM\4000123.mkv; database type 2 uses the cloudmusic folder
                // instead.
                m.savepath = Path.Combine(realpath, "云端加歌", DateTime.Now.ToString("yyyyMM"), Path.GetFileName(m.filepath));
                if (DataBaseCommon.Int.dbtype == 2)
                    m.savepath = Path.Combine(realpath, "cloudmusic", DateTime.Now.ToString("yyyyMM"), Path.GetFileName(m.filepath));
            }
            else
                m.savepath = save_dir;
            // Recording the move is the last step, so every earlier return leaves the move table
            // untouched.
            _dlaccess.InsertCanMove(m);
            return true;
        }

        /// <summary>
        /// 查询歌曲获取文件地址
        /// </summary>
        /// <param name="filepath">歌曲文件地址</param>
        /// <param name="groupid">组id</param>
        /// <returns></returns>
        private long GetFileLength(string filepath, int groupid)
        {
            // Throws KeyNotFoundException for a group id missing from FileServers; callers catch
            // it per record.
            return DiskCheckViewModel.Ins.GetFileLength(filepath, this.FileServers[groupid], 10);
        }

        /// <summary>
        /// 刷新服务器列表
        /// </summary>
        public void QueryFileServers(bool refresh)
        {
            // Main-group servers query with setting 1, any other mode with 0; GetFileServer
            // returns the map and the main group id together.
            int setting = 0;
            try
            {
                //如果是主组
                if (ClientSettingHelper.Setting.ServerModel == "主组")
                {
                    setting = 1;
                }
                // If GetFileServer throws, the catch logs it and the previous dictionary stays in
                // place.
                this._fileservers = _dlaccess.GetFileServer(out this._main_groupid, setting);

                if (this._main_groupid < 0)
                {
                    ClassLoger.DEBUG("CloudIISService", "DiskCheck.QueryFileServers: 您当前服务器有多个组被设置为主组 请重新设置主组");
                }
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISService", "获取服务器列表失败" + e.Message);
            }
        }

        /// <summary>
        /// 获取磁盘信息
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="disk">磁盘路径</param>
        /// <returns></returns>
        public Dictionary<string, long> GetFileServerDisk(string ip, string disk)
        {
            return DiskCheckViewModel.Ins.GetFileServerDisk(ip, disk);
        }

        /// <summary>
        /// 移动的时候 删除原始磁盘上的异地歌曲，便于节省磁盘空间
        /// </summary>
        /// <param name="groupid"></param>
        /// <param name="file"></param>
        public void DelMediaFile(int groupid, string file)
        {
            // Unknown groups and groups with no servers make the call do nothing instead of
            // raising an error.
            if (!this.FileServers.Keys.Contains(groupid))
                return;
            //主组是否已满
            List<FileServer> diskverr_f = ServerDiskCheck.Ins.FileServers[groupid];
            if (diskverr_f.Count <= 0)
            {
                return;
            }
            DiskCheckViewModel.Ins.DelMediaFile(diskverr_f, file, groupid);
        }
    }
}
