/*
 * Queues music, material, movie and task downloads with the download engine and keeps local
 * records and the download quota in step with it. Batch entry points (Add, MovieAdd with a
 * collection) first make sure a download folder is set and exists. They then check the plan and
 * quota in Global.Instance and hand each item to a single-item method. The single-item methods
 * build a MusicDownLoadInfo, pass it to EmuleDownViewModel.Instance.AddTask, and on success mark
 * the item Operation "4" and, for new items, insert a DownAccess record. The engine methods at the
 * end rebuild an item from the data-access classes and route it back through these single-item
 * methods.
 */
using Cloud.DataAccess;
using Cloud.FileTransmit;
using Cloud.FileTransmit.DownManage;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ViewModes.Client;
using Common.com;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Cloud.ViewModes
{
    public class DownLoadHelper : ViewModelBase
    {
        /// <summary>
        /// Backing field for Instance; it is filled on the first read of Instance and reused
        /// afterwards.
        /// </summary>
        static DownLoadHelper _instance;
        public static DownLoadHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DownLoadHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Data-access objects. _dal stores and looks up the local download records; the other
        /// three load music, movie and task data for the engine methods.
        /// </summary>
        DownAccess _dal = new DownAccess();
        MusicAccess _musicaccess = new MusicAccess();
        MovieAccess _movieaccess = new MovieAccess();
        CloudContentAccess _cloudcontentaccess = new CloudContentAccess();
        /// <summary>
        /// Each construction sets the shared SettingViewModel.Int.IsDownStop flag once from the
        /// current hour. Nothing in this class updates the flag again later.
        /// </summary>
        public DownLoadHelper()
        {

            int time = DateTime.Now.Hour;
            // The first clause is a same-day window. For example, with 8 to 20 and hour 10,
            // downloads are allowed; at hour 21 they are stopped. The second clause handles a
            // window that wraps past midnight (start ≥ end). For example, with 22 to 6, hour 23
            // passes (23 ≥ 22) and hour 3 passes (3 < 6), but hour 10 fails both and stops
            // downloads. If start equals end, every hour satisfies the second clause, so downloads
            // are never stopped.
            if ((time >= ClientSettingHelper.Setting.DownBTime &&
                time < ClientSettingHelper.Setting.DownETime) ||
                (((time >= ClientSettingHelper.Setting.DownBTime && time < 24) || (time >= 0 && time < ClientSettingHelper.Setting.DownETime)) && ClientSettingHelper.Setting.DownBTime >= ClientSettingHelper.Setting.DownETime))
            {
                SettingViewModel.Int.IsDownStop = false;
            }
            else
            {
                SettingViewModel.Int.IsDownStop = true;
            }
        }
        /// <summary>
        /// 节目下载
        /// </summary>
        /// <param name="music"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private int DownLoad(ObservableCollection<ShowMusic> music, int type)
        {
            // Return codes, checked in this order: -2 if the folder can't be created, -5 if
            // downloads are stopped, -1 if MealType is -1, -4 if Wpayment is 0, and -3 if a
            // metered plan (MealType ≠ 0) has no downloads left. Otherwise the method returns 1,
            // even if some items fail.
            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch
            {
                return -2;
            }
            if (SettingViewModel.Int.IsDownStop)
            {
                return -5;
            }
            if (Global.Instance.MealType == -1)
            {
                return -1;
            }
            if (Global.Instance.Wpayment == 0)
            {
                return -4;
            }
            if (Global.Instance.MealType != 0 && Global.Instance.DownCount <= 0)
            {
                return -3;
            }


            int newcont = 0;
            int replacecount = 0;
            int sortcount = 0;
            // Each item's exception is swallowed, so one bad item (for example an unparseable
            // date) doesn't stop the rest of the batch.
            foreach (ShowMusic item in music)
            {
                try
                {
                    // The quota is checked again for each item because every successful single
                    // download on a metered plan lowers DownCount by one. With DownCount 2 and
                    // five items, only the first two are queued.
                    if (Global.Instance.MealType == 0 || Global.Instance.DownCount >= 1)
                    {
                        // Only a fresh queue (result 1) updates the lists. Result 2 means the song
                        // was already in the engine and has already been marked.
                        if (DownLoad(item, true) == 1)
                        {
                            // For types 0 and -2, the matching rows in the other view models are
                            // marked "4" as well. OldOperation "0" points to the new-music list
                            // and "1" to the replace list; the sort list is checked for every
                            // item.
                            if (type == 0 || type == -2)
                            {
                                if (item.OldOperation == "0")
                                {
                                    // Each counter stops further scans of its list once it has
                                    // found as many matches as the list has rows. Each scan breaks
                                    // at the first row with the same Music_No.
                                    if (NewMusicViewModel.Instance.Musics != null && newcont < NewMusicViewModel.Instance.Musics.Count)
                                    {
                                        foreach (ShowMusic music1 in NewMusicViewModel.Instance.Musics)
                                        {
                                            if (music1.Music_No == item.Music_No)
                                            {
                                                newcont++;
                                                music1.Operation = "4";
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (item.OldOperation == "1")
                                {
                                    if (ReplaceViewModel.Instance.MusicReplaces != null && replacecount < ReplaceViewModel.Instance.MusicReplaces.Count)
                                    {
                                        foreach (ShowMusic music1 in ReplaceViewModel.Instance.MusicReplaces)
                                        {
                                            if (music1.Music_No == item.Music_No)
                                            {
                                                replacecount++;
                                                music1.Operation = "4";
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (MusicSortViewModel.Instance.Musics != null && sortcount < MusicSortViewModel.Instance.Musics.Count)
                                {
                                    foreach (ShowMusic music1 in MusicSortViewModel.Instance.Musics)
                                    {
                                        if (music1.Music_No == item.Music_No)
                                        {
                                            sortcount++;
                                            music1.Operation = "4";
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch { }
            }
            return 1;
        }
        /// <summary>
        /// 音乐下载
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isauto"></param>
        /// <returns></returns>
        public int DownLoad(ShowMusic item, bool isauto = false, int OpType = 0, int index = -1)
        {

            if (DownLoadManage.Instance.DownDict.Keys.Contains(item.Music_No + "_0"))
            {
                item.Operation = "4";
                return 2;
            }
            MusicDownLoadInfo temp = new MusicDownLoadInfo();
            temp.IsR = item.Music_IsReplace;
            temp.Language = item.Music_Language;
            // DateTime.Parse throws on a date it can't read; the batch caller catches this per
            // item.
            temp.MusicDate = DateTime.Parse(item.Music_LastVersionDate);
            temp.MusicName = item.Music_Caption;
            temp.MusicNo = item.Music_No;
            temp.MusicVersion = item.Music_LastVersion;
            temp.SingName = item.Music_SingerName;
            temp.Musictype = item.Music_Type;
            temp.AddDate = DateTime.Now;
            temp.MusicSize = item.Music_Size;
            temp.Md5Code = item.Music_Md5Code;
            // MusicID falls back to -1 when Music_No is not a number.
            temp.MusicID = ValidHelper.TryToInt(item.Music_No, -1);
            temp.FileType = "0";
            temp.OpType = OpType;
            temp.ClientBury = item.ClientBury;
            DownLoaderAbs info = EmuleDownViewModel.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", temp, isauto, index);
            if (info != null)
            {
                item.Operation = "4";
                // The quota is charged and a record written only when no record exists for this
                // number, id and file type "0". Re-queuing a song that already has a record costs
                // nothing.
                if (!_dal.Exists(item.Music_No, item.Music_Id, "0", "0"))
                {
                    // OpType 0, 1, 3 or any negative value (EngineMusic passes -1 for an
                    // unreadable OpType) writes the record. OpType 2 or above 3 queues the task
                    // without a record or quota change.
                    if (OpType < 2 || OpType == 3)
                    {
                        if (Global.Instance.MealType != 0 && Global.Instance.DownCount > 0)
                        {
                            Global.Instance.DownCount -= 1;
                        }
                        _dal.Insert(info.MusicInfo.ID, item.Music_No, info.MusicInfo.MusicName, info.MusicInfo.SingName, info.MusicInfo.Language, info.MusicInfo.Musictype, info.MusicInfo.MusicVersion, info.MusicInfo.MusicID, info.MusicInfo.MusicDate, info.SavePath, info.Url, info.FileSize.ToString(), info.MusicInfo.Hot, info.MusicInfo.IsR ? 1 : 0, info.RecSize.ToString(), (int)info.Tstatus, info.MusicInfo.MusicSize.ToString(), "", "0", info.MusicInfo.OpType);
                    }
                }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// 音乐下载
        /// </summary>
        /// <param name="music"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int Add(ObservableCollection<ShowMusic> music, int type)
        {
            int i = 0;
            // An empty download path is replaced with the result of GetMaxDriver and saved. If
            // saving fails, a message box is shown but the download still goes ahead with the new
            // path in memory.
            if (string.IsNullOrEmpty(ClientSettingHelper.Setting.DownLoadPath))
            {
                ClientSettingHelper.Setting.DownLoadPath = Cloud.Foundations.Common.GetMaxDriver();
                try
                {
                    ClientSettingHelper.SaveSetting(true);
                }
                catch
                {
                    this.ShowMessageBox(null, new MessageBoxArgs("本地数据库连接失败！", "同步失败", CustomBoxButtons.OK, CustomBoxIcon.Error));

                }

            }

            // Types 1 and -1 queue only items that are checked or flagged IsSinger and whose
            // Operation is below 2. IsSinger is cleared on every selected item, whether or not it
            // is queued. All other types pass the whole collection through unfiltered.
            if (type == 1 || type == -1)
            {
                ObservableCollection<ShowMusic> oldornew = new ObservableCollection<ShowMusic>();
                ObservableCollection<ShowMusic> temp = new ObservableCollection<ShowMusic>();

                foreach (ShowMusic item in music)
                {
                    if (item.IsChecked || item.IsSinger)
                    {
                        if (Convert.ToInt32(item.Operation) < 2)
                        {
                            oldornew.Add(item);
                        }
                        item.IsSinger = false;
                    }
                }
                if (oldornew.Count > 0)
                {
                    i = DownLoad(oldornew, type);
                }
            }
            else
            {
                i = DownLoad(music, type);
            }
            return i;
        }
        /// <summary>
        /// 素材下载
        /// </summary>
        /// <returns></returns>
        public int Add(ShowMaterial item)
        {
            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch (Exception)
            {
                return -2;
            }
            string downloadpath = "";

            // A material is looked up by FileName and Id with file type "0"; if found, nothing is
            // queued.
            if (_dal.Exists(item.FileName, item.Id, "1", "0"))
            {
                item.Operation = "4";
                return 1;
            }


            MusicDownLoadInfo temp = new MusicDownLoadInfo();
            temp.IsR = true;
            temp.Language = "";
            temp.MusicDate = item.CreateDate;
            temp.MusicName = item.Name;
            temp.MusicNo = item.FileName;
            temp.MusicVersion = item.Version;
            temp.SingName = "";
            temp.Musictype = "";
            temp.AddDate = DateTime.Now;
            temp.MusicSize = 0;
            temp.Md5Code = "";
            temp.FileType = "1";
            temp.MusicID = item.Id;
            temp.OpType = 0;
            DownLoaderAbs info = EmuleDownViewModel.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, downloadpath, temp, true);
            if (info != null)
            {
                item.Operation = "4";

                _dal.Insert(info.MusicInfo.ID, info.MusicInfo.MusicNo, info.MusicInfo.MusicName, info.MusicInfo.SingName, info.MusicInfo.Language, info.MusicInfo.Musictype, info.MusicInfo.MusicVersion, info.MusicInfo.MusicID, info.MusicInfo.MusicDate, info.SavePath, info.Url, info.FileSize.ToString(), info.MusicInfo.Hot, info.MusicInfo.IsR ? 1 : 0, info.RecSize.ToString(), (int)info.Tstatus, info.MusicInfo.MusicSize.ToString(), info.MusicInfo.Md5Code, "1", 0);
            }
            return 1;
        }
        /// <summary>
        /// 电影或片花下载
        /// </summary>
        /// <param name="movie"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public int MovieAdd(ObservableCollection<MovieInfo> movie, int type)
        {
            int i = 0;
            if (string.IsNullOrEmpty(ClientSettingHelper.Setting.DownLoadPath))
            {
                ClientSettingHelper.Setting.DownLoadPath = Cloud.Foundations.Common.GetMaxDriver();
                try
                {
                    ClientSettingHelper.SaveSetting(true);
                }
                catch
                {
                    this.ShowMessageBox(null, new MessageBoxArgs("本地数据库连接失败！", "同步失败", CustomBoxButtons.OK, CustomBoxIcon.Error));
                }
            }
            if (type == 1 || type == -1)
            {
                ObservableCollection<MovieInfo> oldornew = new ObservableCollection<MovieInfo>();
                ObservableCollection<MovieInfo> temp = new ObservableCollection<MovieInfo>();
                foreach (MovieInfo item in movie)
                {
                    if (MovieInfoViewModel.Instance.MovieListBool(item.ID))
                    {
                        oldornew.Add(item);
                    }
                }
                if (oldornew.Count > 0)
                {
                    i = MovieDownLoad(oldornew, type);
                }
            }
            else
            {
                i = MovieDownLoad(movie, type);
            }
            return i;
        }
        /// <summary>
        /// Checks the folder, plan and quota, returning -2, -1 or -3, and then queues each movie
        /// while quota remains. Per-movie exceptions are swallowed and the result is 1.
        /// </summary>
        private int MovieDownLoad(ObservableCollection<MovieInfo> movie, int type)
        {
            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch
            {
                return -2;
            }
            if (Global.Instance.MealType == -1)
            {
                return -1;
            }
            if (Global.Instance.MealType != 0 && Global.Instance.DownCount <= 0)
            {
                return -3;
            }
            foreach (MovieInfo item in movie)
            {
                try
                {
                    if (Global.Instance.MealType == 0 || Global.Instance.DownCount >= 1)
                    {
                        MovieDownLoad(item, true);
                    }
                }
                catch { }
            }
            return 1;
        }
        /// <summary>
        /// Tries the trailer (n = 1) and then the feature (n = 0). Only the feature's result is
        /// returned. For example, if the trailer is queued but the feature already exists, the
        /// method returns 0.
        /// </summary>
        public int MovieDownLoad(MovieInfo item, bool isauto = false, int OpType = 1, int index = -1)
        {
            int i = 0;
            for (int n = 1; n >= 0; n--)
            {
                 i = MovieAdd(item, n, isauto, OpType, index);
            }
            return i;
        }
        /// <summary>
        /// i selects the part: 1 is the trailer and 0 is the feature. The method returns 1 when the
        /// part is queued and 0 when it is already present, already in the engine, or rejected by
        /// AddTask.
        /// </summary>
        public int MovieAdd(MovieInfo item, int i, bool isauto = false, int OpType = 0, int index = -1)
        {
            if (!MovieInfoViewModel.Instance.MovieDowndBool(item.ID, i))
            {
                ClassLoger.DEBUG("CloudClient", "MovieDown", string.Format("电影：{0},{1}已存在", item.Title, i == 1 ? "片花" : "正片"));
                return 0;
            }
            // The engine key for a movie part is ID, then the part, then "3"; for example, movie
            // 42's trailer is "42_1_3".
            if (DownLoadManage.Instance.DownDict.Keys.Contains(item.ID + "_" + i + "_3"))
            {
                return 0;
            }
            string str = i == 1 ? "_片花" : "_正片";
            MusicDownLoadInfo temp = new MusicDownLoadInfo();
            temp.IsR = true;
            temp.Language = item.Zone;
            temp.MusicDate = DateTime.Now;
            temp.MusicName = item.Title + str;
            temp.MusicNo = "";
            temp.MusicVersion = "0";
            // Line breaks in the actor list become "/" and a trailing "/" is trimmed, so
            // "A\r\nB\r\n" becomes "A/B". A null list gives "无".
            temp.SingName = item.Actor != null ? item.Actor.Replace("\r\n", "/").TrimEnd('/') : "无";
            temp.Musictype = item.Type;
            temp.AddDate = DateTime.Now;
            temp.MusicSize = 0;
            temp.Md5Code = "";
            temp.MusicID = item.ID;
            temp.FileType = "3";
            temp.MovieType = i;
            temp.OpType = OpType;
            DownLoaderAbs info = EmuleDownViewModel.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, "", temp, isauto, 0);
            if (info != null)
            {
                item.Operation = "4";
              // The existence check uses the empty MusicNo, the movie ID, file type "3" and the
              // part. When no record is found, the quota is charged whatever OpType is.
              if(!_dal.Exists(info.MusicInfo.MusicNo, item.ID, "3", ValidHelper.ToStr(info.MusicInfo.MovieType)))
              {
                if (Global.Instance.MealType != 0 && Global.Instance.DownCount > 0)
                {
                    Global.Instance.DownCount -= 1;
                }
                _dal.Insert(info.MusicInfo.ID, temp.MusicNo, info.MusicInfo.MusicName, temp.Language, item.Zone, item.Type, "", info.MusicInfo.MusicID, info.MusicInfo.MusicDate, info.SavePath, info.Url, info.FileSize.ToString(), info.MusicInfo.Hot, info.MusicInfo.IsR ? 1 : 0, info.RecSize.ToString(), (int)info.Tstatus, info.MusicInfo.MusicSize.ToString(), info.MusicInfo.Md5Code, "3", 0, info.MusicInfo.MovieType);

              }
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// 音乐任务接口
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int TaskAdd(musictask item)
        {
            try
            {
                if (!Directory.Exists(ClientSettingHelper.Setting.DownLoadPath))
                {
                    Directory.CreateDirectory(ClientSettingHelper.Setting.DownLoadPath);
                }
            }
            catch (Exception)
            {
                return -2;
            }
            string downloadpath = "";
            MusicDownLoadInfo temp = new MusicDownLoadInfo();
            temp.IsR = true;
            temp.Language = "";
            temp.MusicDate = DateTime.Now;
            temp.MusicName = item.taskname;
            temp.MusicNo = item.taskno;
            temp.MusicVersion = "0.0";
            temp.SingName = "";
            temp.Musictype = "";
            temp.AddDate = DateTime.Now;
            temp.MusicSize = 0;
            temp.Md5Code = "";
            temp.FileType = "4";
            temp.MusicID = item.taskid;
            temp.OpType = 0;
            EmuleDownViewModel.Instance.AddTask(ClientSettingHelper.Setting.DownLoadPath, downloadpath, temp, true);
            return 1;
        }

        #region 引擎任务
        /// <summary>
        /// Re-queues an item for the engine. A song already queued under no plus "_0" is first
        /// deleted from the engine and its list, so the queue call below doesn't stop at the
        /// "already queued" check. Only this song key is removed, so movie keys of the form
        /// ID_part_3 are not affected. A FileType other than "0", "3" or "4" only performs the
        /// removal.
        /// </summary>
        public void EngineDownTask(string no, string OpType, string MovieType, string FileType)
        {
            if (DownLoadManage.Instance.DownDict.Keys.Contains(no + "_0"))//从引擎删除任务
            {
                DownLoaderAbs temp = DownLoadManage.Instance.DownAbsDict[no + "_0"];
                DownLoadManage.Instance.DeleteDown(temp, 0, true);
                DownLoadManage.Instance.ChangeDownList(temp, DownLoadManage.ListOp.delete);

            }
            switch (FileType)
            {

                case "0":
                    EngineMusic(no, OpType);
                    break;
                case "3":
                    EngineMove(no, MovieType);
                    break;
                case "4":
                    EngineTask(no);
                    break;
            }
        }

        /// <summary>
        /// Loads the song by number and returns quietly if it isn't found. Otherwise it queues the
        /// song at position 0 with isauto false. An OpType that isn't a number becomes -1, which
        /// still writes a record.
        /// </summary>
        public void EngineMusic(string no, string OpType)
        {
            ShowMusic item = new ShowMusic();
            var music = _musicaccess.GetMusicList(no, true);
            if (music == null || !music.ContainsKey(ValidHelper.TryToInt(no, -1))) { return; }
            item = music[ValidHelper.TryToInt(no, -1)];
            DownLoad(item, false, ValidHelper.TryToInt(OpType, -1), 0);
        }


        /// <summary>
        /// Loads the movie for the current store. A MovieType that isn't a number becomes -1, which
        /// is passed as the part to MovieAdd.
        /// </summary>
        public void EngineMove(string no, string MovieType)
        {
            MovieInfo item = _movieaccess.GetMovieById_sql(Global.Instance.StoreId, ValidHelper.TryToInt(no, -1));
            MovieAdd(item, ValidHelper.TryToInt(MovieType, -1), false, 1, 0);
        }
        /// <summary>
        /// A task id that isn't a number becomes 0. Only the first task returned is queued.
        /// </summary>
        public void EngineTask(string no)
        {
            List<musictask> items = _cloudcontentaccess.GetTaskModel(ValidHelper.TryToInt(no, 0));
            if (items != null && items.Count > 0)
            {
                musictask item = items[0];
                TaskAdd(item);
            }
        }
        #endregion
    }
}
