using Cloud;
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading;
using Common.com;
using System.Linq;
using Cloud.ViewModes.IISService;
using Cloud.Foundations;

namespace Cloud.IISServices.op
{
        /// <summary>
        /// Orders FileInfo objects by last write time. Both arguments must be FileInfo.
        /// </summary>
        public class FileComparer : System.Collections.IComparer
        {
                int System.Collections.IComparer.Compare(Object o1, Object o2)
                {

                        FileInfo file1 = o1 as FileInfo;
                        FileInfo file2 = o2 as FileInfo;

                        // Ascending order, so the oldest file sorts first.
                        return file1.LastWriteTime.CompareTo(file2.LastWriteTime);
                }
        }
        /// <summary>
        /// Background jobs for the download folder: queuing downloaded songs for placement, pushing
        /// material files to the servers, cleaning the folder, and watching for the setup file.
        /// </summary>
        public class AssignTasks : IWork
        {

                private static AssignTasks _int = null;
                public static AssignTasks Int
                {
                        get
                        {
                                if (_int == null)
                                {
                                        _int = new AssignTasks();
                                }
                                return _int;
                        }
                }
                /// <summary>
                /// Cursor into the pending-download records. It is kept between FillData runs and
                /// reset to 0 only when a fetch comes back empty.
                /// </summary>
                private int DownIndex;
                private IISAccess _iisaccess = new IISAccess();
                private DownLoadAccess _dlaccess = new DownLoadAccess();
                private MediasAccess _mediaaccess = new MediasAccess();
                private LocalAccess _localaccess = new LocalAccess();
                private MusicAccess _musicaccess = new MusicAccess();
                private DownAccess _dal = new DownAccess();
                private bool IsWork = true;

                #region 对线程服务的启动和停止的实现函数
                /// <summary>
                /// Each job gets its own thread-pool item. All of them loop until stop() clears
                /// IsWork.
                /// </summary>
                public void start()
                {
                        ThreadPool.QueueUserWorkItem(FillData, null);
                        ThreadPool.QueueUserWorkItem(CheckInfo, null);
                        ThreadPool.QueueUserWorkItem(Checksetting, null);

                }

