using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels.local;
using System.Collections.Generic;
using Common.com;
using System.Threading;
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Timers;
using Cloud.ViewModes;
using Cloud.ShowModels;
using Cloud.ViewModes.IISService;
namespace Cloud.IISServices.op
{
        /// <summary>
        /// Background job that frees space on the file servers by deleting songs with no order
        /// history. The work runs on one thread-pool loop started by start().
        /// </summary>
        public class DeleteMusic : ServiceWork
        {
                private static DeleteMusic _ins = null;
                /// <summary>
                /// Created on first access. Every caller shares this one instance and its
                /// last_exectime.
                /// </summary>
                public static DeleteMusic Ins
                {
                        get
                        {
                                if (_ins == null)
                                {
                                        _ins = new DeleteMusic();
                                }
                                return DeleteMusic._ins;
                        }
                }
                private DownLoadAccess _dlaccess = new DownLoadAccess();
                private IISAccess _iisaccess = new IISAccess();
                private MediasAccess _mediaaccess = new MediasAccess();
                private RecoveryAccess _recAces = new RecoveryAccess();
                private LocalAccess _local = new LocalAccess();
                private DeleteMusic()
                {

                }


                /// <summary>
                /// Decides whether a group needs cleaning. A single server below the threshold is
                /// enough to clean the whole group, because the flag is never reset inside the
                /// loop.
                /// </summary>
                private void CheckDisk(List<Cloud.ShowModels.local.FileServer> list, int groupid)
                {
                        bool bNeeddel = false;
                        foreach (Cloud.ShowModels.local.FileServer model in list)
                        {
                                Dictionary<string, long> dtFileServer = Cloud.ViewModes.IISService.DiskCheckViewModel.Ins.GetFileServerDisk(model.ip, "");
                                // D:\ and Z:\ are left out of the total, so space on those drives
                                // never delays a cleanup.
                                if (dtFileServer.Keys.Contains("D:\\"))
                                {
                                        dtFileServer.Remove("D:\\");
                                }
                                if (dtFileServer.Keys.Contains("Z:\\"))
                                {
                                        dtFileServer.Remove("Z:\\");
                                }
                                if (dtFileServer.Count > 0)
                                {
                                        long lmin = 161061273600;
                                        // Each remaining drive is reduced by 10 × 1024³ and the
                                        // result is compared with 150 × 1024³. For example, three
                                        // drives reporting 60 × 1024³ each give 180 − 30 = 150 (×
                                        // 1024³), which is at the limit, so cleanup starts.
                                        if (dtFileServer.Values.Sum() - dtFileServer.Values.Count * 1024L * 1024 * 1024 * 10 <= lmin)
                                        {
                                                bNeeddel = true;
                                        }
                                }

                        }

                        // A server that reports no drives other than D: and Z: never sets the
                        // flag.
                        if (!bNeeddel)
                        {
                                ClassLoger.DEBUG("CloudIISService.DeleteMusic.checkdisk", "组" + groupid + "空间充足，不需要清理文件");
                                return;

                        }
                        ClearDisk(list, groupid);
                }
                /// <summary>
                /// 清理磁盘
                /// </summary>
                private void ClearDisk(List<Cloud.ShowModels.local.FileServer> lists, int groupid)
                {
                        //取得待删除数据
                        ClassLoger.Info("CloudIISService.DeleteMusic", new string[] { "组 [" + groupid + "]空间不足,开始检测可删除的文件" });
                        // Candidate song numbers come from the online list. With no candidates
                        // there is nothing that may be deleted, so the run stops.
                        List<string> list = Cloud.ViewModes.ViewService.LibraryRefViewModel.Ins.GetDelMusicList();
                        if (list == null || list.Count == 0)
                        {
                                ClassLoger.Info("CloudIISServices", new string[] { "ClearDisk", "获取线上数据为空,不支持删除" });
                                return;
                        }
                        //获取历史点歌数据
                        Dictionary<string, string> dtmusic = _iisaccess.GetMusicRecordList();
                        //获取本地点歌数据
                        Dictionary<int, int> dtLocalMusic = _mediaaccess.GetMediaOrder(-40, 1);
                        Dictionary<int, int> dthistoryOrder = _mediaaccess.GetMediasOrderHistory();

                        // Without any order history, no song can be shown to be unordered, so
                        // deletion is refused outright.
                        if (dthistoryOrder == null || dthistoryOrder.Count == 0)
                        {
                                ClassLoger.Info("CloudIISServices", new string[] { "ClearDisk", "无历史记录,不支持删除" });
                                return;
                        }

                        // Only candidates that have a file in this group can be deleted.
                        // Candidates without a file here are still consumed from the list.
                        Dictionary<string, MediaFiles> dtmedia = _mediaaccess.GetServerMediaFileByGroup(groupid);
                        int ilog = 0;

                        // Runs until 1000 songs have been deleted or the candidate list is used
                        // up.
                        do
                        {
                                if (list.Count > 0)
                                {
                                        // Works on a copy of up to 2000 keys, so removing keys
                                        // from list inside the loop does not break the
                                        // enumeration.
                                        foreach (string key in list.Take(2000).ToList())
                                        {
                                                // At most 1000 deletions per run. The while
                                                // condition then ends the outer loop as well.
                                                if (ilog == 1000)
                                                {
                                                        break;
                                                }
                                                // A song is kept if it shows up in recent local
                                                // orders, in order history, or in the music record
                                                // table loaded before the loop.
                                                if (dtmedia.Keys.Contains(key))
                                                {
                                                        MediaFiles media = dtmedia[key];
                                                        //存在点歌，不进行删除
                                                        if (!dtLocalMusic.Keys.Contains(media.MediaID) && !dthistoryOrder.Keys.Contains(media.MediaID) && !dtmusic.ContainsKey(key))
                                                        {
                                                                try
                                                                {
                                                                        MusicRecord model = new MusicRecord
                                                                        {
                                                                                R_GroupId = groupid,
                                                                                R_No = media.MediaNo.ToStr(),
                                                                                R_MusicSavePath = media.MediaFileName,
                                                                                R_State = 1,
                                                                        };
                                                                        ClassLoger.DEBUG("CloudIISService.op.DeleteMusic", "删除源歌曲文件：" + media.MediaNo);
                                                                        // The deletion record is written before the engine
                                                                        // call and the file removal. If a later step throws,
                                                                        // the record stays written.
                                                                        _iisaccess.InsertMusicRecord(model);
                                                                        _recAces.EngineDelAllLose(media.MediaNo.ToStr(), 0);
                                                                        Cloud.ViewModes.IISService.DiskCheckViewModel.Ins.DelMediaFile(lists, media.MediaFileName, groupid);
                                                                        // Short pause between deletions to spread the load
                                                                        // on the file servers.
                                                                        System.Threading.Thread.Sleep(50);
                                                                        ilog++;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                        // A failed song is not counted toward the 1000
                                                                        // limit. Its key is still removed below, so it is
                                                                        // not tried again in this run.
                                                                        ClassLoger.Error("CloudIISServices", new string[] { "DeleteMusic", ex.Message });
                                                                }



                                                        }


                                                }
                                                // Every key is removed whether or not it was
                                                // deleted. This guarantees the list shrinks and the
                                                // loop ends.
                                                list.Remove(key);



                                        }
                                }

                                else
                                {
                                        // The list is empty, so a value above 1000 ends the
                                        // do-while.
                                        ilog = 1001;
                                }

                        } while (ilog < 1000);

                        ClassLoger.Info("CloudIISServices", new string[] { "DelMusic", "歌曲处理完成" });
                        // Reported once the run finishes, even when nothing was deleted.
                        UploadLog.Int.CloudError("执行删除点击量为0的歌曲", "delmusic", 1);


                }
                /// <summary>
                /// 执行所有点击为0删除
                /// </summary>
                private void DelRecodMusic()
                {
                        int dtonline = 0;
                        int con = 1440 * 60 - 600;
                        while (IsWork)
                        {
                                dtonline++;
                                System.Threading.Thread.Sleep(1000);
                                if (dtonline >= con)
                                {
                                        dtonline = 0;
                                }
                        }


                }
                
