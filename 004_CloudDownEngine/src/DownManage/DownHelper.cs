/*
 * Queues song, movie and material downloads into the shared EmuleDown engine and records them
 * through the data-access classes. Public entry points make sure the download folder exists, look
 * for an existing task in DownLoadManage.Instance.DownDict, fill a MusicDownLoadInfo and hand it
 * to EmuleDown.Instance.AddTask with the configured download path. Keys in DownDict are "number_0"
 * for songs, "id_movietype_3" for movies and "id_4" in TaskAdd, so a task added by one entry point
 * is detected by the others that build the same key. OpType decides whether an existing task is
 * resumed and whether IISAccess.AddDown is called. Results are integer codes, where 1 means
 * queued, 0 means an exception or an unqueued outcome, and -1 or -2 mean rejected.
 */
using Cloud.DataAccess;
using Cloud.FileTransmit.DownManage;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ViewModes;
using Common.com;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;




/// <summary>
/// 下载辅助类
/// </summary>
namespace Cloud.DownEngine.DownManage
{
    /// <summary>
    /// Used through the Instance property; the fields below are shared by every call on that
    /// object.
    /// </summary>
    public class DownHelper
    {
        private IISAccess _iisaccess = new IISAccess();
        /// <summary>
        /// Supplies the song rows that MusicDownLoad reads by serial number.
        /// </summary>
        private MusicAccess _musicaccess = new MusicAccess();
        /// <summary>
        /// Used by MovieDown(string) to load a movie record by store id and movie id.
        /// </summary>
        private MovieAccess _movieaccess = new MovieAccess();
        /// <summary>
        /// Writes a row for each material task that MaterialAdd queues.
        /// </summary>
        private DownAccess _dal = new DownAccess();
        /// <summary>
        /// 当前类对象
        /// </summary>
        private static DownHelper _instance = null;
        /// <summary>
        /// 获取当前类对象
        /// </summary>
        public static DownHelper Instance
        {
            get
            {
                // The object is created on the first read of Instance, and later reads return that
                // same object.
                if (_instance == null)
                {
                    _instance = new DownHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 在后台下载。
        /// </summary>
        /// <param name="serialno">要下载的歌曲</param>
        /// <returns>1添加成功，0添加失败，-1已经存在正在下载列表</returns>
        public int DownLoad(string serialno, int OpType = 2)
        {
            // With no configured path, the value from GetMaxDriver is written back into the shared
            // setting, so later calls and the other entry points reuse it.
            if (string.IsNullOrEmpty(ClientSettingHelper.Setting.DownLoadPath))
            {
                ClientSettingHelper.Setting.DownLoadPath = Foundations.Common.GetMaxDriver();
            }

            // A failure to create the folder is swallowed, so the method still continues and
            // AddTask receives the path.
            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch
            {

            }
            // Songs are queued only when MealType is 0, with counting on and ClientBury 1; any
            // other value returns -2 without touching the engine.
            if (Cloud.ViewModes.Global.Instance.MealType == 0)
            {
                return MusicDownLoad(serialno, true, 1, OpType);
            }
            else
            {
                return -2;
            }
        }

        /// <summary>
        /// 添加手动
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isauto"></param>
        /// <param name="UniqueNo"></param>
        /// <param name="roomip"></param>
        /// <returns></returns>
        public int AlwayDownLoad(ShowModels.Json.Music item, bool isauto, string UniqueNo, string roomip, int OpType = 2)
        {
            try
            {


                MusicDownLoadInfo musicinfo = new MusicDownLoadInfo();
                // Uses the same "number_0" key as MusicDownLoad and CloudDownStart, so a song
                // queued by any of them counts as present here.
                string key = item.Music_No + "_0";

                if (DownLoadManage.Instance.DownDict.Keys.Contains(key))
                {
                    // With OpType 2 an existing task is resumed and AddDown is called with the
                    // still-unfilled musicinfo, returning 1; any other OpType returns -1 for a
                    // duplicate.
                    if (OpType == 2)
                    {
                        EmuleDown.Instance.CountinueAlway(key);
                        IISAccess _iisaccess = new IISAccess();
                        _iisaccess.AddDown(ValidHelper.ToStr(item.Music_No), JsonHelper.SerializeObject(musicinfo));
                        return 1;
                    }
                    return -1;
                }


                musicinfo.IsR = item.Music_IsReplace;
                musicinfo.Language = item.Music_Language;
                musicinfo.MusicDate = item.Music_LastVersionDate;
                musicinfo.MusicName = item.Music_Caption;
                musicinfo.MusicNo = ValidHelper.ToStr(item.Music_No);
                musicinfo.MusicVersion = ValidHelper.ToStr(item.Music_LastVersion);
                musicinfo.SingName = item.Music_SingerName;
                musicinfo.Musictype = "";
                musicinfo.AddDate = DateTime.Now;
                musicinfo.MusicSize = 0L;
                musicinfo.Md5Code = "";
                // Music_No is parsed as an integer, and a non-numeric number becomes -1.
                musicinfo.MusicID = ValidHelper.TryToInt(item.Music_No, -1);
                musicinfo.OpType = OpType;
                musicinfo.FileType = "0";

                musicinfo.UniqueNo = UniqueNo;
                musicinfo.RoomIP = roomip;

                // OpType 2 passes status 0 to AddTask, and every other OpType passes -1.
                int opStatus = -1;

                if (OpType == 2)
                {
                    opStatus = 0;
                }
                // Returns 1 only when AddTask returns a downloader and OpType is 2; for example,
                // OpType 1 with a successful AddTask falls through to return 0.
                if (EmuleDown.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", musicinfo, isauto, opStatus, 1) != null)
                {
                    if (OpType == 2)
                    {
                        IISAccess _iisaccess = new IISAccess();
                        _iisaccess.AddDown(ValidHelper.ToStr(item.Music_No), JsonHelper.SerializeObject(musicinfo));
                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the song number, and the method then returns 0.
                ClassLoger.Error("CloudEngine", new string[] { "DownHelper.Down", ValidHelper.ToStr(item.Music_No), ex.Message });
            }
            return 0;
        }       

        /// <summary>
        /// 下载指定歌曲从云端下载
        /// </summary>
        /// <param name="serialno">请求的json格式的歌曲ID</param>
        /// <param name="isauto">是否计数</param>
        /// <returns></returns>
        private int MusicDownLoad(string serialno, bool isauto, int ClientBury, int OpType = 2)
        {
            try
            {
                MusicDownLoadInfo musicinfo = new MusicDownLoadInfo();
                ShowMusic item = new ShowMusic();
                // The dictionary is keyed by the song id as an int, so the lookup below parses
                // serialno the same way.
                Dictionary<int, ShowMusic> Musiclist = _musicaccess.GetMusicList(serialno, true);

                // Returns -1 when the list is null or has no entry for the parsed id; a
                // non-numeric serialno is looked up as -1.
                if (Musiclist == null || !Musiclist.ContainsKey(ValidHelper.TryToInt(serialno, -1)))
                { return -1; }
                string key = serialno + "_0";
                // The duplicate check runs only after the song is known to exist, and it follows
                // the same OpType rule as AlwayDownLoad.
                if (DownLoadManage.Instance.DownDict.Keys.Contains(key))
                {
                    if (OpType == 2)
                    {
                        EmuleDown.Instance.CountinueAlway(key);
                        IISAccess _iisaccess = new IISAccess();
                        _iisaccess.AddDown(serialno, JsonHelper.SerializeObject(musicinfo));
                        return 1;
                    }
                    return -1;
                }

                item = Musiclist[ValidHelper.TryToInt(serialno, -1)];
                musicinfo.IsR = item.Music_IsReplace;
                musicinfo.Language = item.Music_Language;
                // DateTime.Parse throws on a date string it cannot read, and the catch below then
                // turns that into a return of 0.
                musicinfo.MusicDate = DateTime.Parse(item.Music_LastVersionDate);
                musicinfo.MusicName = item.Music_Caption;
                musicinfo.MusicNo = item.Music_No;
                musicinfo.MusicVersion = item.Music_LastVersion;
                musicinfo.SingName = item.Music_SingerName;
                musicinfo.Musictype = item.Music_Type;
                musicinfo.AddDate = DateTime.Now;
                musicinfo.MusicSize = item.Music_Size;
                musicinfo.Md5Code = item.Music_Md5Code;
                musicinfo.MusicID = ValidHelper.TryToInt(item.Music_No, -1);
                musicinfo.OpType = OpType;
                musicinfo.FileType = "0";
                // ClientBury is set only on this path; DownLoad passes 1, while DownManage and
                // CloudDownStart pass their own argument.
                musicinfo.ClientBury = ClientBury;
                int opStatus = -1;
                if (OpType == 2)
                {
                    opStatus = 0;
                }
                // The downloader is kept so that its PushMusic flag can shape the result for
                // OpType 1.
                DownLoaderAbs download = EmuleDown.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", musicinfo, isauto, opStatus, 1);

                if (download != null)
                {
                    // OpType 2 returns 1 and OpType 1 returns 2 when PushMusic is set, otherwise
                    // 1. OpType 0, which DownManage and CloudDownStart use, reaches return 0 even
                    // when the task was added.
                    if (OpType == 2)
                    {
                        IISAccess _iisaccess = new IISAccess();
                        _iisaccess.AddDown(serialno, JsonHelper.SerializeObject(musicinfo));
                        return 1;
                    }
                    else if (OpType == 1)
                    {
                        if (download.PushMusic)
                        {
                            return 2;
                        }
                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "DownHelper.Down", serialno, ex.Message });
            }
            return 0;
        }


        #region 视频下载


        /// <summary>
        /// 视频下载
        /// </summary>
        /// <param name="movie"></param>
        /// <returns></returns>
        public int MovieDown(MovieInfo movie, int MovieType)
        {
            // Uses the same path fallback as DownLoad, but there is no MealType check for movies.
            if (string.IsNullOrEmpty(ClientSettingHelper.Setting.DownLoadPath))
            {
                ClientSettingHelper.Setting.DownLoadPath = Foundations.Common.GetMaxDriver();
            }

            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch
            {

            }

            // Counting is on and OpType is 1 for this entry point.
            return MovieDownload(movie, true, MovieType, 1);
        }

        /// <summary>
        /// 视频下载
        /// </summary>
        /// <param name="Minfo">要下载的视频</param>
        /// <param name="isauto">是否计数</param>
        /// <returns></returns>
        private int MovieDownload(MovieInfo Minfo, bool isauto, int MovieType, int OpType = 1)
        {
            try
            {

                MusicDownLoadInfo musicinfo = new MusicDownLoadInfo();
                // The key joins movie id, movie type and "3"; for example, ID 15 with MovieType 2
                // gives "15_2_3", the same key CloudDownStart builds for filetype 3.
                if (DownLoadManage.Instance.DownDict.Keys.Contains(Minfo.ID + "_" + MovieType + "_3"))
                {
                    return -1;
                }
                musicinfo.IsR = false;
                musicinfo.MusicName = Minfo.Title;
                musicinfo.MusicNo = Minfo.MovieNo;
                musicinfo.AddDate = DateTime.Now;
                // Length is cast to long to fill the size field.
                musicinfo.MusicSize = (long)Minfo.Length;
                musicinfo.MusicID = Minfo.ID;
                musicinfo.OpType = OpType;
                musicinfo.FileType = "3";
                musicinfo.MovieType = MovieType;
                int opstatus = -1;
                // Status 0 is passed here whatever OpType is. On success AddPushDown stores the
                // id, the serialized info and the movie type, and the method returns 1.
                if (EmuleDown.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", musicinfo, isauto, 0, 1) != null)
                {
                    MovieAccess _movieaccess = new MovieAccess();
                    _movieaccess.AddPushDown(ValidHelper.ToStr(Minfo.ID), JsonHelper.SerializeObject(musicinfo), ValidHelper.ToStr(MovieType));
                    return 1;
                }
                // A null result from AddTask returns -1, the same code as a duplicate.
                return opstatus;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", new string[] { "DownHelper:MovieDown", Minfo.Title, ex.Message });
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// 素材文件添加到下载列表
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isauto"></param>
        /// <param name="filetype"></param>
        /// <returns></returns>
        public int MaterialAdd(ShowMaterial item, bool isauto, int filetype)
        {
            try
            {
                // There is no GetMaxDriver fallback here; an empty path makes CreateDirectory
                // throw, so the method returns -2.
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch (Exception)
            {
                return -2;
            }
            // No DownDict check is made, so calling this twice with the same item asks AddTask
            // twice.
            MusicDownLoadInfo musicinfo = new MusicDownLoadInfo();
            musicinfo.IsR = true;
            musicinfo.Language = "";
            musicinfo.MusicDate = DateTime.Now;
            musicinfo.MusicName = item.Name;
            musicinfo.MusicNo = item.FileName;
            musicinfo.MusicVersion = item.Version;
            musicinfo.SingName = "";
            musicinfo.Musictype = "";
            musicinfo.AddDate = DateTime.Now;
            musicinfo.MusicSize = 0;
            musicinfo.Md5Code = "";
            // The filetype argument is stored as a string on the task.
            musicinfo.FileType = ValidHelper.ToStr(filetype);//下载类型(0 歌曲 1移动端头像 2移动端软件)
            musicinfo.OpType = 0;//0自动下载  1手动下载
            musicinfo.MusicID = item.Id;

            // Status -1 is passed to AddTask.
            DownLoaderAbs item1 = EmuleDown.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", musicinfo, isauto, -1, 1);
            if (item1 != null)
            {
                // After marking the item, the row written by _dal.Insert takes id, save path, URL,
                // sizes and status from the downloader AddTask returned, not from item.
                item.Operation = "4";//toadd增加类型('4':缓存)
                _dal.Insert(item1.MusicInfo.ID, item1.MusicInfo.MusicNo, item1.MusicInfo.MusicName, item1.MusicInfo.SingName, item1.MusicInfo.Language, item1.MusicInfo.Musictype, item1.MusicInfo.MusicVersion, item1.MusicInfo.MusicID, item1.MusicInfo.MusicDate, item1.SavePath, item1.Url, item1.FileSize.ToString(), item1.MusicInfo.Hot, item1.MusicInfo.IsR ? 1 : 0, item1.RecSize.ToString(), (int)item1.Tstatus, item1.MusicInfo.MusicSize.ToString(), item1.MusicInfo.Md5Code, "1", 0, 0);
            }
            // Returns 1 whether or not AddTask produced a task; only a folder failure is reported,
            // as -2.
            return 1;
        }
        /// <summary>
        /// 视频缓存添加到下载列表
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isauto"></param>
        /// <param name="filetype"></param>
        /// <returns></returns>
        public int TaskAdd(ShowMaterial item, bool isauto, int filetype)
        {
            try
            {
                // Same folder rule as MaterialAdd: an empty or invalid path returns -2.
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch (Exception)
            {
                return -2;
            }
            //下载类型(0 歌曲 1移动端头像 2移动端软件 4电影下载)
            if (DownLoadManage.Instance.DownDict.Keys.Contains(item.Id + "_4"))
            {
                // The duplicate key is the item id followed by "_4", whatever filetype is passed
                // in.
                return -1;
            }
            MusicDownLoadInfo musicinfo = new MusicDownLoadInfo();
            musicinfo.IsR = true;
            musicinfo.Language = "";
            musicinfo.MusicDate = DateTime.Now;
            musicinfo.MusicName = item.Name;
            musicinfo.MusicNo = item.FileName;
            musicinfo.MusicVersion = item.Version;
            musicinfo.SingName = "";
            musicinfo.Musictype = "";
            musicinfo.AddDate = DateTime.Now;
            musicinfo.MusicSize = 0;
            musicinfo.Md5Code = "";
            musicinfo.FileType = ValidHelper.ToStr(filetype);
            // OpType 1 here, unlike MaterialAdd's 0, and no database row is written.
            musicinfo.OpType = 1;
            musicinfo.MusicID = item.Id;

            if (EmuleDown.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", musicinfo, isauto, -1, 1) != null)
            {
                item.Operation = "4";//toadd增加类型('4':缓存)
            }
            // Returns 1 even when AddTask returns null.
            return 1;
        }



        #region 所有视频文件处理



        /// <summary>
        /// 下载处理
        /// </summary>
        /// <param name="serialno"></param>
        /// <param name="filetype"></param>
        /// <param name="movietype"></param>
        public void DownManage(string serialno, int filetype, int movietype,int ClientBury)
        {
            //自动服务器下载限制
            if (DownLoadManage.Instance.DownList.Count < 20)
            {

                // Requests are handled only while DownList holds fewer than 20 entries; beyond
                // that they are dropped without notice. Filetype 0 queues a song with OpType 0, 1
                // and 2 queue a material that carries only an Id, 3 queues a movie, and any other
                // value does nothing. Every result is discarded.
                switch (filetype)
                {
                    case 0:
                        MusicDownLoad(serialno, true, ClientBury, 0);
                        break;
                    case 1:
                    case 2:
                        // A non-numeric serialno gives Id -1, and Name, FileName and Version keep
                        // their defaults.
                        ShowMaterial item = new ShowMaterial { Id = ValidHelper.TryToInt(serialno, -1) };
                        MaterialAdd(item, true, filetype);
                        break;
                    case 3:
                        MovieDown(serialno, movietype);
                        break;

                }
            }
        }




        #endregion

        /// <summary>
        /// 下载处理(下载到云端任务)
        /// </summary>
        /// <param name="serialno"></param>
        /// <param name="filetype"></param>
        /// <param name="movietype"></param>
        public void CloudDownStart(string serialno, int filetype, int movietype,int ClientBury)
        {
            // Unlike DownManage, this path has no limit on the length of DownList.
            ClassLoger.DEBUG("CloudEngine", new string[] { "CloudDownStart", "接收数据，进行下载", serialno });
            string key = serialno + "_0";
            // For filetype 3 the key becomes movie-style; for example, serial "15" with movietype
            // 2 gives "15_2_3". Every other filetype uses the song key "15_0".
            if (filetype == 3)
                key = serialno + "_" + movietype + "_" + filetype;
            // A task already present is restarted through the engine, by movie id and type for
            // movies or by serial alone otherwise.
            if (DownLoadManage.Instance.DownDict.Keys.Contains(key))
            {
                ClassLoger.DEBUG("CloudEngine", new string[] { "CloudDownStart", "已存在下载列表", serialno });
                if (filetype == 3)
                    EmuleDown.Instance.CloudMovieDownStart(serialno, movietype);
                else
                {
                    EmuleDown.Instance.CloudDownStart(serialno);
                }
            }
            else
            {
                ClassLoger.DEBUG("CloudEngine", new string[] { "CloudDownStart", "未存在下载列表进行加载下载", serialno });
                if (filetype == 3)
                {
                    MovieDown(serialno, movietype);
                    return;
                }
                // Only filetype 2 goes to MaterialAdd here, so filetype 1, or any other non-3
                // value, falls through to a song download with OpType 0.
                if (filetype == 2)
                {
                    ShowMaterial item = new ShowMaterial { Id = ValidHelper.TryToInt(serialno, -1) };
                    MaterialAdd(item, true, filetype);
                    return;
                }
                MusicDownLoad(serialno, true,ClientBury, 0);
            }

        }


        /// <summary>
        /// 视频下载
        /// </summary>
        /// <param name="serialno">视频编号</param>
        /// <param name="movietype">视频类型</param>
        public void MovieDown(string serialno, int movietype)
        {
            // Loads the movie for the current store by its parsed id; a non-numeric serialno is
            // looked up as -1.
            MovieInfo Minfo = _movieaccess.GetMovieById_sql(Global.Instance.StoreId, ValidHelper.TryToInt(serialno, -1));
            // OpType 0 is passed and the result is ignored.
            MovieDownload(Minfo, true, movietype, 0);
        }

        public void GetMusicState(string no)
        {
            // Uses the song key, so only song tasks are reported.
            string key = no + "_0";
            if (DownLoadManage.Instance.DownDict.Keys.Contains(key))
            {
               // Relies on DownloadList holding a loader with this MusicID whenever DownDict has
               // the key, because only the first match is read below.
               List<DownLoaderAbs> loader= EmuleDown.Instance.DownloadList.Where(T => T.MusicInfo.MusicID == ValidHelper.TryToInt(no, -1)).ToList();
                ClassLoger.Info("CloudEngin", new string[] {string.Format("{0}歌曲状态为:{1},下载速度为:{2}",no,loader[0].ShowStatus,ValidHelper.ToStr( loader[0].Rate))});
            }
            else
            {

                // A song not in DownDict produces only this log line.
                ClassLoger.Info("CloudEngin", new string[] {string.Format("{0}不在下载列表中",no)});
            }
        }

    }
}
