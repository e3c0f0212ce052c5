/*
 * Runs a background polling loop that pages through the store's movie list 15 entries at a time
 * and queues downloads for movie files that are neither in the local download folder nor on the
 * main server group. Each pass first works through the pushed-download queue in PushMovieLoad, and
 * while that queue has entries the page scan is skipped. MovieDowndBool checks the local folder
 * against the cache read by GetRedisInfoById, and MovieListBool checks the file servers.
 * DownComplete, called once a download ends, records the file and removes its push entry. MoveDic
 * is shared by all of these and remembers each settled movie/type pair, so later passes skip it.
 */
using Cloud.DataAccess;
using Cloud.DownEngine.DownManage;
using Cloud.FileTransmit.DownManage;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
/// <summary>
/// 推送下载电影操作
/// </summary>
namespace Cloud.DownEngine.op
{
    /// <summary>
    /// Implements IWork: start hands MovieDown to the thread pool, and stop ends that loop through
    /// the static Iswork flag.
    /// </summary>
    public class PushMovie : IWork
    {
        private MovieAccess _movieaccess = new MovieAccess();
        private IISAccess _iisaccess = new IISAccess();
        private OpenAccess _openaccess = new OpenAccess();
        /// <summary>
        /// Keys are "&lt;movie id&gt;_&lt;type&gt;", for example "42_1"; a true entry means that
        /// pair needs no further work. Entries are added by MovieDown, PushMovieLoad and
        /// DownComplete and never removed in this class, so a settled pair stays skipped for the
        /// life of the instance.
        /// </summary>
        private Dictionary<string, bool> MoveDic = new Dictionary<string, bool>();
        /// <summary>
        /// 程序状态字
        /// </summary>
        public static bool Iswork = true;
        /// <summary>
        /// Backing field for Instance; the same object is handed out on every later access.
        /// </summary>
        private static PushMovie _ins;
        /// <summary>
        /// Counts failed lookups in MovieDowndBool during the current pass; MovieDown resets it
        /// before each page and stops scanning the page once it reaches 2.
        /// </summary>
        private int RedisError = 0;

