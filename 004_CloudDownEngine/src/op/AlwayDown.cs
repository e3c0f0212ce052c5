/*
 * Runs a background pipeline that downloads songs by number and places them on file servers.
 * AddMusicDownInfo queues a number both in memory and in the IIS-side list of type 0.
 * SelectDownLoad polls that list about every ten seconds and resolves each number to a media
 * record and a server group. It then either copies a file between servers, moves a matching file
 * already in the download folder, or hands the song to DownHelper. DownComplete re-lists finished
 * downloads as type 1, and MoveDownComplete polls that list, moving and registering each file
 * through MoveMedia and MoveCompleteHandle. GetMusicStatus reports progress from shared maps
 * guarded by one static lock, and start launches both loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.FileTransmit.DownManage;
using Cloud.DataAccess;
using Cloud.ShowModels.Json;
using Common.com;
using Cloud.ViewModes;
using Cloud.ShowModels.local;
using System.IO;
using Cloud.DataAccess.local;
using System.Threading;
using Cloud.DownEngine.DownManage;
using Cloud.ViewModes.IISService;

namespace Cloud.DownEngine.op
{
    /// <summary>
    /// Singleton worker whose collections are shared by the two pool-thread loops and by outside
    /// callers such as AddMusicDownInfo and GetMusicStatus; most reads and writes of them take the
    /// static lockobj.
    /// </summary>
    public class AlwayDown : IWork
    {
        /// <summary>
        /// Single instance, created on first read of Ins.
        /// </summary>
        private static AlwayDown _ins;

        /// <summary>
        /// Snapshot of active downloads keyed by MusicID, rebuilt from EmuleDown on every read of
        /// DownList.
        /// </summary>
        private Dictionary<int, DownLoaderAbs> _downdict;

        /// <summary>
        /// Final state per song number: written on a successful placement and by MusicError,
        /// cleared when the number is queued again in AddMusicDownInfo, and returned as-is by
        /// GetMusicStatus.
        /// </summary>
        private Dictionary<int, MediaDownStatus> _completelist;

        /// <summary>
        /// Queued numbers with their unique number, client IP and queue time; SelectDownLoad drops
        /// any listed number missing here and uses DownTime for the one-hour limit.
        /// </summary>
        private Dictionary<int, MediaNeedDownModel> _needdownlist;

        /// <summary>
        /// Names of songs whose download finished but which are not yet moved; GetMusicStatus
        /// reports 99 percent for them.
        /// </summary>
        private List<string> _becomlist;

        /// <summary>
        /// Caches the mediaid found by SelectDownLoad, keyed by the number's text, so
        /// MoveDownComplete can skip a database lookup; MoveCompleteHandle clears the entry once
        /// the move succeeds.
        /// </summary>
        private Dictionary<string, int> _mediaidlist;

        /// <summary>
        /// Lazily creates the instance the first time it is read.
        /// </summary>
        public static AlwayDown Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new AlwayDown();
                }
                return _ins;
            }
        }

        public Dictionary<int, DownLoaderAbs> DownList
        {
            get
            {
                lock (lockobj)
                {
                    // Keeps only the global EmuleDown entries whose OpType is 2, so downloads of
                    // other kinds never show up in this class's status.
                    IEnumerable<DownLoaderAbs> ineddown = EmuleDown.Instance.DownloadList.Where(ddl => ddl.MusicInfo.OpType == 2);
                    // A new dictionary is built on each read, so callers get a snapshot; if two
                    // entries share a MusicID, the later one wins.
                    _downdict = new Dictionary<int, DownLoaderAbs>();
                    foreach (DownLoaderAbs item in ineddown.ToList())
                    {
                        _downdict[item.MusicInfo.MusicID] = item;
                    }
                    return _downdict;
                }
            }
        }

        public Dictionary<int, MediaDownStatus> CompleteList
        {
            get
            {
                return _completelist;
            }
        }

        /// <summary>
        /// Loop flag for both workers; stop clears it, and each loop checks it once per second and
        /// before each song.
        /// </summary>
        bool IsWork = true;

        /// <summary>
        /// Data-access helpers are per instance and are used only from this class's methods.
        /// </summary>
        IISAccess _iisaccess = new IISAccess();

        MusicAccess _maccess=new MusicAccess();

        RecoveryAccess _recoveryaccess = new RecoveryAccess();

        LocalAccess _localaccess = new LocalAccess();

        MediasAccess _mediaaccess = new MediasAccess();

        LinuxMediaAccess _linuxmediaaccess = new LinuxMediaAccess();

        private AlwayDown()
        {
            _downdict = new Dictionary<int, DownLoaderAbs>();
            _completelist = new Dictionary<int, MediaDownStatus>();
            _becomlist = new List<string>();
            _needdownlist = new Dictionary<int, MediaNeedDownModel>();
            _mediaidlist = new Dictionary<string, int>();
        }

        #region 控制

        /// <summary>
        /// 开始下载
        /// </summary>
        public void start()
        {
            // Runs before either worker is queued, so both loops start after this call returns.
            _iisaccess.DelAlwaykey();

            // Each loop occupies a pool thread until stop is called.
            ThreadPool.QueueUserWorkItem(new WaitCallback(SelectDownLoad), null);

            ThreadPool.QueueUserWorkItem(new WaitCallback(MoveDownComplete), null);
        }

        public void stop()
        {
            // Both loops exit within about one second, and an active pass breaks at its next song.
            IsWork = false;
        }
        #endregion

        #region 下载
        public void SelectDownLoad(object obj)
        {
            // Reloads unfinished downloads into EmuleDown once, before polling starts.
            LoadMusic();
         
            // temp counts one-second sleeps, so a pass runs on every tenth tick (about every 10 s)
            // while IsWork is still checked each second.
            int temp = 0;
            while (IsWork)
            {
                Thread.Sleep(1000);
                temp++;
                if (temp >= 10)
                {
                    temp = 0;
                    // A pass needs the always-download setting on and the server-group map loaded.
                    if (SettingCheck.Ins.IsAlwayDown && ServerDisk.Ins.File_Dict != null)
                    {
                        try
                        {
                            // Type 0 is the queue of numbers to download, matching the
                            // AddNeedDown(…, 0) call in AddMusicDownInfo.
                            List<string> needdownlist = _iisaccess.GetNeedDownList(0);
                            if (needdownlist != null && needdownlist.Count > 0)
                            {
                                // Maps numeric file names in the download folder to their paths.
                                // For example, "12345.mp4" gives key 12345; files with no
                                // extension, or with a name that is not a positive number, are
                                // skipped.
                                var list = Directory.GetFiles(ClientSettingHelper.Setting.DownLoadPath).ToList();
                                Dictionary<int, string> dict = new Dictionary<int, string>();
                                foreach (string path in list)
                                {
                                    if (!ValidHelper.IsNull(Path.GetExtension(path)))
                                    {
                                        int musicno = ValidHelper.TryToInt(Path.GetFileName(path).Replace(Path.GetExtension(path), ""), 0);
                                        if (musicno > 0)
                                        {
                                            dict[musicno] = path;
                                        }
                                    }

                                }
                                // Here continue skips the rest of this pass and returns to the
                                // one-second loop; the folder listing above is discarded.
                                if (Global.Instance.StoreId <= 0)
                                {
                                    continue;
                                }
                                // A zero Wpayment logs and skips the whole pass, so the queue
                                // stays untouched until it changes.
                                if (Global.Instance.Wpayment == 0)
                                {
                                    ClassLoger.DEBUG("CloudEngine", "AlwayDown.SelectDownLoad():不允许下载");
                                    continue;
                                }

                                foreach (string str in needdownlist)
                                {
                                    if (!IsWork)
                                    {
                                        break;
                                    }
                                    // A non-numeric entry becomes -1, which is never a key in
                                    // _needdownlist, so the branch below removes it from the
                                    // remote list.
                                    int no = ValidHelper.TryToInt(str, -1);
                                    string uniqueno = string.Empty;
                                    string clientip = string.Empty;
                                    long downtime = 0;
                                    MediaNeedDownModel model;
                                    bool hasmodel;
                                    // The lock covers only the lookup, so the slow database and
                                    // network work below does not block GetMusicStatus.
                                    lock (lockobj)
                                    {
                                        hasmodel = _needdownlist.TryGetValue(no, out model);
                                    }
                                    if (hasmodel)
                                    {
                                        uniqueno = model.UniqueNo;
                                        downtime = model.DownTime;
                                        clientip = model.clientip;
                                    }
                                    else
                                    {
                                        // A remote entry with no in-memory record, such as one
                                        // left from before this instance existed, has no queue
                                        // time or client data, so it is dropped.
                                        _iisaccess.RemoveNeedDown(str, 0);
                                        continue;
                                    }
                                    //超过1小时下载不下来停止下载
                                    if (Utils.GetUnixTime() > downtime + 3600)
                                    {
                                        // The limit counts from DownTime set in AddMusicDownInfo.
                                        // Queued at 1000 s, the song is dropped at any time past
                                        // 4600 s. DelMusicList records no status, so
                                        // GetMusicStatus then reports status 0.
                                        DelMusicList(ValidHelper.TryToInt(str, 0));
                                        ClassLoger.Info("CloudEngine", new string[] { "AlwayDown:SelectDownLoad", "下载时间超过1小时，编号" + str });
                                        continue;
                                    }
                                    // A blacklisted number is marked as finished in error rather
                                    // than downloaded.
                                    if (_localaccess.JudgeBlackMusicno(no))
                                    {
                                        ClassLoger.Info("CloudEngine", string.Format("AlwayDown.SelectDownLoad(),歌曲编号{0}存在于黑名单中", no));
                                        MusicError(no);
                                        continue;
                                    }

                                    // A null record or a mediaid of 0 or less means the song is
                                    // not yet in the media table.
                                    Medias medias = _mediaaccess.GetMedias(str);
                                    string mediafile = "";
                                    //将数据库的歌曲编号转换媒体编号
                                    List<Music> musiclist = _maccess.GetMusicInfo(str, ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID);
                                    // With no cloud music info there is nothing to download, so
                                    // the number is marked as an error.
                                    if (musiclist == null || musiclist.Count == 0)
                                    {
                                        ClassLoger.DEBUG("CloudEngine", "AlwayDown.SelectDownLoad():该歌曲编号没有数据，编号：" + str);
                                        MusicError(no);
                                        continue;
                                    }
                                    if (medias == null || medias.mediaid <= 0)
                                    {
                                        // Without a media record the song is downloaded straight
                                        // away. A nonzero result removes it from both queues. A
                                        // result of 0 leaves it queued, so it is examined again
                                        // next pass until the one-hour limit.
                                        if (DownHelper.Instance.AlwayDownLoad(musiclist[0], true, uniqueno, clientip, 2) != 0)
                                        {
                                            _iisaccess.RemoveNeedDown(str, 0);
                                            lock (lockobj) { _needdownlist.Remove(ValidHelper.TryToInt(str, 0)); }
                                        }
                                        continue;
                                    }
                                    // Relative media file name used both to probe the servers and
                                    // as the copy target.
                                    mediafile = _mediaaccess.GetMediaFileName(medias.manageid);
                                    int mediaid = medias.mediaid;
                                    int groupid = medias.groupid;
                                    // The first mediaid recorded for a number is kept;
                                    // MoveDownComplete reads it when the download finishes.
                                    lock (lockobj)
                                    {
                                        if (!_mediaidlist.ContainsKey(str))
                                        {
                                            _mediaidlist.Add(str, mediaid);
                                        }
                                    }
                                    // Checked again because File_Dict can change between the pass
                                    // guard and here; an unknown group marks the song as an error.
                                    if (ServerDisk.Ins.File_Dict == null || !ServerDisk.Ins.File_Dict.Keys.Contains(groupid))
                                    {
                                        ClassLoger.DEBUG("CloudEngine", "AlwayDown.SelectDownLoad():找不到组服务，编号：" + str);
                                        MusicError(no);
                                        continue;
                                    }
                                    List<FileServer> serverlist = ServerDisk.Ins.File_Dict[groupid];
                                    // 判断该歌曲是否在服务器上
                                    List<string> filelist = MediaExists(mediafile, serverlist);
                                    if (filelist.Count == 0)
                                    {
                                        // 如果本地存在该文件,直接移动到服务器上
                                        if (dict.Keys.Contains(no))
                                        {
                                            // A finished file already in the download folder is
                                            // moved instead of downloaded again. Only -1 (file
                                            // gone) clears it from the type-1 list. If the group
                                            // has no servers, both lists are empty and the
                                            // equality check below marks the song complete.
                                            if (MoveMedia(dict[no], Path.GetFileName(dict[no]), mediaid) == -1)
                                            {
                                                _iisaccess.RemoveNeedDown(ValidHelper.ToStr(no), 1);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //从服务器下载
                                            if (DownHelper.Instance.AlwayDownLoad(musiclist[0], true, uniqueno, clientip, 2) != 0)
                                            {
                                                //出错移除队列
                                                _iisaccess.RemoveNeedDown(str, 0);
                                                lock (lockobj) { _needdownlist.Remove(ValidHelper.TryToInt(str, 0)); }
                                            }
                                        }
                                    }
                                    // 将缺少的歌曲从其他盘拷贝到该机子上
                                    if (filelist.Count > 0 && filelist.Count < serverlist.Count)
                                    {
                                        // Builds a '|'-separated list of sources. For dbtype 1,
                                        // each server entry becomes an HTTP address on port 21456
                                        // with the colon removed and backslashes turned into
                                        // slashes, so mediafile D:\songs\1.ts gives path
                                        // D/songs/1.ts. Otherwise the entry is used as is.
                                        string filestr = "";
                                        foreach (string url in filelist)
                                        {
                                            if (DataBaseCommon.Int.dbtype == 1)
                                            {
                                                filestr += ("http://" + url + ":21456/" + mediafile.Replace(":", "").Replace(@"\", "/")) + "|";
                                            }
                                            else
                                            {
                                                filestr += url + "|";
                                            }
                                        }
                                        // Only a result of 1 records completion and removes the
                                        // number from both queues; any other result leaves it
                                        // queued, so the copy is retried next pass.
                                        if (MoveViewModel.Ins.MoveMedia(filestr.TrimEnd(new char[] { '|' }), serverlist, mediafile, true) == 1)
                                        {
                                            lock (lockobj)
                                            {
                                                _completelist[no] = new MediaDownStatus()
                                                {
                                                    groupid = groupid,
                                                    mediafile = mediafile,
                                                    percent = 100,
                                                    status = 1,
                                                    nsongid = mediaid
                                                };
                                            }
                                            _iisaccess.RemoveNeedDown(str, 0);
                                            lock (lockobj) { _needdownlist.Remove(ValidHelper.TryToInt(str, 0)); }
                                        }
                                    }
                                    // Every server in the group already holds the file, so the
                                    // song is complete without any transfer.
                                    if (filelist.Count == serverlist.Count)
                                    {
                                        lock (lockobj)
                                        {
                                            _completelist[no] = new MediaDownStatus()
                                            {
                                                groupid = groupid,
                                                mediafile = mediafile,
                                                percent = 100,
                                                status = 1,
                                                nsongid = mediaid
                                            };
                                        }
                                        _iisaccess.RemoveNeedDown(str, 0);
                                        lock (lockobj) { _needdownlist.Remove(ValidHelper.TryToInt(str, 0)); }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception ends the rest of the pass; unprocessed numbers stay
                            // queued for the next pass.
                            ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:SelectDownLoad()+", ex.Message });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断媒体文件在服务器上的存在情况
        /// </summary>
        /// <param name="path"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<string> MediaExists(string path, List<FileServer> list)
        {
            try
            {
                // The probe returns a per-server flag, and only servers flagged 1 count as holding
                // the file. A null map or an exception yields an empty list, which SelectDownLoad
                // treats as "on no server".
                Dictionary<string, int> dict = DiskCheckViewModel.Ins.Exists(path, list);
                if (dict != null)
                {
                    return dict.Where(key => key.Value == 1).Select(key => key.Key).ToList();
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:MediaExists()", ex.Message });
            }
            return new List<string>();
        }

        /// <summary>
        /// 首次下载的时候加载未完成的下载歌曲
        /// </summary>
        private void LoadMusic()
        {
            try
            {
                // Hands the pending download list from IIS to EmuleDown so interrupted downloads
                // resume.
                List<string> downlist = _iisaccess.GetDownList();
                EmuleDown.Instance.AlwayLoad(downlist);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:LoadMusic()", ex.Message });
            }
        }
        #endregion

        #region 下载完成移动

        /// <summary>
        /// 移动下载完成的文件
        /// </summary>
        /// <param name="obj"></param>
        private void MoveDownComplete(object obj)
        {
            // Uses the same ten-tick scheme as SelectDownLoad, so moves are attempted about every
            // 10 s.
            int temp = 0;
            while (IsWork)
            {
                temp++;
                Thread.Sleep(1000);

                if (temp >= 10)
                {
                    temp = 0;
                    if (SettingCheck.Ins.IsAlwayDown)
                    {
                        try
                        {
                            // Type-1 entries are file names in the download folder, added by
                            // changemusicstatus when a download ends.
                            List<string> movelist = _iisaccess.GetNeedDownList(1);
                            if (movelist != null && movelist.Count > 0)
                            {
                                // With no server groups there is nowhere to move to, so the pass
                                // is skipped and the list stays intact.
                                if (ServerDisk.Ins.File_Dict == null || ServerDisk.Ins.File_Dict.Count <= 0)
                                {
                                    continue;
                                }
                                foreach (string temps in movelist)
                                {
                                    ClassLoger.Info("CloudEngine", new string[] { string.Format("需要移动的歌曲编号：{0}", temps) });
                                    if (!IsWork) 
                                    {
                                        break; 
                                    }

                                        // Strips the extension, so "12345.mp4" becomes "12345",
                                        // the key used by _mediaidlist and the media table.
                                        string musicno = temps.Replace(Path.GetExtension(temps), "");
                                        int songid = 0;

                                        int cachedid;
                                        bool cached;
                                        lock (lockobj)
                                        {
                                            cached = _mediaidlist.TryGetValue(musicno, out cachedid);
                                        }
                                        // songid stays 0 when neither the cache nor the media
                                        // table knows the song, and MoveCompleteHandle then
                                        // imports it as new.
                                        if (cached)
                                        {
                                            songid = cachedid;
                                        }
                                        else
                                        {
                                            Medias medias = _mediaaccess.GetMedias(musicno);
                                            if (medias != null)
                                            {
                                                songid = medias.mediaid;
                                            }
                                        }

                                        string path = Path.Combine(ClientSettingHelper.Setting.DownLoadPath, temps);

                                        // Only a missing file (-1) drops the entry; any other
                                        // result leaves it listed, so the move is retried next
                                        // pass.
                                        if (MoveMedia(path, temps, songid) == -1)
                                        {
                                            ClassLoger.Info("CloudEngine", new string[] { "AlwayDown.MoveDownComplete():该文件不存在，不能移动，歌曲编号:" + temps });
                                            _iisaccess.RemoveNeedDown(temps, 1);
                                            lock (lockobj) { _becomlist.Remove(temps); }
                                        }
                                   
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:MoveDownComplete()", ex.Message });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 移动媒体到服务器
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="musicno"></param>
        /// <param name="songid"></param>
        /// <returns>-1:文件不存在 0：没有服务器在线 1：移动完成，2：移动错误</returns>
        private int MoveMedia(string filename, string musicno, int songid)
        {
            string diskpath = "";
            int groupid;
            List<FileServer> List = new List<FileServer>();

            // The source file must exist before any disk is chosen; otherwise -1 is returned at
            // once.
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
            {
                return -1;
            }
            //媒体编号
            string nummusicno = musicno.Replace(Path.GetExtension(musicno), "");
            //http下载路径
            string http = string.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, musicno);
            // For dbtype 2 the local file path replaces the HTTP address as the source.
            if (DataBaseCommon.Int.dbtype == 2)
            {
                http = filename;
            }
            string c_savepath = "";
            //判断非自动找路径
            if (!ClientSettingHelper.Setting.IsAutoPath)
            {
                //判断主组选中了保存路径
                if (ClientSettingHelper.Setting.ServerModel == "主组" && !ValidHelper.IsNull(ClientSettingHelper.Setting.MainPath))
                {
                    // A fixed save path is used only when automatic paths are off and the server
                    // model's path is set; the two model strings are exclusive, so at most one
                    // applies.
                    c_savepath = Path.Combine(ClientSettingHelper.Setting.MainPath, musicno);
                }
                //判断从组选中了保存路径
                if (ClientSettingHelper.Setting.ServerModel == "主从组" && !ValidHelper.IsNull(ClientSettingHelper.Setting.FromPath))
                {
                    c_savepath = Path.Combine(ClientSettingHelper.Setting.FromPath, musicno);
                }
                //获取保存路径盘符，然后查找服务器
                if (!ValidHelper.IsNull(c_savepath))
                {
                    // The first three characters give the drive, for example "E:\" from
                    // "E:\Music\12345.mp4", which is passed to InputDisk as the preferred disk.
                    diskpath = c_savepath.Substring(0, 3);
                }
            }
            // Returns the disk to use and also outputs the group id and the server list that the
            // move below needs.
            diskpath = SettingCheck.Ins.InputDisk(fi.Length, diskpath, out groupid, out List);
            ClassLoger.DEBUG("CloudEngine", string.Format("歌曲编号：{0},下载链接：{1},保存盘符：{2}", musicno, http, diskpath));
            // Without a fixed path the target is built under a year-month folder, so disk "E:\"
            // gives E:\云端加歌\<yyyyMM>\12345.mp4 (cloudmusic instead for dbtype 2). If no disk was
            // found, 0 is returned.
            if (ValidHelper.IsNull(c_savepath))
            {
                if (ValidHelper.IsNull(diskpath))
                {
                    return 0;
                }
                c_savepath = System.IO.Path.Combine(diskpath, "云端加歌\\" + System.DateTime.Now.ToString("yyyyMM"), musicno);
                if (DataBaseCommon.Int.dbtype == 2)
                {
                    c_savepath = System.IO.Path.Combine(diskpath, "cloudmusic\\" + System.DateTime.Now.ToString("yyyyMM"), musicno);
                }
            }

            int res_code = 0;
            // dbtype 1 copies through MoveViewModel from the HTTP source; other types convert the
            // path to forward slashes and push the file with linuxsync, where code 1 means
            // success.
            if (DataBaseCommon.Int.dbtype == 1)
            {
               
                res_code = MoveViewModel.Ins.MoveMedia(http, List, c_savepath, IsWork);
            }
            else
            {
                c_savepath = c_savepath.Replace(@"\","/");
                var json = linuxsync.Ins.putfiles(filename, c_savepath, groupid, true, 0);
                ClassLoger.DEBUG("CloudEngine", "时时下载移动完成，移动状态："+ JsonHelper.SerializeObject(json));
                if (json.code == 1)
                {
                    res_code = 1;
                }

            }

            // Only the move result, never the file check, decides whether the song is registered.
            return MoveCompleteHandle(res_code, groupid, musicno, songid, nummusicno, c_savepath);
        }

        #endregion

        #region 单曲处理
        /// <summary>
        /// On res_code 1, registers the media, records completion, clears the caches and pending
        /// lists, and announces the song, then returns 1; any other code only logs and returns 0.
        /// </summary>
        private int MoveCompleteHandle(int res_code, int res_groupid, string musicno, int songid, string no, string savepath)
        {
            if (res_code == 1)
            {
                //songid为0表示媒体表中没有记录
                if (songid == 0)
                {
                    //将数据插入数据库
                    try
                    {
                        // An import failure returns 0, so MoveDownComplete leaves the file listed
                        // and tries again later.
                        MusicImport(ValidHelper.ToStr(musicno), res_groupid, savepath, ref songid);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                {
                    //将曲目信息和播出器数据库关联
                    _iisaccess.ModifymeidiaInfo(res_groupid, ValidHelper.TryToInt(no, -1), savepath);
                }
                lock (lockobj)
                {
                    // Keyed by the number without extension; a non-numeric value gives key -1.
                    _completelist[ValidHelper.TryToInt(no, -1)] = new MediaDownStatus()
                    {
                        groupid = res_groupid,
                        mediafile = savepath,
                        percent = 100,
                        status = 1,
                        nsongid = songid
                    };
                    _becomlist.Remove(musicno);
                    // The mediaid cache entry is no longer needed once the media is registered.
                    _mediaidlist.Remove(no);
                }

                // Removes the type-1 entry so MoveDownComplete stops retrying this file.
                _iisaccess.RemoveNeedDown(musicno, 1);
                _localaccess.Karaok_UpdateMusicOpeating(no, 2);
                _maccess.AlwayDownLoad(ValidHelper.TryToInt(no, -1), savepath, res_groupid);

                _recoveryaccess.EngineDelAllLose(ValidHelper.ToStr(no), 0);

                // Sends the UDP notice only when a relay-server IP is configured and not empty;
                // MusicError sends the same message.
                if (SettingCheck.Ins.Sys_Dict != null
                               && SettingCheck.Ins.Sys_Dict.ContainsKey("中转服务器IP"))
                {
                    string msg = string.Format("STBCMD: -100 musicno:{0}", no);
                    string serverip = SettingCheck.Ins.Sys_Dict["中转服务器IP"];
                    if (!string.IsNullOrEmpty(serverip))
                    {
                        UDPSendServer.Ins.Post(msg, serverip, 0);
                    }
                }
                // Uses a separate IISAccess instance from the shared _iisaccess.
                new IISAccess().DeleteMusicRecord(ValidHelper.ToStr(no));

                ClassLoger.DEBUG("CloudEngine", "AlwayDown.MoveDownComplete():移动完成，歌曲编号:" + musicno + ",保存路径：" + savepath + ",mediaid:" + songid);
                return 1;
            }
            else
            {
                //前台没启动服务或指定目录空间不足
                ClassLoger.DEBUG("CloudEngine", "AlwayDown.MoveDownComplete():移动失败，服务为启动或指定目录空间不足，歌曲编号:" + musicno);
                return 0;
            }
        }

        /// <summary>
        /// 下载完成
        /// </summary>
        /// <param name="args"></param>
        public void DownComplete(DownLoaderAbs args)
        {
            // Called when a loader finishes; the file still sits in the download folder until
            // MoveDownComplete moves it.
            changemusicstatus(args.MusicInfo.MusicNo, args.MusicInfo.MusicID);
        }

        private void changemusicstatus(string musicno, int musicid)
        {
            try
            {
                // Lists the file for moving before removing it from the download list, and adds it
                // to _becomlist so GetMusicStatus shows 99 percent meanwhile.
                _iisaccess.AddNeedDown(musicno, 1);
                _iisaccess.RemoveDown(ValidHelper.ToStr( musicid));
                lock (lockobj) { _becomlist.Add(musicno); }
                ClassLoger.DEBUG("CloudEngine", "AlwayDown.DownComplete():下载完成，歌曲编号:" + musicno);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:DownComplete()", ex.Message });
            }
        }

        /// <summary>
        /// 下载失败
        /// </summary>
        /// <param name="args"></param>
        /// <param name="msg"></param>
        public void DownFailed(DownLoaderAbs args, string msg)
        {
            try
            {
                // A failed download is recorded like any other error, which also clears it from
                // both remote lists.
                MusicError(args.MusicInfo.MusicID);
                ClassLoger.Info("CloudEngine", new string[] { "AlwayDown.DownComplete():下载失败," + msg + ",歌曲编号:" + args.MusicInfo.MusicNo });
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:DownFailed()", ex.Message });
            }
        }

        /// <summary>
        /// 将需要下载的编号写入队列
        /// </summary>
        /// <param name="no"></param>
        /// <param name="type"></param>
        public void AddMusicDownInfo(int no, int type, string UniqueNo, string clientip)
        {
            try
            {
                // Numbers whose text starts with 9 are never queued; GetMusicStatus reports status
                // 2 for them.
                if (no.ToString().StartsWith("9"))
                {
                    return;
                }

                // The whole check-and-insert runs under the lock. Reading DownList inside takes
                // the same lock again, which is allowed because C# locks are reentrant for the
                // owning thread.
                lock (lockobj)
                {
                    //添加时，从完成列表中移除
                    if (_completelist.Keys.Contains(no))
                    {
                        // Re-queuing clears the previous result, so status reflects the new
                        // attempt.
                        _completelist.Remove(no);
                    }
                    // Skipped when the song is already downloading or queued, so each number is
                    // queued at most once.
                    if (!DownList.Keys.Contains(no) && !_needdownlist.Keys.Contains(no))
                    {
                        _iisaccess.AddNeedDown(ValidHelper.ToStr(no), 0);
                        // DownTime starts the one-hour limit checked by SelectDownLoad.
                        _needdownlist[no] = new MediaNeedDownModel()
                        {
                            UniqueNo = UniqueNo,
                            DownTime = Utils.GetUnixTime(),
                            clientip = clientip
                        };
                    }
                    else
                    {
                        ClassLoger.DEBUG("CloudEngine", "AlwayDown.AddMusicDownInfo():该歌曲已在下载列表中，歌曲编号:" + no);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:AddMusicDownInfo()", ex.Message });
            }
        }

        /// <summary>
        /// 获取歌曲下载状态
        /// </summary>
        /// <param name="no">歌曲编号</param>
        /// <returns></returns>
        public MediaDownStatus GetMusicStatus(int no)
        {
            try
            {
                // Checks run in order: 9-prefix gives status 2, a pending move gives 99, a stored
                // result is returned, an unknown number gives status 0, and otherwise download
                // progress is returned.
                MediaDownStatus model = new MediaDownStatus();
                //云端曲目编号
                if (ValidHelper.ToStr(no).StartsWith("9"))
                {
                    model.status = 2;
                    return model;
                }
                lock (lockobj)
                {
                    // Entries are matched with Contains on the number's text, since _becomlist
                    // holds file names.
                    if (_becomlist.Where(str => str.Contains(ValidHelper.ToStr(no))).ToList().Count > 0)
                    {
                        model.percent = 99;
                        return model;
                    }
                }
               
                // The remote type-1 list is read outside the lock because it lives on the IIS
                // side.
                foreach (string str in _iisaccess.GetNeedDownList(1))
                {
                    if (str.Contains(ValidHelper.ToStr(no)))
                    {
                        model.percent = 99;
                        return model;
                    }
                }

                lock (lockobj)
                {
                    if (_completelist.Keys.Contains(no))
                    {
                        // Returns the stored object itself, not a copy.
                        model = _completelist[no];

                        return model;
                    }
                }
            
                // Reads one snapshot so the key check and the lookup see the same data.
                var ddl = DownList;
           
                if (!ddl.Keys.Contains(no))
                {
                    model.status = 0;
                    return model;
                }
          
                DownLoaderAbs downInfo = ddl[no];
            
                // For example, RecSize 4,500,000 of FileSize 5,000,000 gives 90. A full download
                // shows 99, so 100 only comes from a completion record. A FileSize of 0 throws,
                // and the catch returns an empty status.
                int percent = (int)(downInfo.RecSize * 100 / downInfo.FileSize);

                if (percent == 100)
                {
                    percent = 99;
                }
                model.percent = percent;
                return model;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "AlwayDown:GetMusicStatus()", ex.Message });
                // Callers always get an object, never null, even after an exception.
                return new MediaDownStatus();
            }
        }

        /// <summary>
        /// 加歌超过组容量的情况下，需要生成mediaid
        /// </summary>
        /// <param name="MusicNo"></param>
        /// <param name="reg_groupid"></param>
        /// <param name="savepath"></param>
        private void MusicImport(string MusicNo, int reg_groupid, string savepath, ref int songid)
        {
            try
            {

                // Accepts a file name such as "12345.mp4" and uses "12345" for the lookups.
                string musicno = Path.GetFileNameWithoutExtension(MusicNo);
                //查询云端数据库
                List<Music> mwmlist = _maccess.GetMusicInfo(musicno, ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID);
                if (mwmlist != null && mwmlist.Count > 0)
                {
                    List<Singer> siInfo = new List<Singer>();
                    Music mwmM = mwmlist[0];
                    // Joins the up to four singer IDs, leaving out zero ones. Only the first
                    // singer 5 gives "5,,," and then "5"; four singers give "5,6,7,8".
                    string singnoS = mwmM.Music_SingerID > 0 ? ValidHelper.ToStr(mwmM.Music_SingerID) : "";
                    singnoS = singnoS + "," + (mwmM.Music_SingerTowID > 0 ? ValidHelper.ToStr(mwmM.Music_SingerTowID) : "");
                    singnoS = singnoS + "," + (mwmM.Music_SingerThreeID > 0 ? ValidHelper.ToStr(mwmM.Music_SingerThreeID) : "");
                    singnoS = singnoS + "," + (mwmM.Music_SingerFourID > 0 ? ValidHelper.ToStr(mwmM.Music_SingerFourID) : "");
                    singnoS = singnoS.Replace(",,,", "").Replace(",,", "").Trim(new char[] { ',' });
                    if (!ValidHelper.IsNull(singnoS))
                    {
                        SingerAccess sa = new SingerAccess();
                        siInfo = sa.GetSingerInfoById(singnoS, ClientSettingHelper.Setting.DepotType);
                    }

                    try
                    {
                        if (!ValidHelper.IsNull(mwmM.Music_Lyric))
                        {
                            // The lyric field is fetched over HTTP and replaced by the response
                            // text; any exception leaves the lyric empty instead of failing the
                            // import.
                            mwmM.Music_Lyric = HttpUtils.Ins.GET(mwmM.Music_Lyric, 5000, null);
                        }
                    }
                    catch
                    {
                        mwmM.Music_Lyric = "";
                    }
                    _maccess.KaraokChangeOperation(mwmM, siInfo, "", savepath, Global.Instance.StoreId, Global.Instance.UID, false, 0);

                    int nmusicno = ValidHelper.TryToInt(musicno, 0);
                    int isnormal = ClientSettingHelper.Setting.IsNormal ? 1 : 0;
                    // dbtype 1 imports through the IIS-side call; other types insert through
                    // LinuxMediaAccess, where a failure is only logged and does not throw.
                    if (DataBaseCommon.Int.dbtype == 1)
                    {

                        _iisaccess.CloudSpImportMusic(nmusicno, MusicNo, "", reg_groupid, savepath, isnormal);

                    }
                    else
                    {
                        //linux
                        if (_linuxmediaaccess.addmedias(mwmM, siInfo, reg_groupid, savepath) > 0)
                        {
                            ClassLoger.Info("CloudIISServer", "LinuxSync", string.Format("{0}加歌成功,保存路径{1}", mwmM.Music_No, savepath));
                        }
                        else
                        {
                            ClassLoger.Info("CloudIISServer", "LinuxSync", string.Format("{0}加歌失败,保存路径{1}", mwmM.Music_No, savepath));
                        }
                    }

                    // Re-reads the media table so the caller gets the new mediaid through songid;
                    // it stays 0 if no row is found.
                    Medias me = _mediaaccess.GetMedias(musicno);
                    if (me != null)
                    {
                        songid = me.mediaid;
                    }

                }

             }
            catch(Exception ex)
            {
                // Rethrows after logging, so MoveCompleteHandle returns 0 and the move is retried.
                ClassLoger.DEBUG("CloudEngine", "AlwayDown.MusicImport()" + ex.Message);
                throw;
            }

        }

        /// <summary>
        /// 删除需要下载的标记
        /// </summary>
        /// <param name="musicno"></param>
        public void DelMusicList(int musicno)
        {
            // Removes the number only from the type-0 queue and memory; no status is recorded.
            _iisaccess.RemoveNeedDown(ValidHelper.ToStr(musicno), 0);
            lock (lockobj) { _needdownlist.Remove(ValidHelper.TryToInt(musicno, 0)); }
        }

        /// <summary>
        /// 保存出错的歌曲
        /// </summary>
        /// <param name="musicno"></param>
        public void MusicError(int musicno)
        {
            // A number that already has a result is left unchanged, including its remote entries.
            lock (lockobj)
            {
                if (_completelist.ContainsKey(musicno))
                {
                    return;
                }
                _needdownlist.Remove(musicno);
                // Affects only the snapshot; the next DownList read rebuilds it from EmuleDown.
                if (_downdict.ContainsKey(musicno))
                {
                    _downdict.Remove(musicno);
                }
                _becomlist.Remove(ValidHelper.ToStr(musicno));
                // Recorded as finished (status 1, 100 percent) with nsongid 0 and a fixed error
                // path, so GetMusicStatus stops reporting progress for it.
                _completelist[musicno] = new MediaDownStatus()
                {
                    groupid = 1,
                    mediafile = "E://Error/" + musicno + ".ts",
                    percent = 100,
                    status = 1,
                    nsongid = 0
                };
            }
            // Clears both the download queue and the move list so neither loop touches the number
            // again.
            _iisaccess.RemoveNeedDown(ValidHelper.ToStr(musicno), 0);
            _iisaccess.RemoveNeedDown(ValidHelper.ToStr(musicno), 1);
            //发消息提示视频分类系统，该曲目无法播放
            if (SettingCheck.Ins.Sys_Dict != null
                && SettingCheck.Ins.Sys_Dict.ContainsKey("中转服务器IP"))
            {
                // Same notice format that MoveCompleteHandle sends after a successful move.
                string msg = string.Format("STBCMD: -100 musicno:{0}", musicno);
                string serverip = SettingCheck.Ins.Sys_Dict["中转服务器IP"];
                if (!string.IsNullOrEmpty(serverip))
                {
                    UDPSendServer.Ins.Post(msg, serverip, 0);
                }
            }
        }

        #endregion

        #region 静态变量

        /// <summary>
        /// One static lock guards all shared maps of the single instance, and the same thread may
        /// take it again while already holding it.
        /// </summary>
        private static object lockobj = new object();
        #endregion
    }
}
