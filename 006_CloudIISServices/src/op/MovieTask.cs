/*
 * Runs five polling loops on the thread pool that keep the store's movie files on the main
 * file-server group in step with the movie records reached through MovieAccess. One loop copies
 * downloaded feature and trailer files to a chosen server disk and registers them, one retires
 * off-shelf movies a week after they are first seen off, one deletes local copies of files already
 * on every server, one reports fully stored movies, and one re-queues or drops movies with missing
 * files. start() launches them and stop() ends them through the shared IsWork flag.
 * GetMovieDownload and MediaExists turn per-server existence checks into per-movie local path
 * lists plus problem ids, which three of the loops build on.
 */
using Cloud.DataAccess;
using Cloud.ViewModes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cloud.ViewModes.IISService;
using Cloud.ShowModels.local;
using System.IO;
using Common.com;
using Cloud.ShowModels;
namespace Cloud.IISServices.op
{
    /// <summary>
    /// 云端电影下载任务
    /// </summary>
    public class MovieTask:IWork
    {
        /// <summary>
        /// 开始服务
        /// </summary>
        public void start()
        {
            // IsWork is set before any loop is queued so none of them leaves on its first check;
            // calling start() again queues a second copy of every loop.
            IsWork = true;
            ThreadPool.QueueUserWorkItem(AddMovie);
            ThreadPool.QueueUserWorkItem(DeleteMovie);
            ThreadPool.QueueUserWorkItem(DelMoveList);
            ThreadPool.QueueUserWorkItem(PushLocadMovieDownLoad);
            ThreadPool.QueueUserWorkItem(DelLocadMovieError);
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void stop()
        {
            // Nothing is interrupted: each loop sees the flag only when it next tests its while
            // condition, so a pass already under way finishes first.
            IsWork = false;
        }

        /// <summary>
        /// Shared by all five loops, each of which reads it once per one-second turn;
        /// CloudRecovery.IsRecovery calls receive the value it has at the moment of the call.
        /// </summary>
        private bool IsWork = true;//工作状态
        /// <summary>
        /// A single data-access instance used by all five loops at the same time.
        /// </summary>
        MovieAccess movieaces = new MovieAccess();
        /// <summary>
        /// 添加电影任务
        /// </summary>
        private void AddMovie(object obj)
        {
            int a = 0;
            //1.检查是否有新的下载任务
            //2.如果有，则从任务的列表
            //3.列表第一条任务是否无存储磁盘残余空间足够，如果够，则下载，如果不够，则设置任务暂停,从第二条任务起检查第二条空间是否足够，如果足够则下载，如果不够则加入失败列表
            //4.返回第一条任务列表暂停
            while (IsWork)
            {
                // Turn counter: the body runs once every 180 one-second turns, so the first pass
                // comes about three minutes after start(), and later ones about three minutes
                // after the previous pass ends, since a pass's own duration is not counted.
                System.Threading.Thread.Sleep(1000);
                a++;
                if (a < 180)
                {
                    continue;
                }
                a = 0;
                try
                {
                    // While the global stop setting is on, the pass is skipped and, with a already
                    // reset, the next check waits another 180 turns.
                    if (SettingCheck.Ins.IsStop)
                    {
                        continue;
                    }

                    // Pending records keyed by movie, each a field map; the fields used here are
                    // info, zhengpian (feature), pianhua (trailer) and IsOff.
                    Dictionary<string, Dictionary<string, string>> downmoviedic = movieaces.GetDownMovie(0);

                    if (ValidHelper.IsNull(downmoviedic))
                    {
                        continue;
                    }

                    // With no file server registered for the main group there is nowhere to copy
                    // to, so the whole pass is skipped.
                    List<FileServer> serverlist = new List<FileServer>();
                    if (ServerDiskCheck.Ins.FileServers.ContainsKey(ServerDiskCheck.Ins.Main_GroupId))
                    {
                        serverlist = ServerDiskCheck.Ins.FileServers[ServerDiskCheck.Ins.Main_GroupId];
                    }
                    if (serverlist == null || serverlist.Count <= 0)
                    {
                        continue;
                    }

                    foreach (string key in downmoviedic.Keys)
                    {
                        string savepath = string.Empty;
                        var moviedic = downmoviedic[key];
                        // A record without "info" gets no info and is skipped below.
                        var info = moviedic.Keys.Contains("info") ? JsonHelper.DeserializeObject<MovieInfo>(moviedic["info"]) : null;
                        List<Movie_file> allfile = new List<Movie_file>();//此电影所有的采集文件
                        // Only records holding all four fields with an empty IsOff are processed;
                        // the rest are left untouched for later passes.
                        if (info != null && moviedic.Keys.Contains("zhengpian") && moviedic.Keys.Contains("pianhua") && moviedic.Keys.Contains("IsOff") && ValidHelper.IsNull(moviedic["IsOff"]))
                        {
                            //下载电影缓冲
                            Movie_file file1 = JsonHelper.DeserializeObject<Movie_file>(moviedic["zhengpian"]);
                            Movie_file file2 = JsonHelper.DeserializeObject<Movie_file>(moviedic["pianhua"]);
                            try
                            {
                                if (!ValidHelper.IsNull(file2) && !ValidHelper.IsNull(file1))
                                {
                                    long movielength = 0;
                                    // Both files must already be in the local download folder;
                                    // their combined size is the space requested from InputDisk,
                                    // and until both exist nothing is copied for this movie.
                                    System.IO.FileInfo o1 = new System.IO.FileInfo(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, file1.Movie_Name));
                                    System.IO.FileInfo o2 = new System.IO.FileInfo(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, file2.Movie_Name));
                                    if (o1.Exists && o2.Exists)
                                    {
                                        movielength = o1.Length + o2.Length;
                                        // A trailer path stored earlier sets the preferred drive:
                                        // a stored path starting with E gives hostname "E:\"; with
                                        // no stored path hostname stays empty and any disk may be
                                        // chosen.
                                        string hostname = ValidHelper.IsNull(file2.Ktvsavepath) ? "" : file2.Ktvsavepath.Substring(0, 1);

                                        if (!ValidHelper.IsNull(hostname))
                                        {
                                            hostname = hostname + @":\";
                                        }
                                        int maxcount = 0;
                                        int pos = 0;
                                        bool found = false;
                                        do
                                        {
                                            pos = 0;
                                            //检查是否有可用磁盘
                                            savepath = SettingCheck.Ins.InputDisk(movielength, true, hostname, out pos);
                                            // The search ends once a disk is found or when no
                                            // preferred drive was asked for; otherwise the next
                                            // try clears hostname, so the second InputDisk call
                                            // always ends the loop whether or not it found space.
                                            if (!ValidHelper.IsNull(savepath) || ValidHelper.IsNull(hostname))
                                            {
                                                found = true;
                                                break;
                                            }
                                            hostname = "";
                                            maxcount++;
                                        }
                                        while (maxcount <= 3);
                                        if (!found)
                                        {
                                            continue;
                                        }


                                        // When no disk has room savepath stays empty and nothing
                                        // is copied, but the registration block after the try
                                        // still runs if either file already carries a stored path.
                                        if (!ValidHelper.IsNull(savepath))
                                        {
                                           
                                            //如果原本存在则不用分配新的目录
                                            if (!ValidHelper.IsNull(file2.Ktvsavepath))
                                            {
                                                //检查是否在同一个磁盘分区
                                                if (!file2.Ktvsavepath.ToLower().StartsWith(savepath))
                                                {
                                                    //删除文件
                                                    DiskCheckViewModel.Ins.DelMediaFile(serverlist, file2.Ktvsavepath, ServerDiskCheck.Ins.Main_GroupId);
                                                    DiskCheckViewModel.Ins.DelMediaFile(serverlist, file1.Ktvsavepath, ServerDiskCheck.Ins.Main_GroupId);
                                                }
                                                // The directory of the stored trailer path is
                                                // reused, e.g. E:\云端加歌\电影\t.mp4 gives E:\云端加歌\电影;
                                                // when that path does not start with the chosen
                                                // disk's path, both old remote copies are deleted
                                                // before the directory is taken.
                                                savepath = file2.Ktvsavepath.Substring(0, file2.Ktvsavepath.LastIndexOfAny(new char[] { '\\', '/' }));
                                            }
                                            else
                                            {
                                                // New movies go either to the fixed main path from
                                                // the settings or, with automatic paths on, to a
                                                // movie folder under the chosen disk; dbtype 1 uses
                                                // a backslash folder and any other value a
                                                // slash-separated one.
                                                if (!ClientSettingHelper.Setting.IsAutoPath)
                                                {
                                                    savepath = ClientSettingHelper.Setting.MainPath;
                                                }
                                                else
                                                {
                                                    if (DataBaseCommon.Int.dbtype == 1)
                                                    {
                                                        savepath = savepath + "云端加歌\\电影";
                                                    }
                                                    else
                                                    {
                                                        savepath = savepath + "/cloudmusic/movie";
                                                    }
                                                }
                                            }

                                            string ktvpath = string.Empty;
                                            // Path.Combine uses the local separator; for dbtype 2
                                            // the path is rebuilt with a forward slash instead.
                                            ktvpath = Path.Combine(savepath, file2.Movie_Name);
                                            if (DataBaseCommon.Int.dbtype == 2)
                                            {
                                                ktvpath = savepath + "/" + file2.Movie_Name;
                                            }
                                            // Written before the copy; a failed copy jumps to the
                                            // next movie, so this path is then not registered.
                                            file2.Ktvsavepath = ktvpath;
                                            

                                            // The trailer is handled first and the feature second;
                                            // when IsRecovery reports true for the target path
                                            // with a wait of 10, the copy is skipped and the path
                                            // counts as done.
                                            if (!CloudRecovery.IsRecovery(ktvpath, serverlist, 10, IsWork))
                                            {
                                                bool issuccess = false;

                                                // dbtype 1 has the file servers fetch the file from
                                                // this host over HTTP on port 21456 through
                                                // RemoveFile; other types push the local file with
                                                // linuxsync, passing the pos value from InputDisk,
                                                // and only result code 1 counts as success.
                                                if (DataBaseCommon.Int.dbtype == 1)
                                                {
                                                    issuccess = RemoveFile(ktvpath, string.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, file2.Movie_Name), serverlist);
                                                }
                                                else
                                                {
                                                    ktvpath = ktvpath.Replace(@"\", "/");
                                                    if (Common.com.linuxsync.Ins.putfiles(o2.FullName, ktvpath, pos, true).code == 1)
                                                    {
                                                        issuccess = true;
                                                    }
                                                }

                                                // On failure the possibly partial remote copy is
                                                // deleted after a one-second pause and the loop
                                                // moves on; the pending entry is not removed, so the
                                                // movie comes up again on a later pass.
                                                if (!issuccess)
                                                {
                                                    Thread.Sleep(1000);
                                                    DiskCheckViewModel.Ins.DelMediaFile(serverlist, ktvpath, ServerDiskCheck.Ins.Main_GroupId);
                                                    continue;
                                                }

                                            }
                                            // The feature repeats the trailer steps with file1 and
                                            // o1; a failure here leaves the trailer already copied
                                            // but unregistered.
                                            ktvpath = Path.Combine(savepath, file1.Movie_Name);
                                            if (DataBaseCommon.Int.dbtype == 2)
                                            {
                                                ktvpath = savepath + "/" + file1.Movie_Name;
                                            }
                                            file1.Ktvsavepath = ktvpath;
                                            if (!CloudRecovery.IsRecovery(ktvpath,serverlist,10,IsWork))
                                            {
                                                bool issuccess = false;

                                                if (DataBaseCommon.Int.dbtype == 1)
                                                {
                                                    issuccess = RemoveFile(ktvpath, string.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, file1.Movie_Name), serverlist);
                                                }
                                                else
                                                {
                                                    ktvpath = ktvpath.Replace(@"\", "/");
                                                    if (Common.com.linuxsync.Ins.putfiles(o1.FullName, ktvpath, pos, true).code == 1)
                                                    {
                                                        issuccess = true;
                                                    }
                                                }

                                                if (!issuccess)
                                                {
                                                    Thread.Sleep(1000);
                                                    DiskCheckViewModel.Ins.DelMediaFile(serverlist, ktvpath, ServerDiskCheck.Ins.Main_GroupId);
                                                    continue;
                                                }
                                            }

                                        }

                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while checking or copying skips this movie without
                                // logging and leaves it for a later pass.
                                continue;
                            }
                            //插入缓存完成
                            if (!ValidHelper.IsNull(file1.Ktvsavepath) || !ValidHelper.IsNull(file2.Ktvsavepath))
                            {
                                // Registration order: the movie joins movielist with its Morder
                                // value, its info and both file records are cached, the download
                                // is reported for this store and user, both paths are stored
                                // (trailer first, then feature), and only then is it taken off
                                // moviedown.
                                movieaces.InsertMovieListToRedis("movielist", info.ID.ToString(), info.Morder);
                                movieaces.AddRedisMovieInfo(info, new List<Movie_file>() { file1,file2});
                                movieaces.GetMoviDownList(Global.Instance.StoreId, info.ID, Global.Instance.UID, 1);
                                movieaces.InserMoveInfo(info.ID, file2.Ktvsavepath, file1.Ktvsavepath);
                                movieaces.RemoveMovieListFromRedis("moviedown", info.ID.ToString());
                                
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error here ends the whole pass; the remaining movies wait for the next
                    // one.
                    ClassLoger.Error("CloudIISService", "MovieTask.AddMovie()", ex.Message);
                   
                }

            }
        }
        /// <summary>
        /// Retires off-shelf movies in two steps a week apart: the first pass that sees a movie
        /// off-shelf stamps the time, and a pass at least seven days later deletes its files and
        /// cached records.
        /// </summary>
        private void DeleteMovie(object obj)
        {
            // Starting at 82800 puts the first pass 3600 turns, about an hour, after start();
            // afterwards the counter restarts at 0 and passes come about every 86400 turns,
            // roughly daily.
            int a = 82800;
            //1.检查是否有预期下架电影
            //2.如果有,则删除磁盘文件，redis缓冲中电影信息缓冲和列表信息，数据库两表删除
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                a++;
                if (a < 86400)
                {
                    continue;
                }
                a = 0;
                try
                {
                    List<MovieInfo> offshelflist = movieaces.GetOffShelf(Global.Instance.StoreId);
                    
                    if (offshelflist.Count == 0)
                    {
                        continue;
                    }
                    List<FileServer> serverlist = new List<FileServer>();
                    if (ServerDiskCheck.Ins.FileServers.ContainsKey(ServerDiskCheck.Ins.Main_GroupId))
                    {
                        serverlist = ServerDiskCheck.Ins.FileServers[ServerDiskCheck.Ins.Main_GroupId];
                    }
                    if (serverlist == null || serverlist.Count <= 0)
                    {
                        continue;
                    }
                    foreach (var item in offshelflist)
                    {
                        // Two cached views of the same movie: index 0 holds the IsOff field and
                        // index 1 the file field with both stored paths; a movie lacking either
                        // field is skipped.
                        Dictionary<string, string> infodic = movieaces.GetRedisInfoById(ValidHelper.ToStr(item.ID),0);
                        Dictionary<string, string> firledic = movieaces.GetRedisInfoById(ValidHelper.ToStr(item.ID), 1);
                        if (firledic.Keys.Contains("file") && infodic.Keys.Contains("IsOff"))
                        {
                            try
                            {
                                // An empty IsOff means the movie is seen off-shelf for the first
                                // time, so only the current time is written under movie_ plus the
                                // id and nothing is deleted yet.
                                if (ValidHelper.IsNull(infodic["IsOff"]))
                                {
                                    movieaces.InsertOffMovieTime("movie_" + item.ID, DateTime.Now.ToString());
                                }
                                else
                                {
                                    // A movie stamped at time T is removed by the first pass at or
                                    // after T plus seven days, which with daily passes can be up
                                    // to a day later.
                                    if (DateTime.Compare(DateTime.Now, ValidHelper.TryToDateTime(infodic["IsOff"]).AddDays(7)) >= 0)
                                    {
                                        Movie_FileInfo allfile = JsonHelper.DeserializeObject<Movie_FileInfo>(firledic["file"]);
                                        DiskCheckViewModel.Ins.DelMediaFile(serverlist, allfile.zhengpian, ServerDiskCheck.Ins.Main_GroupId);
                                        DiskCheckViewModel.Ins.DelMediaFile(serverlist, allfile.pianhua, ServerDiskCheck.Ins.Main_GroupId);

                                        //文件删除成功后删除REDIS缓冲
                                        movieaces.DeleteMovieInfoToRedis("movie_" + item.ID);
                                        // Both key forms are cleared; movie_ is the one the
                                        // off-shelf time was written under.
                                        movieaces.DeleteMovieInfoToRedis("movie:" + item.ID);
                                        movieaces.RemoveMovieListFromRedis("movielist", ValidHelper.ToStr(item.ID));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one movie is logged and the loop goes on with the
                                // next.
                                ClassLoger.Error("CloudIISService", "MovieTask.DeleteMovie()", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudIISService", "MovieTask.DeleteMovie()", ex.Message);
                }
            }
        }
        /// <summary>
        /// Asks the servers to fetch datapath into savepath and folds the per-server states into
        /// one result; each matching state overwrites the earlier one, so the last matching server
        /// decides.
        /// </summary>
        public bool RemoveFile(string savepath, string datapath, List<FileServer> serverlist)
        {
            Dictionary<string, int> movestate = DiskCheckViewModel.Ins.MoveFile(savepath, datapath, serverlist);
            // Nullable so three outcomes stay apart: true for done, false for state 2, and null
            // for a server that was unreachable or lacked the disk or space. {A:2, B:0} ends as
            // null, {A:0, B:2} as false, and an empty map or only other states leave true.
            bool? rtn = true;
            foreach (var item in movestate)
            {
                if (item.Value == 0 || item.Value == -1)
                {
                    rtn = null;
                    ClassLoger.DEBUG("CloudIISService", string.Format("MovieTask:RemoveFile()正在下载,服务器{0} 可能没有启动或CloudUpdateSong服务没启动", item.Key));

                }
                if (item.Value == 2)
                {
                    rtn = false;
                }
                if (item.Value == 3)
                {
                    rtn = null;
                    ClassLoger.DEBUG("CloudIISService", string.Format("MovieTask:RemoveFile()正在下载,服务器{0} 对应的磁盘不存在或剩余空间不足", item.Key));
                }
            }
            // Only false is re-checked through IsRecovery with a wait of 3600, whose answer
            // replaces it; null goes to TryToBoolean unchanged.
            if (rtn == false)
            {
                rtn = CloudRecovery.IsRecovery(savepath, serverlist, 3600, IsWork);
            }
            ClassLoger.DEBUG("CloudIISService", "MovieTask:RemoveFile()文件移动", ((rtn == true) ? "完成" : "失败"));

            return ValidHelper.TryToBoolean(rtn);
        }
        /// <summary>
        /// 删除过时的下载临时压缩文件
        /// </summary>
        /// <param name="obj"></param>
        private void DelMoveList(object obj)
        {
            // Starting at 86280 puts the first pass 120 turns after start(), then about every
            // 86400 turns.
            int a = 86280;
            while (IsWork)
            {
                System.Threading.Thread.Sleep(1000);
                a++;
                if (a < 86400)
                {
                    continue;
                }
                a = 0;
                try
                {
                    List<string> ErrorNo = new List<string>();
                    Dictionary<string, List<string>> downList = GetMovieDownload(out ErrorNo);
                    if (downList != null && downList.Count > 0)
                    {
                        foreach (string key in downList.Keys)
                        {
                            foreach (string key2 in downList[key])
                            {
                                // Each path is a local download-folder copy of a file
                                // GetMovieDownload found on every server, so only the local copy
                                // is removed; one failing delete ends the pass for all remaining
                                // files.
                                System.IO.File.Delete(key2);
                            }
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudIISService", "MovieTask.DelMoveList()", ex.Message);
                }
            }
        }
      
        /// <summary>
        /// 向服务器推送本地已下载的电影列表，本地的缓冲信息需要时刻保持最新状态
        /// </summary>
        /// <param name="obj"></param>
        private void PushLocadMovieDownLoad(object obj)
        {
            int i = 0;
            // The threshold follows the outcome: 1800 turns before the first pass, 3600 while the
            // stop setting is on, 600 while no store id is known, and 86400 after any attempt,
            // successful or not.
            int maxi = 1800;
            while (IsWork)
            {

                #region 本地已下载电影推送
                System.Threading.Thread.Sleep(1000);
                i++;
                if (i < maxi)
                {
                    continue;
                }
                i = 0;
                if (SettingCheck.Ins.IsStop)
                {
                    maxi = 3600;
                    continue;
                }
                if (Global.Instance.StoreId <= 0)
                {
                    maxi = 600;
                    continue;
                }
                try
                {
                    ClassLoger.DEBUG("CloudEngine", "PushLocadMovieDownLoad", "启动本地电影信息检测");
                    List<string> ErrorNo = new List<string>();
                    Dictionary<string, List<string>> downList = GetMovieDownload(out ErrorNo);
                    if (downList != null && downList.Count > 0)
                    {
                        List<Movie_json> succurse = new List<Movie_json>();
                        foreach (string key in downList.Keys)
                        {
                            // A movie is reported only when both feature and trailer were found on
                            // every server, i.e. its list holds two local paths; a key that does
                            // not parse as an integer is sent as movie id -1.
                            if (downList[key].Count == 2)
                            {
                                Movie_json json1 = new Movie_json()
                                {
                                    storeId = Global.Instance.StoreId
                                };
                                json1.movieid = ValidHelper.TryToInt(key, -1);
                                succurse.Add(json1);
                            }
                            else
                            {
                                ErrorNo.Add(key);
                            }
                        }
                        if (succurse != null && succurse.Count > 0)
                        {
                            movieaces.PushLocalMoviDownList(succurse);
                        }
                    }
                    else
                    {
                        // Also reached when GetMovieDownload returns null because the main group
                        // has no servers or the scan failed.
                        ClassLoger.DEBUG("CloudEngine", "PushLocadMovieDownLoad", "未检测到电影信息");
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudIISServices", "PushLocadMovieDownLoad", ex.Message);
                }
                maxi = 86400;
                #endregion
            }
        }

        /// <summary>
        /// 将本地有电影缓存信息没有电影文件的信息，及没有电影缓存信息的电影文件删除,同时删除库中的相应电影
        /// </summary>
        /// <param name="obj"></param>
        private void DelLocadMovieError(object obj)
        {
            // Starting at 86100 puts the first pass 300 turns after start(), then about every
            // 86400 turns.
            int i = 86100;
            while (IsWork)
            {

                #region 本地已下载电影推送
                System.Threading.Thread.Sleep(1000);
                i++;
                if (i < 86400)
                {
                    continue;
                }

                i = 0;
                ClassLoger.Info("CloudIISServices", "DelLocadMovieError", "删除错误电影信息");
                if (ServerDiskCheck.Ins.FileServers == null || ServerDiskCheck.Ins.FileServers.Count == 0)
                {
                    // With no file servers known yet, the check is retried 60 turns later instead
                    // of a day later.
                    i = 86340;
                    continue;
                }
                List<string> ErrorNo = new List<string>();
                Dictionary<string, List<string>> downList = GetMovieDownload(out ErrorNo);
                ClassLoger.Info("CloudIISServices", "错误的电影数", ValidHelper.ToStr(ErrorNo.Count));
                // ErrorNo is created by GetMovieDownload before anything else, so it is never
                // null; when the main group has no servers that call returns with it empty and
                // nothing is deleted.
                if (ErrorNo != null && ErrorNo.Count > 0)
                {
                    List<FileServer> serverlist = new List<FileServer>();
                    if (ServerDiskCheck.Ins.FileServers.ContainsKey(ServerDiskCheck.Ins.Main_GroupId))
                    {
                        serverlist = ServerDiskCheck.Ins.FileServers[ServerDiskCheck.Ins.Main_GroupId];
                    }
                    DelErrorMovie(ErrorNo, downList,serverlist);
                }

                #endregion
            }
        }

        /// <summary>
        /// 删除错误的电影信息，包括一个载入方法
        /// </summary>
        /// <param name="ErrorList"></param>
        /// <param name="FileList">满足条件的电影集合，电影编号对应的存储磁盘的本地磁盘</param>
        public void DelErrorMovie(List<string> ErrorList, Dictionary<string, List<string>> FileList, List<FileServer>serverlist)
        {
            // For each flagged id a lone remaining file is deleted from the servers, then the
            // movie's cached records are dropped or it is put back on the moviedown list that
            // AddMovie removes finished movies from; one try covers the whole loop, so an
            // exception stops the remaining ids.
            try
            {
                foreach (string strno in ErrorList)
                {
                    ClassLoger.Info("CloudIISServices", "错误的电影编号", ValidHelper.ToStr(strno));
                    //删除对应的远程磁盘文件
                    if (FileList.Keys.Contains(strno))
                    {
                        List<string> filelist = FileList[strno];
                        // A flagged id that has a list was flagged because its feature is missing
                        // on every server, so GetMovieDownload could only have added the trailer:
                        // a one-entry list holds the trailer's path and an empty list deletes
                        // nothing.
                        if (filelist.Count == 1)
                        {
                            DiskCheckViewModel.Ins.DelMediaFile(serverlist, filelist[0], ServerDiskCheck.Ins.Main_GroupId);
                        }
                    }

                    //检查电影文件二个字段是否都没有，如果没有直接删除电影信息不用再推
                    if (!GetMovieFileName(strno))
                    {
                        // GetMovieFileName is false when the record lacks its fields, is marked
                        // off-shelf, or a file is missing locally, the same conditions that stop
                        // AddMovie, so the records are dropped rather than queued.
                        movieaces.DeleteMovieInfoToRedis("movie:" + strno);
                        movieaces.RemoveMovieListFromRedis("movielist", strno);
                        continue;
                    }
                    //将错误信息推送到服务器
                    movieaces.InsertMovieListToRedis("moviedown", strno, 0);
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServices", "DelErrorMovie", ex.Message);
            }
        }

        /// <summary>
        /// 检索已下载的电影文件，删除缓冲数据中没有文件的信息，将缓冲是否有文件和redis缓冲中的是否有文件进行匹配保持同步，并返回列表给相关计算处理后推送
        /// </summary>
        /// <param name="ErrorNo">错误的电影编号</param>
        public Dictionary<string, List<string>> GetMovieDownload(out  List<string> ErrorNo)
        {
            // Assigned first so callers always get a list, possibly partly filled if an exception
            // cut the scan short.
            ErrorNo = new List<string>();
            try
            {
                ///已下载的电影电影列表
                Dictionary<string, List<string>> movielist = new Dictionary<string, List<string>>();
                ///磁盘列表
                List<FileServer> serverlist = new List<FileServer>();
                if (ServerDiskCheck.Ins.FileServers.ContainsKey(ServerDiskCheck.Ins.Main_GroupId))
                {
                    serverlist = ServerDiskCheck.Ins.FileServers[ServerDiskCheck.Ins.Main_GroupId];
                }
                if (serverlist == null || serverlist.Count <= 0)
                {
                    return null;
                }
                // Records read with index 1, where AddMovie reads pending ones with 0; each needs
                // a file field holding both stored remote paths, and a missing or unreadable one
                // flags the movie and leaves it out of the result.
                Dictionary<string, Dictionary<string, string>> retlist = movieaces.GetDownMovie(1);
                foreach (string key in retlist.Keys)
                {
                    var moviedic = retlist[key];
                    List<string> file = new List<string>();
                    if (!moviedic.Keys.Contains("file"))
                    {
                        ErrorNo.Add(key);
                        continue;
                    }

                    var zhengpian = JsonHelper.DeserializeObject<Movie_FileInfo>(moviedic["file"]);
                    if (zhengpian == null)
                    {
                        ErrorNo.Add(key); 
                        continue;
                    }
                    //正片
                    int exists = MediaExists(zhengpian.zhengpian, serverlist);
                    // Only 1, present on every server, adds a path, built from the file name alone
                    // in the local download folder: stored E:\movie\a.mp4 gives
                    // DownLoadPath\a.mp4. 0 flags the movie, while -1 neither adds nor flags it,
                    // so an unreachable server never leads to deletion.
                    if (exists == 1)
                    {
                        System.IO.FileInfo o = new System.IO.FileInfo(zhengpian.zhengpian);
                        string newname = Path.Combine(ClientSettingHelper.Setting.DownLoadPath, o.Name);
                        
                        file.Add(newname);
                    }
                    //如果远程磁盘上没有则将数据列入异常列表
                    if(exists == 0)
                    {
                        ErrorNo.Add(key);
                    }
                    //片花
                    if (MediaExists(zhengpian.pianhua, serverlist) == 1)
                    {
                        // The trailer can only add a path; a missing trailer never flags the
                        // movie.
                        System.IO.FileInfo o = new System.IO.FileInfo(zhengpian.pianhua);
                        string newname = Path.Combine(ClientSettingHelper.Setting.DownLoadPath, o.Name);
                        
                        file.Add(newname);
                    }
                    // Every movie whose file field was read gets an entry, flagged or not, so a
                    // list of two means both files are on every server and a shorter one means at
                    // least one is unconfirmed.
                    movielist[key] = file;
                }
                return movielist;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServices", "GetMovieDownload", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 通过编号检查电影名和缓冲中是否有对应的电影信息，没有则返回
        /// </summary>
        /// <param name="movieid">电影编号</param>
        /// <returns>false返回</returns>
        public bool GetMovieFileName(string movieid)
        {
            // True only when the index-0 record has zhengpian, pianhua and an empty IsOff and both
            // files are in the local download folder; an exception is logged and the value reached
            // so far is returned.
            bool ret = false;
            try
            {
                Dictionary<string, string> moviedic = movieaces.GetRedisInfoById(movieid, 0);
                if (!moviedic.Keys.Contains("zhengpian") || !moviedic.Keys.Contains("pianhua") || !moviedic.Keys.Contains("IsOff") || !ValidHelper.IsNull(moviedic["IsOff"]))
                {
                    return false;
                }
                Movie_file zhengpian = JsonHelper.DeserializeObject<Movie_file>(moviedic["zhengpian"]);
                Movie_file pianhua = JsonHelper.DeserializeObject<Movie_file>(moviedic["pianhua"]);
                if (System.IO.File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, zhengpian.Movie_Name)))
                {
                    ret = true;
                }
                else
                {
                    return false;
                }
                if (System.IO.File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, pianhua.Movie_Name)))
                {
                    ret = true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISServices", "GetMovieFileName", ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 检查需要下载的文件是否已经在磁盘上存在
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="list">远程磁盘列表</param>
        /// <returns>返回值-1无法连接巡皇磁盘 ， 1 已存在 0 未存在 </returns>
        public int MediaExists(string path, List<FileServer> list)
        {
            // Any -1 gives -1, all servers reporting 1 gives 1, all 0 gives 0, and a mix, a null
            // map or an exception gives -1. With three servers {1,1,1} gives 1, {0,0,0} gives 0
            // and {1,1,0} gives -1; counts are compared with list.Count, so a server absent from
            // the map also yields -1.
            try
            {
                Dictionary<string, int> IsExists = DiskCheckViewModel.Ins.Exists(path, list);
                if (IsExists != null)
                {
                    //存在一个服务器返回结果不可用
                    if (IsExists.Where(key => key.Value == -1).Select(key => key.Key).Count() != 0)
                    {
                        return -1;
                    }
                    //存在的结果等于电影总列表则存在
                    if (IsExists.Where(key => key.Value == 1).Select(key => key.Key).Count() == list.Count)
                    {
                        return 1;
                    }
                    //不存在个数等于电影总个数则为不存在
                    if (IsExists.Where(key => key.Value == 0).Select(key => key.Key).Count() == list.Count)
                    {
                        return 0;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "AlwayDown:MediaExists()", ex.Message);
                return -1;
            }
        }
    }
}