        /// <summary>
        /// 开启工作
        /// </summary>
        public void start()
        {
            // Returns at once; the loop runs on a pool thread until Iswork is false, and each call
            // queues another loop on the same instance.
            ThreadPool.QueueUserWorkItem(this.MovieDown);
        }
        public static PushMovie Instance
        {
            get
            {
                // Built on first access and reused afterwards.
                if (_ins == null)
                {
                    _ins = new PushMovie();
                }
                return PushMovie._ins;
            }
        }
        /// <summary>
        /// 监测下载操作
        /// </summary>
        /// <param name="obj"></param>
        public void MovieDown(object obj)
        {
            // index counts one-second ticks toward sleepSecond, so starting at 3300 makes the
            // first pass run about 300 seconds after start; later passes wait sleepSecond ticks.
            int index = 3300;
            int sleepSecond = 3600;
            int i = 1;//存下当前分页
            int pages = 0;//共计多少页
            while (PushMovie.Iswork)
            {
                Thread.Sleep(1000);
                index++;
                if (index >= sleepSecond)
                {
                    // sleepSecond is reset to the default hour here, so a longer wait chosen by
                    // the previous pass applies only once.
                    index = 0;
                    sleepSecond = 3600;
                    try
                    {
                        // A pass needs a store id, a loaded file-server map and a true
                        // GetSkinBool; otherwise it waits the full hour.
                        if (Global.Instance.StoreId == 0 || ServerDisk.Ins.File_Dict == null||!_iisaccess.GetSkinBool())
                        {
                            continue;
                        }
                        if (SettingCheck.Ins.IsDownStop)
                        {
                            continue;
                        }
                        if (!SettingCheck.Ins.CheckMainSpace())
                        {
                            // Low space on the main group pushes the next try out to 82800
                            // seconds.
                            sleepSecond = 60 * 60 * 23;
                            continue;
                        }
                        if (EmuleDown.Instance.MusicDownStop)
                        {
                            // While music downloads are stopped, the next try comes after only 300
                            // seconds instead of an hour.
                            index = sleepSecond - 300;
                            continue;
                        }
                        string DogName = Common.com.Utils.DogName;
                        if (!KtvManage.Ins.allowdown)
                        {
                            continue;
                        }
                        // Movies are downloaded only when the box settings exist and contain
                        // "isdownmovie" with a value other than 0; a missing setting, a missing
                        // key or 0 each skip the hour.
                        Dictionary<string, object> strdicsetting = KtvManage.Ins.BoxSetting;
                        if (strdicsetting != null)
                        {
                            if (!strdicsetting.ContainsKey("isdownmovie"))
                            {
                                ClassLoger.Info("CloudEngine", new string[]
								{
									"PushMovie:MovieDown",
									"open无下载电影权限！"
								});
                                continue;
                            }
                            // TryToInt falls back to -1 for a value it cannot parse, so an
                            // unparsable value is not 0 and does not block downloading.
                            if (ValidHelper.TryToInt(strdicsetting["isdownmovie"], -1) == 0)
                            {
                                ClassLoger.Info("CloudEngine", new string[]
								{
									"PushMovie:MovieDown",
									"open无下载电影权限！"
								});
                                continue;
                            }
                        }
                        else
                        {
                            ClassLoger.Info("CloudEngine", new string[]
							{
								"PushMovie:MovieDown",
								"open无下载电影权限！"
							});
                            continue;
                        }
                        ClassLoger.DEBUG("CloudEngine", new string[]
						{
							"PushMovie:MovieDown",
							"推送下载电影开始运行！"
						});
                        // If MainGroupID has no entry in File_Dict the indexer throws, the catch
                        // below resets paging to page 1, and the loop waits an hour.
                        int MainGroupID = ServerDisk.Ins.MainGroupID;
                        List<FileServer> serverlist = ServerDisk.Ins.File_Dict[MainGroupID];
                        // Lookup failures are counted per page, so the count starts over here.
                        RedisError = 0;
                        int totalnumbe = 0;
                        // Reads page i with 15 movies per page; totalnumbe receives the total row
                        // count.
                        ObservableCollection<MovieInfo> MovieList = this._movieaccess.GetMovieList_sql(15, i, Global.Instance.StoreId, out totalnumbe);
                        if (i == 1)
                        {
                            // The page count is taken only when page 1 is read; for 31 movies, 31
                            // % 15 = 1, so pages = 31 / 15 + 1 = 3.
                            pages = ((totalnumbe % 15 == 0) ? (totalnumbe / 15) : (totalnumbe / 15 + 1));
                        }
                        // An empty page waits the full hour and restarts paging at page 1.
                        if (MovieList == null || MovieList.Count == 0)
                        {
                            i = 1;
                            continue;
                        }
                        // A pending push queue takes priority: PushMovieLoad returns true whenever
                        // the queue has entries, and this whole page waits for the next pass.
                        if (this.PushMovieLoad(serverlist, MovieList))
                        {
                            ClassLoger.Info("CloudEngine", new string[]
							{
								"PushMovie:MovieDown",
								"缓存下载内容未下载结束！"
							});
                            continue;
                        }
                        // Becomes true once one download is queued; the page then stops there and,
                        // since i is left unchanged, the same page is scanned again next hour.
                        bool isdown = false;
                        using (IEnumerator<MovieInfo> enumerator = MovieList.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                MovieInfo item = enumerator.Current;
                                // Type 1 is checked before type 0 for each movie.
                                for (int j = 1; j >= 0; j--)
                                {
                                    string key = string.Format(item.ID + "_{0}", j);
                                    if (!MoveDic.Keys.Contains(key))
                                    {
                                        // MovieDowndBool is true when the file is not in the local
                                        // download folder; false means it is already there, or
                                        // that the lookup failed, and either way the pair is
                                        // marked as settled.
                                        if (this.MovieDowndBool(item.ID, j))
                                        {
                                            // A file already present on a main-group server is
                                            // also marked settled instead of being downloaded.
                                            if (!this.MovieListBool(item.ID, serverlist, j))
                                            {
                                                // Only a return of 1 counts as a queued download;
                                                // any other value leaves the pair unmarked, so it is
                                                // tried again on a later pass.
                                                int flag = DownHelper.Instance.MovieDown(item, j);
                                                if (flag == 1)
                                                {
                                                    ClassLoger.Info("CloudEngine", new string[]
													{
														"PushMovie:MovieDown",
														string.Format(item.Title + "电影{0}添加下载", (j == 0) ? "片花" : "正片")
													});
                                                    isdown = true;
                                                }
                                            }
                                            else
                                            {
                                                this.MoveDic[key] = true;
                                            }
                                        }
                                        else
                                        {
                                            this.MoveDic[key] = true;
                                        }
                                    }
                                }
                                // At most one movie is queued per pass, which keeps a single movie
                                // download running at a time from this loop.
                                if (isdown || this.RedisError == 2)
                                {
                                    break;
                                }
                            }
                        }
                        // When nothing on this page needed downloading, the loop moves to the next
                        // page after an hour, or after the last page goes back to page 1 and waits
                        // 86400 seconds.
                        if (!isdown)
                        {
                            if (i != pages)
                            {
                                i++;
                                sleepSecond = 3600;
                            }
                            else
                            {
                                i = 1;
                                sleepSecond = 3600 * 24;
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Any failure restarts paging from page 1 on the next pass.
                        i = 1;
                        Common.com.ClassLoger.Error("CloudEngine", new string[]
						{
							"PushMovie.MovieDown",
							ee.Message
						});
                    }
                }
            }
        }
        /// <summary>
        /// Handles the pushed-download queue and returns true whenever the queue has entries, even
        /// if every entry is only removed here, so the caller skips its page scan for that pass.
        /// Each entry is JSON for a MusicDownLoadInfo whose MusicID holds the movie id and
        /// MovieType the type.
        /// </summary>
        public bool PushMovieLoad(List<FileServer> serverlist, ObservableCollection<MovieInfo> MovieList)
        {
            bool result = false;
            List<string> pushlist = this._movieaccess.GetPushDownList();
            if (pushlist != null && pushlist.Count > 0)
            {
                result = true;
                foreach (string item in pushlist)
                {
                    MusicDownLoadInfo music = item.DeserializeObject<MusicDownLoadInfo>();
                    // For MusicID 42 and MovieType 1 this gives "42_1", the same key format
                    // MovieDown uses.
                    string key = string.Format(music.MusicID + "_{0}", music.MovieType);
                    // An entry already present in DownDict under "<id>_<type>_3" is left alone, so
                    // a running download is not queued twice.
                    if (!DownLoadManage.Instance.DownDict.Keys.Contains<string>(music.MusicID + "_" + music.MovieType + "_3"))
                    {
                        if (this.MovieDowndBool(music.MusicID, music.MovieType))
                        {
                            if (!this.MovieListBool(music.MusicID, serverlist, music.MovieType))
                            {
                                ClassLoger.Info("CloudEngine", new string[]
								{
									"PushMovie:PushMovieLoad",
									string.Format(music.MusicName + "电影{0}添加下载", (music.MovieType == 0) ? "片花" : "正片")
								});
                                // The push entry stays in the queue here; DownComplete removes it
                                // once the download finishes.
                                DownLoadManage.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", music, -1, 1);
                            }
                            else
                            {
                                // The file is already on a server, so the push entry is dropped
                                // and the pair marked settled.
                                this._movieaccess.DelPushDown(ValidHelper.ToStr(music.MusicID), ValidHelper.ToStr(music.MovieType));
                                this.MoveDic[key] = true;
                            }
                        }
                        else
                        {
                            // The file is already in the local folder, or the lookup failed, so
                            // the push entry is dropped as well.
                            this._movieaccess.DelPushDown(ValidHelper.ToStr(music.MusicID), ValidHelper.ToStr(music.MovieType));
                            this.MoveDic[key] = true;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Called when a movie download finishes. It marks the pair settled, then writes the file
        /// to the "moviedown" list, inserts the download record and removes the push entry, in that
        /// order. If any step throws, the later steps are skipped and only a debug message is
        /// logged, so a push entry can stay queued for PushMovieLoad to see again.
        /// </summary>
        public void DownComplete(DownLoaderAbs args)
        {
            try
            {
                MovieInfo movie = this._movieaccess.GetMovieById(Global.Instance.StoreId, args.MusicInfo.MusicID);
                // MovieType is parsed with a fallback of 0, so an unparsable value is treated as
                // type 0.
                int movietype = ValidHelper.TryToInt(args.MusicInfo.MovieType, 0);
                string key = string.Format(args.MusicInfo.MusicID + "_{0}", movietype);
                this.MoveDic[key] = true;
                Movie_file file = new Movie_file
                {
                    Movie_ID = args.MusicInfo.MusicID,
                    Length = args.MusicInfo.MvLength,
                    Ktvsavepath = args.MusicInfo.MusicPath,
                    Movie_Name = args.MusicInfo.MusicNo,
                    Type = movietype,
                    URL = string.Format("http://{0}:21456/{1}", ClientSettingHelper.Setting.HostIp, args.MusicInfo.MusicNo)
                };
                ClassLoger.DEBUG("CloudEngine", new string[]
				{
					"PushMovie:DownComplete",
					string.Format(args.MusicInfo.MusicName + "电影{0}下载完成", (args.MusicInfo.MovieType == 1) ? "片花" : "正片")
				});
                this._movieaccess.InsertMovieListToRedis("moviedown", args.MusicInfo.MusicID.ToString(), Convert.ToInt32(args.MusicInfo.MovieType));
                this._movieaccess.InsertDownMovie(movie, file, movietype);
                this._movieaccess.DelPushDown(ValidHelper.ToStr(args.MusicInfo.MusicID), ValidHelper.ToStr(args.MusicInfo.MovieType));
            }
            catch (Exception er)
            {
                ClassLoger.DEBUG("CloudEngine", new string[]
				{
					"MovieInfoViewModel:DownComplete()",
					er.Message
				});
            }
        }

        /// <summary>
        /// Returns true when the movie file of the given type still needs downloading: type 0 reads
        /// the "zhengpian" entry and any other type the "pianhua" entry from the cache record. No
        /// record, or no entry for the type, gives true. A recorded Movie_Name that exists under
        /// DownLoadPath gives false.
        /// </summary>
        public bool MovieDowndBool(int MovieID, int type)
        {
            try
            {
                // The second argument 0 selects this lookup; MovieListBool uses 1 for its own
                // lookup.
                Dictionary<string, string> movieinfo = this._movieaccess.GetRedisInfoById(ValidHelper.ToStr(MovieID), 0);
                if (movieinfo != null && movieinfo.Count > 0)
                {
                    if (type == 0)
                    {
                        if (!movieinfo.ContainsKey("zhengpian"))
                        {
                            return true;
                        }
                        Dictionary<string, object> mm = ValidHelper.ToStr(movieinfo["zhengpian"]).DeserializeObject();
                        // Only the file name is taken from the cached entry; its existence is
                        // checked in the current download folder.
                        string text = Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ValidHelper.ToStr(mm["Movie_Name"]));
                        if (File.Exists(text))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!movieinfo.ContainsKey("pianhua"))
                        {
                            return true;
                        }
                        Dictionary<string, object> mm = ValidHelper.ToStr(movieinfo["pianhua"]).DeserializeObject();
                        string text = Path.Combine(ClientSettingHelper.Setting.DownLoadPath, ValidHelper.ToStr(mm["Movie_Name"]));
                        if (File.Exists(text))
                        {
                            return false;
                        }
                    }
                    // A cached entry whose file is missing from disk still needs downloading.
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure counts toward RedisError and returns false, so the caller treats the
                // pair as not needing a download.
                this.RedisError++;
                ClassLoger.DEBUG("CloudEngine", new string[]
				{
					"MovieInfoViewModel:DownLoadBool()",
					ex.Message
				});
                return false;
            }
        }
        /// <summary>
        /// True only when the file is found on a server in serverlist. When the database returns
        /// both names, both files must be present and Mtype is ignored, and a hit records both
        /// files. Otherwise the "file" cache entry is used, with Mtype 0 selecting zhengpian and
        /// any other value pianhua. No data or any error gives false.
        /// </summary>
        public bool MovieListBool(int MovieID, List<FileServer> serverlist, int Mtype = 0)
        {
            try
            {
                string  key1 = string.Empty;
                string  key2 =string.Empty;
                // Fills key1 and key2 with the two stored file names; both must be non-empty for
                // the database branch to be used.
                this._movieaccess.ShowMovieInfo(MovieID,out key1, out key2);
                ClassLoger.Info("ph:" + key1 + "；zp:" + key2);
                if (!key1.IsNull() && !key2.IsNull())
                {
                    ClassLoger.Info("数据库数据监测", new string[0]);
                    bool zhengpian = false;
                    bool pianhua = false;
                    if (!key1.IsNull())
                    {
                        ClassLoger.Info("DownEngine", new string[]
						{
							"推送下载正片是否存在检测",
							key1
						});
                        // key1 is checked and logged as the zhengpian file, key2 below as the
                        // pianhua file.
                        zhengpian = this.FileNameCheck(key1, serverlist);
                    }
                    if (!key2.IsNull())
                    {
                        ClassLoger.Info("DownEngine", new string[]
						{
							"推送下载片花片是否存在检测",
							key2
						});
                        pianhua = this.FileNameCheck(key2, serverlist);
                    }
                    if (pianhua && zhengpian)
                    {
                        // Records both files before reporting them present, with key2 passed as
                        // zpfile and key1 as phfile.
                        this.InsertListRedis(MovieID, key2, key1);
                        return true;
                    }
                    return false;
                }
                else
                {
                    // Without both names from the database, the cached record with selector 1 is
                    // used, and its "file" entry names each file by type.
                    Dictionary<string, string> listinfo = this._movieaccess.GetRedisInfoById(ValidHelper.ToStr(MovieID), 1);
                    if (listinfo != null && listinfo.ContainsKey("file"))
                    {
                        ClassLoger.Info("缓存数据监测", new string[0]);
                        if (!listinfo.ContainsKey("file"))
                        {
                            return false;
                        }
                        // If the entry does not deserialize to a Movie_FileInfo, the file is
                        // treated as absent.
                        Movie_FileInfo mfinfo = listinfo["file"].DeserializeObject<Movie_FileInfo>();
                        if (mfinfo == null)
                        {
                            return false;
                        }
                        if (Mtype == 0)
                        {
                            ClassLoger.Info("DownEngine", new string[]
							{
								"推送下载正片是否存在检测",
								mfinfo.zhengpian
							});
                            return this.FileNameCheck(mfinfo.zhengpian, serverlist);
                        }
                        ClassLoger.Info("DownEngine", new string[]
						{
							"推送下载片花片是否存在检测",
							mfinfo.pianhua
						});
                        return this.FileNameCheck(mfinfo.pianhua, serverlist);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.DEBUG("CloudEngine", new string[]
				{
					"PushMovie:DownLoadBool()",
					ex.Message
				});
            }
            return false;
        }
        /// <summary>
        /// True when DiskCheckViewModel reports a value of 1 for at least one entry for this path
        /// across serverlist; a null result or no value of 1 gives false.
        /// </summary>
        private bool FileNameCheck(string PathFile, List<FileServer> serverlist)
        {
            Dictionary<string, int> dic = DiskCheckViewModel.Ins.Exists(PathFile, serverlist);
            if (dic != null && (from key in dic
                                where key.Value == 1
                                select key.Key).Count<string>() != 0)
                return true;
            return false;
        }
        /// <summary>
        /// 入库！
        /// </summary>
        /// <param name="movie_id"></param>
        /// <param name="zpfile"></param>
        /// <param name="phfile"></param>
        public void InsertListRedis(int movie_id, string zpfile, string phfile)
        {
            // mf is used without a null check, so an unknown movie id throws here, and
            // MovieListBool's catch then turns that into false.
            MovieInfo mf = this._movieaccess.GetMovieById(Global.Instance.StoreId, movie_id);
            // Both records use Length 0 and the movie id as URL, and take their name from the
            // movie title.
            Movie_file file = new Movie_file
            {
                Movie_ID = movie_id,
                Length = 0,
                Ktvsavepath = zpfile,
                Movie_Name = mf.movie_Title,
                Type = 0,
                URL = ValidHelper.ToStr(movie_id)
            };
            Movie_file file2 = new Movie_file
            {
                Movie_ID = movie_id,
                Length = 0,
                Ktvsavepath = phfile,
                Movie_Name = mf.movie_Title,
                Type = 1,
                URL = ValidHelper.ToStr(movie_id)
            };
            // Inserts the type 0 record with zpfile and the type 1 record with phfile, then adds
            // both to the movie's cached info.
            this._movieaccess.InsertDownMovie(mf, file, 0);
            this._movieaccess.InsertDownMovie(mf, file2, 1);
            this._movieaccess.AddRedisMovieInfo(mf, new List<Movie_file>
            {
                file,
                file2
            });
        }
        public void stop()
        {
            // Iswork is static, so this ends the loop of every PushMovie instance within about a
            // second; nothing in this class sets it back to true.
            PushMovie.Iswork = false;
        }
    }
}