                /// <summary>
                /// Each loop checks the flag about once a second. ResetMaterial also checks it
                /// between materials and during its waits.
                /// </summary>
                public void stop()
                {
                        IsWork = false;
                }
                #endregion
                /// <summary>
                /// 删除文件
                /// </summary>
                /// <param name="obj"></param>
                private void DeleteFile(object obj)
                {
                        //每隔2小时执行一次
                        int _toaddtime = -1;
                        while (IsWork)
                        {
                                System.Threading.Thread.Sleep(1000);
                                _toaddtime++;
                                if (_toaddtime >= 7200 || _toaddtime <= 0)
                                {
                                        _toaddtime = 0;
                                        List<CanDelete> list = _dlaccess.GetCanDelete();
                                        //进行删除文件
                                        ClassLoger.DEBUG("CloudIISService", new string[] { "AssignTasks:DeleteFile", string.Format("当前可删除的歌曲有{0}条", list.Count) });
                                        foreach (CanDelete model in list)
                                        {
                                                try
                                                {
                                                        model.FileName = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, model.MusicNo);
                                                        if (System.IO.File.Exists(model.FileName))
                                                        {
                                                                System.IO.File.Delete(model.FileName);
                                                        }
                                                        if (model.FileType == 0)
                                                        {
                                                                System.Threading.Thread.Sleep(50);
                                                        }
                                                }
                                                catch (Exception ex)
                                                {
                                                        ClassLoger.Error("CloudIISService", "删除文件时报错:" + ex.Message);
                                                }
                                        }
                                }
                        }
                }
                /// <summary>
                /// One-second tick. Song adding runs every 120 s and material upload every 3600 s.
                /// </summary>
                private void FillData(object obj)
                {
                        //开始执行
                        int _toaddtime = -1;
                        // Starting at −20 delays the first material upload by about 20 s after
                        // start.
                        int _addresource = -20;
                        while (IsWork)
                        {
                                System.Threading.Thread.Sleep(1000);
                                _toaddtime++;
                                _addresource++;
                                // If the service is stopped when the counter passes 3600, the
                                // counter is not reset, so the check repeats every second until
                                // the stop clears. The continue also skips song adding for that
                                // tick.
                                if (_addresource == 0 || _addresource > 3600)
                                {
                                        if (SettingCheck.Ins.IsStop)
                                        {
                                                continue;

                                        }
                                        _addresource = 0;
                                        // Queued separately, so a long material upload does not
                                        // hold up song adding.
                                        ThreadPool.QueueUserWorkItem(ResetMaterial, null);
                                }

                                // _toaddtime reaches 0 on the first tick, so song adding runs
                                // almost at once after start.
                                if (_toaddtime >= 120 || _toaddtime <= 0)
                                {   //120s
                                        _toaddtime = 0;
                                        if (SettingCheck.Ins.IsStop)
                                        {
                                                // While stopped, only the status "1" is recorded and
                                                // no songs are added.
                                                _dlaccess.SystemSettinginfo("1", "新增歌曲加载");
                                        }
                                        else
                                        {
                                                try
                                                {
                                                        ClassLoger.DEBUG("CloudIISServers", new string[] { "DataBaseCommon.Int.dbtype", DataBaseCommon.Int.dbtype.ToStr() });
                                                        this.FillData(true);
                                                }
                                                catch (Exception ex)
                                                {
                                                        ClassLoger.Error("CloudIISService", "IIS.filldata()" + ex.Message, ex);
                                                }
                                        }

                                }
                        }
                }
                /// <summary>
                /// 加歌
                /// </summary>
                private void FillData(bool isJudge)
                {
                        // Queues downloaded songs to be placed on a server group. isJudge is true
                        // on the 120 s path and false on the periodic retry from CheckInfo.
                        bool isd = true;
                        if (isJudge)
                        {
                                int[] istatus = _dlaccess.GetAddStatus();
                                if (istatus != null && istatus.Length > 1)
                                {
                                        int icount = istatus[0];
                                        int isuccess = istatus[1];
                                        // Skips the run when more than 50 attempts succeeded less
                                        // than half the time. For example, 29 of 60 gives 0.48, so
                                        // nothing is added.
                                        if (icount > 50 && isuccess * 1.0 / icount < 0.5)
                                        {
                                                isd = false;
                                        }

                                }
                        }
                        if (isd)
                        {
                                // Starts at 1, so index − 1 is the number of songs queued in this
                                // batch.
                                int index = 1;//控制加载数量
                                // Counts the batches that queued nothing.
                                int ioffIndex = 1;
                                bool resetIndex = true;
                                while (true)
                                {
                                        // Cleared before every fetch. The argument is true only on
                                        // the CheckInfo path.
                                        _dlaccess.ClearCanAdd(!isJudge);

                                        SettingCheck.Ins.dc.clearcache();
                                        List<DownInfo> listRec = _dlaccess.GetNeedDown(DownIndex);

                                        if (listRec == null || listRec.Count <= 0)
                                        {
                                                // Leaving here keeps resetIndex true, so the cursor
                                                // goes back to 0 and the next run starts over.
                                                break;
                                        }
                                        ClassLoger.Info("CloudIISService", new string[] { "开始执行加歌" });
                                        _dlaccess.SystemSettinginfo("0", "新增歌曲加载");
                                        // The first iend characters of a save path name the target
                                        // disk: 3 by default, or 14 when dbtype is 2. For example,
                                        // "E:\songs\1.mpg" gives "e:\".
                                        int iend = 3;
                                        if (DataBaseCommon.Int.dbtype == 2)
                                        {
                                                iend = 14;
                                        }
                                        foreach (DownInfo dr in listRec)
                                        {
                                                System.Threading.Thread.Sleep(50);
                                                // At most 100 songs are queued per batch. The sleep
                                                // before this check still runs.
                                                if (index > 100)
                                                {
                                                        break;
                                                }
                                                // The cursor moves past every record looked at,
                                                // including ones skipped below.
                                                DownIndex = dr.id;

                                                string savepath = "";
                                                int igrouid = ServerDiskCheck.Ins.Main_GroupId;
                                                FileInfo _fileNameinfo = new FileInfo(System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, dr.musicno));
                                                // Without the downloaded file, the record cannot be
                                                // used, so it is dropped.
                                                if (!_fileNameinfo.Exists)
                                                {   //获取不到文件名
                                                        ClassLoger.Info("AssignTask", new string[] { "FillData", "本地文件不存在，编号：" + dr.musicno });
                                                        _dlaccess.DelDown(dr.id);
                                                        continue;
                                                }
                                                string extensionnew = Path.GetExtension(dr.musicno).ToLower();
                                                bool isexists = false;
                                                string olddisk = "";
                                                Cloud.ShowModels.local.Medias mclass = _mediaaccess.GetMedias(dr.musicid.ToString());
                                                if (mclass != null)
                                                {
                                                        ClassLoger.Info("AssignTask", new string[] { "FillData", "数据库记录存在，编号：" + dr.musicno });
                                                        igrouid = mclass.groupid;
                                                        olddisk = _mediaaccess.GetMediaFileName(mclass.manageid);
                                                        // Returns the number of servers in the song's group
                                                        // that report the old file, or −1 when the check
                                                        // gives no result or fails.
                                                        int iresult = MediaExists(olddisk, ServerDiskCheck.Ins.FileServers[igrouid]);
                                                        ClassLoger.Info("AssignTask", new string[] { "FillData", string.Format("文件查询结果：{0} 编号：{1}", iresult, dr.musicno) });
                                                        // The check failed, so the song is left for a later
                                                        // run.
                                                        if (iresult == -1)
                                                        {
                                                                continue;
                                                        }
                                                       
                                                        // No server holds the old file, so the song is
                                                        // placed as new in the main group.
                                                        if (iresult == 0)
                                                        {
                                                                olddisk = "";
                                                                igrouid = ServerDiskCheck.Ins.Main_GroupId;
                                                        }
                                                }

                                                if (!Common.com.ValidHelper.IsNull(olddisk))
                                                {
                                                        string extensionold = Path.GetExtension(olddisk).ToLower();

                                                        // The old path is lower-cased and given the new
                                                        // extension. For example, "E:\S\12.MPG" with a new
                                                        // ".mkv" gives "e:\s\12.mkv".
                                                        if (extensionold != extensionnew)
                                                        {
                                                                olddisk = olddisk.ToLower().Replace(extensionold, extensionnew);
                                                        }
                                                        savepath = olddisk;
                                                        isexists = true;
                                                }


                                                // On the 120 s path, a save path already stored on
                                                // the record wins over the old file's path.
                                                if (!ValidHelper.IsNull(dr.savepath) & isJudge)
                                                {
                                                        savepath = dr.savepath;
                                                }
                                                string disk = "";
                                                if (!String.IsNullOrEmpty(savepath))
                                                {
                                                        // Left empty when there is no save path. InputDisk
                                                        // then picks any disk.
                                                        disk = savepath.Substring(0, iend).ToLower();
                                                }
                                                string drive = "";
                                                // An existing file keeps its disk if that disk has
                                                // room for this file. Otherwise InputDisk chooses a
                                                // disk and reports its group through igrouid.
                                                if (isexists)
                                                {
                                                        if (SettingCheck.Ins.IsCanAdd(_fileNameinfo.Length, igrouid, disk))
                                                        {
                                                                drive = disk;
                                                        }
                                                }
                                                else
                                                {
                                                        drive = SettingCheck.Ins.InputDisk(_fileNameinfo.Length, true, disk, out igrouid);
                                                }


                                                // No disk has room, or the group's servers are not
                                                // running. The song is skipped and not counted.
                                                if (String.IsNullOrEmpty(drive))
                                                {
                                                        if (!String.IsNullOrEmpty(disk))
                                                        {
                                                                ClassLoger.DEBUG("CloudIISService", "视频服务器加歌目录下磁盘剩余空间不足 或组内服务器未启动:" + disk);
                                                                UploadLog.Int.CloudError(disk + "磁盘剩余空间不足 或组内服务器未启动", "key_" + disk, 2);
                                                        }
                                                        else
                                                        {
                                                                ClassLoger.DEBUG("CloudIISService", "视频服务器所有磁盘剩余空间不足 或组内服务器未启动:");
                                                        }
                                                        continue;
                                                }
                                                // A new path is built from the chosen drive and the
                                                // version folder, or from MainPath when automatic
                                                // paths are off.
                                                if (string.IsNullOrEmpty(savepath))
                                                {
                                                        if (ClientSettingHelper.Setting.IsAutoPath == false)
                                                        {
                                                                savepath = System.IO.Path.Combine(ClientSettingHelper.Setting.MainPath, dr.musicno);
                                                        }
                                                        else
                                                        {
                                                                savepath =System.IO.Path.Combine(drive, dr.version, dr.musicno);
                                                        }

                                                        // Only reached from CheckInfo (isJudge false),
                                                        // because the 120 s path would already have used
                                                        // dr.savepath. The old location's records and file
                                                        // are cleared before the new path is queued.
                                                        if (!Common.com.ValidHelper.IsNull(dr.savepath) && savepath.ToLower() != dr.savepath.ToLower())
                                                        {
                                                                //清除一些历史数据

                                                                _dlaccess.ClearAddLog(dr.musicid);
                                                                _dlaccess.UpdateDownPath(dr.musicid);
                                                                ServerDiskCheck.Ins.DelMediaFile(igrouid, dr.savepath);


                                                        }
                                                }
                                                index++;
                                                ClassLoger.DEBUG("CloudIISService", "保存路径:" + savepath);
                                                _dlaccess.InsertCanAdd(dr.musicid, savepath, dr.musicno, dr.name, dr.actor, igrouid, isexists);
                                        }
                                        // Stops after the first batch that queued anything. The
                                        // cursor is kept so the next run continues after it.
                                        if (index != 1)
                                        {
                                                resetIndex = false;
                                                break;
                                        }
                                        ClassLoger.DEBUG("CloudIISServers", "Index" + index);
                                        ioffIndex++;
                                        // At most two batches that queue nothing are fetched per
                                        // run.
                                        if (ioffIndex >= 3)
                                        {
                                                resetIndex = false;
                                                break;
                                        }
                                }
                                // The cursor is reset only when a fetch came back empty.
                                if (resetIndex && DownIndex != 0)
                                {
                                        DownIndex = 0;
                                }
                                GC.Collect();

                        }


                }
                /// <summary>
                /// 重置MATERIAL
                /// </summary>
                /// <param name="obj"></param>
                private void ResetMaterial(object obj)
                {
                        // Pushes each material marked with operation "3" from the download folder
                        // to every server group, then marks it as DOWNLOAD.
                        Dictionary<int, Cloud.ShowModels.ShowMaterial> dt = _localaccess.karaok_GetMaterial();
                        if (dt != null && dt.Count > 0)
                        {
                                foreach (int id in dt.Keys)
                                {
                                        if (!IsWork)
                                        {
                                                break;
                                        }
                                        ShowMaterial model = dt[id];
                                        string File = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, model.FileName);
                                        // Only operation "3" is handled here, and only when its
                                        // file is present in the download folder.
                                        if (model.Operation == "3")
                                        {
                                                //IIS主动获取文件
                                                if (System.IO.File.Exists(File))
                                                {
                                                        string httpfie = String.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, model.FileName);
                                                      
                                                        // With dbtype 2, the local path is used instead of
                                                        // the HTTP address on port 21456 of HostIp.
                                                        if (DataBaseCommon.Int.dbtype == 2)
                                                        {
                                                                httpfie = File;
                                                        }
                                                        foreach (int igroupid in ServerDiskCheck.Ins.FileServers.Keys)
                                                        {
                                                                // Errors for one group are swallowed, so the
                                                                // remaining groups are still tried.
                                                                try
                                                                {
                                                                        if (DataBaseCommon.Int.dbtype == 1)
                                                                        {
                                                                                DiskCheckViewModel.Ins.MoveFile(model.SavePath, httpfie, ServerDiskCheck.Ins.FileServers[igroupid], 1);


                                                                        }
                                                                        else
                                                                        {
                                                                                Common.com.linuxsync.Ins.putfiles(File, model.SavePath, igroupid, true, 0);
                                                                        }
                                                                        int ilog = 0;
                                                                        // Waits about 61 s per group before unpacking, or
                                                                        // less if the service stops.
                                                                        while (ilog <= 60 && IsWork)
                                                                        {
                                                                                ilog++;
                                                                                System.Threading.Thread.Sleep(1000);

                                                                        }
                                                                        if (!IsWork)
                                                                        {
                                                                                break;
                                                                        }
                                                                        // Unpacks into the folder that holds SavePath. For
                                                                        // example, "d:\mat\a.zip" unpacks into "d:\mat\".
                                                                        if (model.FileType == 1)
                                                                        {
                                                                                //进行解压转移文件操作
                                                                                DiskCheckViewModel.Ins.UnPackFile(model.SavePath, model.SavePath.Replace(Path.GetFileName(model.SavePath), ""), ServerDiskCheck.Ins.FileServers[igroupid]);
                                                                        }
                                                                }
                                                                catch
                                                                {

                                                                }
                                                        }
                                                        // Set after all groups are attempted, whatever the
                                                        // result of each, unless the service stopped first.
                                                        if (!IsWork)
                                                        {
                                                                break;
                                                        }
                                                        _localaccess.karaok_UpdateMaterial(model.Id, (int)MaterialOperation.DOWNLOAD);
                                                }

                                        }
                                }
                        }
                }
                /// <summary>
                /// 定期执行的线程
                /// </summary>
                /// <param name="obj"></param>
                private void CheckInfo(object obj)
                {
                        // Starts 60 s short of 14400, so the first song-adding retry runs about 60
                        // s after start and the first cleanup about 61 s after start. After that,
                        // the retry runs every 7200 s and the cleanup every 14401 s.
                        int _intermitTime = 4 * 3600 - 60;
                        while (IsWork)
                        {
                                _intermitTime++;
                                System.Threading.Thread.Sleep(1000);
                                // Runs at 7200 and again at 14400, just before the counter resets.
                                if (_intermitTime > 0 && _intermitTime % 7200 == 0)
                                {
                                        //试一试加歌
                                        try
                                        {
                                                FillData(false);
                                        }
                                        catch { }

                                }
                                // Cleanup of the download folder. Exceptions are swallowed so the
                                // loop keeps running.
                                if (_intermitTime > 14400)
                                {
                                        _intermitTime = 0;
                                        try
                                        {
                                                ClassLoger.Info("CloudIISService", new string[] { "检测错误的数据信息" });
                                                // Without a loaded store, the counter is set back so
                                                // the check is tried again about a minute later.
                                                if (Global.Instance.StoreId <= 0)
                                                {  //没有加载客户端
                                                        _intermitTime = 4 * 3600 - 60;
                                                        continue;
                                                }
                                                DelMusicDownLoadFile();
                                                CheckFile();
                                                GC.Collect();

                                        }
                                        catch { }
                                }
                        }
                }


                /// <summary>
                /// Removes .td and .cfg files in the top level of the download folder once they are
                /// 5 days old by last write time.
                /// </summary>
                private void CheckFile()
                {
                        //检测中转文件歌曲文件是否都停止了!
                        if (Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                        {
                                string[] filelist = Directory.GetFiles(ClientSettingHelper.Setting.DownLoadPath);
                                foreach (string file in filelist)
                                {
                                        try
                                        {
                                                string extension = Path.GetExtension(file).ToLower();
                                                //是td文件并没有释放
                                                if (extension == ".td" || extension == ".cfg" )
                                                {
                                                        FileInfo _file = new FileInfo(file);

                                                        // Each file has its own try, so one locked file does
                                                        // not stop the rest.
                                                        if (_file.LastWriteTime.AddDays(5) <= DateTime.Now)
                                                        {
                                                                _file.Delete();
                                                        }

                                                }
                                        }
                                        catch (Exception ex)
                                        {

                                                ClassLoger.Error("CloudIISService", "删除异常歌曲报错" + ex.Message);
                                        }
                                }
                        }
                }
                /// <summary>
                /// 删除本地歌曲下载的文件
                /// </summary>
                private void DelMusicDownLoadFile()
                {

                        // Frees space in the download folder only when its drive is low on space.
                        // At most 200 files are deleted per call.
                        try
                        {
                                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                                {
                                        return;
                                }
                                // The first three characters of the path, such as "D:\", name the
                                // drive to check.
                                DriveInfo info = new DriveInfo(ClientSettingHelper.Setting.DownLoadPath.Substring(0, 3));

                                // More than 20 × 1024³ bytes free means there is nothing to do.
                                if (info.TotalFreeSpace > 21474836480)
                                {
                                        ClassLoger.Info("AddDown", new string[] { "中转下载空间充足" });
                                        return;
                                }
                                ClassLoger.Info("AddDown", new string[] { "中转下载空间不足,进行本地文件清理" });

                                // Top-level files only, sorted oldest first, so the oldest files
                                // are deleted first.
                                FileInfo[] array1 = GetFiles(ClientSettingHelper.Setting.DownLoadPath);
                                if (array1.Count() <= 0)
                                {
                                        ClassLoger.Info("AddDown", new string[] { "暂时本地歌曲文件" });
                                        return;
                                }

                                int ilog = 0;
                                try
                                {
                                        // Phase one deletes every file older than two months. One
                                        // failure ends this phase, but phase two still runs.
                                        List<FileInfo> listOldFile = array1.Where(p => p.LastWriteTime < DateTime.Now.AddMonths(-2)).ToList();
                                        //直接删除2月前的文件
                                        if (listOldFile != null && listOldFile.Count > 0)
                                        {
                                                ClassLoger.Info("AddDown", new string[] { "本地2月前歌曲数量" + listOldFile.Count });
                                                foreach (FileInfo _file in listOldFile)
                                                {
                                                        _file.Delete();
                                                        ilog++;
                                                        // The 200 limit is shared by both phases. Returning
                                                        // here also skips the GC.Collect at the end.
                                                        if (ilog >= 200)
                                                        {
                                                                return;
                                                        }
                                                }

                                        }


                                }
                                catch (Exception ex)
                                {

                                        ClassLoger.Error("AddDown", "删除本地2月前失败" + ex.Message);
                                }
                                //查询下载完成的歌曲
                                List<FileInfo> listFile = array1.Where(p => p.LastWriteTime > DateTime.Now.AddMonths(-2) && p.LastWriteTime < DateTime.Now.AddDays(-1)).ToList();
                                // Phase two covers files last written between two months and one
                                // day ago. Files outside that window are not touched.
                                if (listFile != null && listFile.Count > 0)
                                {
                                        ClassLoger.Info("AddDown", new string[] { "本地2月内并大于7的歌曲数量" + listFile.Count });
                                        foreach (FileInfo file in listFile)
                                        {
                                                try
                                                {
                                                        string musicno = System.IO.Path.GetFileName(file.Name);
                                                        string extension = file.Extension;
                                                        // Removing the extension leaves the song number. For
                                                        // example, "1234.mpg" gives "1234".
                                                        string no = musicno.Replace(extension, "");
                                                        if (!SettingCheck.Ins.MusicExtension.Contains(extension.ToLower()))
                                                        {   //视频扩展名
                                                                continue;
                                                        }
                                                        // Files whose names are not numeric are never
                                                        // deleted here.
                                                        if (ValidHelper.TryToInt(no, -1) == -1)
                                                        {
                                                                continue;
                                                        }
                                                        //查询歌曲编号状态
                                                        int istate = _musicaccess.ShowDownInfoState(no);
                                                        // Deleted only when the song's download state is 2.
                                                        if (istate == 2)
                                                        {
                                                                //歌曲可以删除
                                                                file.Delete();
                                                                ilog++;
                                                                if (ilog >= 200)
                                                                {
                                                                        return;
                                                                }
                                                        }
                                                }
                                                catch (Exception ex)
                                                {
                                                        ClassLoger.Error("CloudIISService", new string[] { "adddownload," + ex.Message, ex.StackTrace });
                                                }

                                        }
                                }


                        }
                        catch (Exception ex)
                        {
                                ClassLoger.Error("CloudIISService", new string[] { "adddownload," + ex.Message, ex.StackTrace });
                        }
                        GC.Collect();
                }

                /// <summary>
                /// Returns the number of servers in the list that report the file. 0 means none
                /// have it, and −1 means the check gave no result or threw.
                /// </summary>
                public int MediaExists(string path, List<Cloud.ShowModels.local.FileServer> list)
                {
                        try
                        {
                                Dictionary<string, int> dic = DiskCheckViewModel.Ins.Exists(path, list);
                                if (dic != null)
                                {
                                        // Only entries with value 1 are counted as present.
                                        return dic.Where(key => key.Value == 1).Select(key => key.Key).Count();
                                }
                                return -1;
                        }
                        catch (System.Exception ex)
                        {
                                Common.com.ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:MediaExists()", ex.Message });
                                return -1;
                        }
                }

                /// <summary>
                /// Looks for setting.db next to the service. The first check runs after about 60 s.
                /// </summary>
                private void Checksetting(object obj) { 

                        int _intermitTime = 0;
                        int _checkTime = 60;
                        while (IsWork)
                        {
                                System.Threading.Thread.Sleep(1000);
                                _intermitTime++;
                                if (_intermitTime >= _checkTime)
                                {
                                        _intermitTime = 0;
                                        string _mainpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setting.db");
                                        // Once the file is found, it is checked again daily. While
                                        // it is missing, the warning is shown every hour.
                                        if (File.Exists(_mainpath))
                                        {
                                                _checkTime = 3600 * 24;
                                        }
                                        else
                                        {
                                                MessageBlock.Start("云端配置文件出错，会影响云端正常加歌，请从新跑云端向导。", "0");
                                                _checkTime = 3600;
                                        }
                                }
                        }
                }
                /// <summary>
                /// Returns the top-level files of path, oldest last write first. A missing
                /// directory throws.
                /// </summary>
                public FileInfo[] GetFiles(string path)
                {
                        DirectoryInfo di = new DirectoryInfo(path);
                        FileInfo[] array1 = di.GetFiles();
                        FileComparer _FileComparer = new FileComparer();
                        Array.Sort(array1, _FileComparer);
                        return array1;
                }
        }
}