                /// <summary>
                /// Same effect as stop(). The loop ends within about a second.
                /// </summary>
                public void Stop()
                {
                        IsWork = false;
                }
                /// <summary>
                /// Worker loop: wait, check the preconditions, then check every group that is due.
                /// The first pass waits about 300 s, and later passes about 60 s.
                /// </summary>
                public override void start()
                {
                        IsWork = true;
                        ThreadPool.QueueUserWorkItem(e =>
                        {
                                int sleeptime = 300;
                                while (IsWork)
                                {
                                        // sleep(n) returns after about n+1 seconds, or sooner once
                                        // IsWork is false.
                                        sleep(sleeptime);
                                        sleeptime = 60;
                                        try
                                        {
                                                // last_exectime is left unchanged here, so the job
                                                // is tried again on the next minute-long cycle.
                                                if (SettingCheck.Ins.IsStop)
                                                {
                                                        ClassLoger.DEBUG("CloudIISService", new string[] { "DeleteMusic.start()", "服务已停止或者不在加歌时间内" });
                                                        continue;
                                                }
                                                // Runs at most once per calendar day and never
                                                // within 12 hours (43200 s) of the last run.
                                                if (!this.canexec(12 * 60 * 60))
                                                {   //是否可以执行
                                                        continue;
                                                }

                                                if (KtvManage.Ins.strorinfo.IsAllowDelSong == 0)
                                                {
                                                        // Marks the pass as done so the refusal is logged
                                                        // only once per day instead of every minute.
                                                        last_exectime = Common.com.Utils.GetUnixTime();
                                                        ClassLoger.Info("CloudIISService", new string[] { "DeleteMusic.start()", "当前用户不允许删歌" });
                                                        continue;
                                                }

                                                List<Cloud.ShowModels.local.FileServer> lists = new List<Cloud.ShowModels.local.FileServer>();
                                                // In the master/slave group setting, only the
                                                // non-main groups are cleaned. The main group is
                                                // never touched.
                                                if (ClientSettingHelper.Setting.ServerModel == "主从组")
                                                {
                                                        ClassLoger.Info("CloudIISService", new string[] { "DeleteMusic.start()", "主从组删除从组" });
                                                        List<int> keys = ServerDiskCheck.Ins.FileServers.Keys.ToList<int>();
                                                        keys.Remove(ServerDiskCheck.Ins.Main_GroupId);
                                                        if (keys.Count <= 0)
                                                        {  //没有资源机
                                                                // Skips this pass; the group list is checked again
                                                                // on the next cycle.
                                                                continue;
                                                        }
                                                        // Groups are processed in ascending id order.
                                                        keys.Sort();
                                                        foreach (int groupid in keys)
                                                        {
                                                                lists = ServerDiskCheck.Ins.FileServers[groupid];
                                                                CheckDisk(lists, groupid);

                                                        }

                                                }
                                                else
                                                {
                                                        ClassLoger.Info("CloudIISService", new string[] { "DeleteMusic.start()", "单主组删除主组" });
                                                        // In every other setting, only the main group is
                                                        // checked, and only if it has servers registered.
                                                        if (ServerDiskCheck.Ins.FileServers.Keys.Contains(ServerDiskCheck.Ins.Main_GroupId))
                                                        {
                                                                lists = ServerDiskCheck.Ins.FileServers[ServerDiskCheck.Ins.Main_GroupId];
                                                                CheckDisk(lists, ServerDiskCheck.Ins.Main_GroupId);
                                                        }
                                                }

                                                // Set only after a pass finishes without an
                                                // exception. A failed pass stays due.
                                                this.last_exectime = Common.com.Utils.GetUnixTime();
                                        }
                                        catch (Exception ex)
                                        {

                                                ClassLoger.Error("CloudIISService", new string[] { "DeleteMusic.Start()", ex.Message });
                                                // An exception delays only the next pass by an hour,
                                                // because the loop resets sleeptime to 60 right
                                                // after sleeping.
                                                sleeptime = 3600;
                                        }
                                }
                        });


                }


                /// <summary>
                /// The loop sees the flag within about a second and exits.
                /// </summary>
                public override void stop()
                {
                        IsWork = false;
                }
        }
}
