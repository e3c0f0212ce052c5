/*
 * Keeps a local karaoke song and singer catalogue in step with a cloud server and stages bulk
 * imports of songs, singers and media metadata into the local database. A scheduled entry point
 * checks an hour-of-day window, downloads one pending material file, parses it and rewrites only
 * the local songs or singers it already knows. A second path downloads full pipe-delimited
 * catalogues, filters them against lookup dictionaries and fills shared DataTables or a text file,
 * which a later flush imports and then empties. Nearly all state lives in instance fields of one
 * lazily created instance, so the load, queue and flush steps must run in that order on the same
 * object.
 */
using System;
using Cloud.DataAccess;
using Cloud.ViewModes.AppSet;
using Cloud.ShowModels;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using Cloud.DataAccess.local;

namespace Cloud.ViewModes.ViewService
{
    /// <summary>
    /// Single shared instance; its tables and dictionaries carry data from the load and queue calls
    /// to the flush calls, and several methods clear them when they finish.
    /// </summary>
    public class LibraryRefViewModel
    {
        #region 指定点播使用数据
        /// <summary>
        /// 指定点播使用数据
        /// </summary>
        private static LibraryRefViewModel _ins;
        /// <summary>
        /// Created on first read and reused afterwards, so every field below is shared by all
        /// callers for the life of the process.
        /// </summary>
        public static LibraryRefViewModel Ins
        {
            get
            {
                // The instance is built lazily, so its field initializers (paths and access
                // objects) run on the first read of this property.
                if (_ins == null) _ins = new LibraryRefViewModel();
                return _ins;
            }
        }

        /// <summary>
        /// Private so that the only way to get an instance is through Ins.
        /// </summary>
        private LibraryRefViewModel()
        {
        }
        #endregion

        #region 点播数据处理

        /// <summary>
        /// Local database access used for lookups, staging-table schemas, bulk imports and
        /// stored-procedure calls.
        /// </summary>
        private LocalAccess _localaccess = new LocalAccess();
        /// <summary>
        /// Remote access used to get material descriptors, catalogue file links and single-song
        /// details, and to truncate staging tables.
        /// </summary>
        private MusicAccess _musicaccess = new MusicAccess();

        #region 点播库数据更新使用

        /// <summary>
        /// Ends with a separator, so the prefix test in GetLibraryFilePath needs a real path
        /// boundary: "...\library2\x" does not start with "...\library\" and is rejected.
        /// </summary>
        private string path_li = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"library\");
        /// <summary>
        /// Filled by p_MusicParsed while a material file is parsed, written back in UpdateMedia,
        /// then emptied in its finally block.
        /// </summary>
        private List<KaraokImportMedia> MediaList = new List<KaraokImportMedia>();
        /// <summary>
        /// Filled by p_ActorParsed during parsing, written back in UpdateActor, then emptied in its
        /// finally block.
        /// </summary>
        private List<KaraokActor> ActorList = new List<KaraokActor>();
        /// <summary>
        /// Replaced with the local media dictionary just before parsing, so p_MusicParsed can match
        /// parsed numbers against it; emptied after each run.
        /// </summary>
        private Dictionary<string, KaraokMedias> dict = new Dictionary<string, KaraokMedias>();//本地媒体资料
        /// <summary>
        /// Replaced with the local singer dictionary before parsing so p_ActorParsed can match by
        /// name; emptied after each run.
        /// </summary>
        private Dictionary<string, KaraokActor> dict_actor = new Dictionary<string, KaraokActor>();//本地Actor资料

        /// <summary>
        /// 定时任务更新歌曲信息和资料信息
        /// </summary>
        public void UpdateMediaInfo()
        {
            // Reloads the settings on every run, so a changed time window or depot takes effect on
            // the next scheduled tick; a null setting skips the run.
            ClientSettingHelper.ReadSetting(0);
            if (ClientSettingHelper.Setting == null) return;
            // Both bounds are compared with the current hour (0–23): start is inclusive and end is
            // exclusive.
            int starttime = ClientSettingHelper.Setting.StartTime;
            int endtime = ClientSettingHelper.Setting.EndTime;
            int now = DateTime.Now.Hour;
            // Example window 22→6: at hour 23 the wrap-around clause holds because 22 >= 6 and 23
            // >= 22; at hour 3 it holds because 3 < 6; at hour 12 neither clause holds. For 2→5
            // only the first clause applies. When start equals end, the wrap-around clause is true
            // at every hour, so the update runs all day.
            if ((now >= starttime && now < endtime)
                || (((now >= starttime && now < 24)
                || (now >= 0 && now < endtime)) && starttime >= endtime)
                )
            {
                // The download target sits under this folder, so it has to exist before
                // UpdateMedia and UpdateActor write into it.
                if (!Directory.Exists(path_li))
                    Directory.CreateDirectory(path_li);
                // Materials already synced locally, keyed by material Id; both updates skip a
                // server material whose Id is in this set.
                var sm_dict = _localaccess.karaok_GetMaterial();
                // Converts the boolean setting to the 1/0 flag that the song material query and
                // the parser take.
                int normal = (ClientSettingHelper.Setting.IsNormal == true) ? 1 : 0;
                // Songs are processed before singers. Each call handles at most one material and
                // catches its own exceptions, so a failed song update does not stop the singer
                // update.
                UpdateMedia(sm_dict, normal);
                UpdateActor(sm_dict);
            }
        }

        /// <summary>
        /// 更新歌曲信息
        /// </summary>
        /// <param name="sm_dict"></param>
        /// <param name="normal"></param>
        public void UpdateMedia(Dictionary<int, ShowMaterial> sm_dict, int normal)
        {
            try
            {
                // The trailing 0 selects song materials; UpdateActor makes the same call with 1.
                // Only the first returned entry is used, so a run processes at most one material.
                var list = _musicaccess.GetMusicMaterialInfo(0, 0, Common.com.Utils.DogName, normal, ClientSettingHelper.Setting.DepotType, 0);
                if (list == null || list.Count <= 0)
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "未获取歌曲资料信息" });
                    return;
                }
                // Later entries in the list are ignored; they can be picked up on later scheduled
                // runs.
                var svr_material = list[0];
                // A material whose Id is already in the local set counts as done, so repeated runs
                // do not reprocess it.
                if (sm_dict != null && sm_dict.Keys.Contains(svr_material.Id))
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "该资料已存在" });
                    return;
                }
                // Materials with FileType below 3 end the run without logging.
                if (svr_material.FileType < 3) return;
                // A null result means the server file name resolves outside the library folder,
                // and the material is skipped.
                string file_path = GetLibraryFilePath(svr_material.FileName);
                if (file_path == null)
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "文件名无效:" + svr_material.FileName });
                    return;
                }
                // i runs 0..3 inclusive, so the download is tried at most four times and stops at
                // the first call that reports success.
                for (int i = 0; i <= 3; i++)
                {
                    if (Common.com.HttpUtils.Ins.DownFile(svr_material.SourcePath, file_path, false))
                        break;
                }
                // The decision to continue rests on the file being present on disk, not on the
                // return value of the last download attempt.
                if (!File.Exists(file_path))
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "该文件不存在:" + svr_material.FileName });
                    return;
                }
                // Loaded just before parsing because p_MusicParsed looks numbers up in this
                // dictionary while the parser raises events.
                dict = _localaccess.karaok_GetLocalMedia();
                var helper = new ParseHelper();
                // The handler is attached before ParseMusic is called; MediaList is read right
                // after ParseMusic returns, so it holds the matches the handler added by then.
                helper.MusicParsed += new ParsedMusicHander(p_MusicParsed);
                helper.ParseMusic(file_path, "", normal);
                Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "服务器于本地数据库相同数据为：" + MediaList.Count });
                // Only songs that already exist locally are rewritten, each with its local lyric
                // carried over, and there is a 50 ms pause between writes.
                foreach (var m in MediaList)
                {
                    _localaccess.Karaok_ModifyMedias(m);
                    System.Threading.Thread.Sleep(50);
                }
                // Failing to delete the downloaded file is ignored, so the material is still
                // marked as synced.
                try
                {
                    File.Delete(file_path);
                }
                catch
                {
                }

                // The material is recorded locally and its status set to 2 only after the
                // rewrites, so an exception before this point leaves it unsynced and it will be
                // retried later.
                _localaccess.Karaok_SyncMaterial(svr_material);
                _localaccess.karaok_UpdateMaterial(svr_material.Id, 2);
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", ex.Message });
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the shared dict and
                // MediaList start empty on the next call.
                dict.Clear();
                MediaList.Clear();
                GC.Collect();
            }
        }

        /// <summary>
        /// 更新歌星信息
        /// </summary>
        /// <param name="sm_dict"></param>
        public void UpdateActor(Dictionary<int, ShowMaterial> sm_dict)
        {
            try
            {
                // Same query as UpdateMedia, but with the flag fixed to 0 and the last argument 1
                // to select singer materials; again only the first entry is used.
                var list = _musicaccess.GetMusicMaterialInfo(0, 0, Common.com.Utils.DogName, 0, ClientSettingHelper.Setting.DepotType, 1);
                if (list == null || list.Count <= 0)
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateActor()", "未获取歌星资料信息" });
                    return;
                }
                var svr_material = list[0];
                // An already synced singer material returns silently.
                if (sm_dict != null && sm_dict.Keys.Contains(svr_material.Id))
                {
                    return;
                }
                if (svr_material.FileType < 3) return;
                string file_path = GetLibraryFilePath(svr_material.FileName);
                if (file_path == null)
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateActor()", "文件名无效:" + svr_material.FileName });
                    return;
                }
                // Up to four download attempts, as in UpdateMedia.
                for (int i = 0; i <= 3; i++)
                {
                    if (Common.com.HttpUtils.Ins.DownFile(svr_material.SourcePath, file_path, false))
                        break;
                }
                if (!File.Exists(file_path))
                {
                    Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateActor()", "该文件不存在:" + svr_material.FileName });
                    return;
                }
                // Loaded right before parsing so p_ActorParsed can match singers by name.
                dict_actor = _localaccess.karaok_GetLocalActor();
                var helper = new ParseHelper();
                // The handler is attached before ParseActor runs; ActorList is written back once
                // parsing returns.
                helper.ActorParsed += new ParsedActorHander(p_ActorParsed);
                helper.ParseActor(file_path);
                Common.com.ClassLoger.DEBUG("CloudMusicService", new string[] { "LibraryRefViewmodel:UpdateMedia()", "服务器于本地数据库相同数据为：" + MediaList.Count });
                // Each known singer is rewritten with its local photo kept, with a 50 ms pause
                // between writes.
                foreach (var m in ActorList)
                {
                    _localaccess.Karaok_ActorManage(m);
                    System.Threading.Thread.Sleep(50);
                }
                try
                {
                    File.Delete(file_path);
                }
                catch
                {

                }

                // Marks the singer material synced with status 2, as for songs, only after all the
                // writes.
                _localaccess.Karaok_SyncMaterial(svr_material);
                _localaccess.karaok_UpdateMaterial(svr_material.Id, 2);
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudMusicService", new string[] { "UpdateActor()", ex.Message });
            }
            finally
            {
                // Empties the shared singer state on every exit path.
                dict_actor.Clear();
                ActorList.Clear();
                GC.Collect();
            }
        }

        /// <summary>
        /// 获取资料文件在library目录下的完整路径，不在该目录下时返回null
        /// </summary>
        private string GetLibraryFilePath(string fileName)
        {
            // Normalizes the base folder so the prefix comparison below works on absolute,
            // resolved paths.
            string basePath = Path.GetFullPath(path_li);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // Path.Combine returns fileName itself when it is rooted, and GetFullPath resolves
            // "..". So "a.txt" maps inside the folder, while "..\a.txt" or "C:\a.txt" fail the
            // prefix test and give null. An empty name resolves to the folder itself and is not
            // longer than basePath, so it also gives null.
            if (fullPath.Length <= basePath.Length || !fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                return null;
            return fullPath;
        }

        private void p_MusicParsed(object sender, KaraokImportMedia e)
        {
            try
            {
                // Takes the text before the first '.', so "12345.mpg" gives key "12345". A number
                // with no '.' makes Substring throw, the catch swallows it, and that record is
                // dropped.
                var no = e.Music_No.Substring(0, e.Music_No.IndexOf("."));
                // Only numbers already in the local media dictionary are queued; the parsed record
                // takes the local lyric so the rewrite keeps it.
                if (dict.ContainsKey(no))
                {
                    //有相同的数据
                    e.Music_Lyric = dict[no].Lyric;
                    MediaList.Add(e);
                }
            }
            catch
            {

            }
        }


        private void p_ActorParsed(object sender, KaraokActor e)
        {
            try
            {
                // Singers are matched by exact name as the dictionary key; a match is queued with
                // the local photo copied onto it.
                if (dict_actor.ContainsKey(e.Actor_name))
                {
                    e.Actor_photo = dict_actor[e.Actor_name].Actor_photo;
                    ActorList.Add(e);
                }
            }
            catch
            {

            }
        }
        #endregion


        #region 上传节目库数据


        /// <summary>
        /// Downloads and filters the full song catalogue into the staging state. PushInserMusic
        /// must be called afterwards to write it out, and it returns false if the schemas or the
        /// catalogue cannot be loaded.
        /// </summary>
        public bool DownImportMusicFile(string dogname)
        {
            bool improttable = false;
            CreateImportTable(out improttable);
            if (!improttable)
            {
                Common.com.ClassLoger.Info("CloudIISServices", new string[] { "PushMusicRecord", "获取表结构失败" });
                return false;
            }
            int storeid = ClientSettingHelper.Setting.DepotType;
            // The catalogue type passed to the server depends on whether SupportDownMp3 returns 0
            // for this dogname.
            int type = (new OpenAccess().SupportDownMp3(dogname)) == 0 ? 7 : 12;
            string music_fileurl = _musicaccess.GetAllMusicFile(storeid, type);
            Common.com.ClassLoger.DEBUG("CloudIISServices", new string[] { "PushMusicRecord", "获取歌曲链接，进行数据解析", music_fileurl });
            // The result is true once the catalogue has been parsed, even when no line passes the
            // filters.
            return GetInsereTable(music_fileurl);
        }

        /// <summary>
        /// Parses the downloaded catalogue line by line into importdt/recordDt rows (dbtype 1) or a
        /// text buffer (dbtype 2), queuing metadata rows on the way. It returns false on empty
        /// input, an empty server media list or an exception.
        /// </summary>
        private bool GetInsereTable(string music_fileurl)
        {
            try
            {
                string[] result = null;
                // One catalogue entry per line; splitting on both '\r' and '\n' with
                // RemoveEmptyEntries handles CRLF and LF files and drops blank lines.
                result = new MusicHelper().DownMusicFile(music_fileurl).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                Common.com.ClassLoger.Info("CloudIISServices", "数据解析完成,歌曲总数：", Common.com.ValidHelper.ToStr(result.Length));
                // An empty catalogue returns false before any lookup is loaded or any staging
                // table is truncated.
                if (result.Length == 0) return false;
                // These lookups drive the filters below: known server media and blacklisted
                // numbers are skipped, blacklisted singers are skipped, existing records are not
                // duplicated, and existing metadata is reused.
                AllMediasList = _mediasaccess.GetServerMedias();
                AllBlackList = _localaccess.GetBlackList();
                AllBlackSingerList = _localaccess.GetBlackSingerList();
                AllMusicRecord = new IISAccess().GetMusicRecordList();
                MediaMetaDic = _localaccess.GetMediaMetaDic();
                // With no server media list the import stops here, before ImportMedias is
                // truncated.
                if (AllMediasList == null || AllMediasList.Count == 0)
                {
                    Common.com.ClassLoger.Info("CloudIISServices", new string[] { "PushMusicRecord", "Media无数据不执行推送空记录功能" });
                    return false;
                }
                // Clears the remote staging table before the new rows are built.
                _musicaccess.ImportMediaTruncate("ImportMedias");
                string insertsql = string.Empty;
                string storeu = string.Empty;
                string dogname = Common.com.Utils.DogName;
                #region 获取操作前通联关系
                // This authorization value is what the field-22 filter below looks for in each
                // song's comma list.
                storeu = _musicaccess.GetMusicAuthorize(dogname);
                StringBuilder sb = new StringBuilder();
                int musicno_exi_count = 0;
                foreach (string item in result)
                {
                    // Whitespace-only lines are skipped as well as empty ones.
                    if (item.Length == 0 || Common.com.ValidHelper.IsNull(item)) continue;
                    string[] sinfo = item.Split(new char[] { '|' });
                    // Split always returns at least one element, so sinfo[0] is safe here. Known
                    // or blacklisted numbers only get a metadata row when none exists yet
                    // (non-numeric numbers are looked up as 0) and are not imported again. Because
                    // AddMedias adds each new number to AllMediasList, a number repeated later in
                    // the same file is handled here.
                    if (AllBlackList.ContainsKey(sinfo[0]) || AllMediasList.ContainsKey(sinfo[0]))
                    {
                        if (!MediaMetaDic.Keys.Contains(Common.com.ValidHelper.TryToInt(sinfo[0], 0)))
                            InsertMeta(sinfo[0]);
                        musicno_exi_count++;
                        continue;
                    }

                    // Lines with fewer than 22 fields are dropped; every later branch reads
                    // indices up to 21.
                    if (sinfo.Length < 22) continue;
                    // For dbtype 1 a line needs at least 23 fields, so an entry with exactly 22
                    // fields is not imported on this path.
                    if (DataBaseCommon.Int.dbtype == 1 && sinfo.Length > 22)
                    {
                        string Music_Theme = sinfo[22];
                        // Field 22 limits a song to listed stores: "0" or an empty field means no
                        // limit, otherwise the comma list must contain storeu exactly. For example
                        // "5,9" with storeu "9" passes and with storeu "1" is skipped.
                        if (Music_Theme != "0" && Music_Theme != "" && !Music_Theme.Split(',').Contains(storeu)) continue;
                        KaraokImportMedia _media = new KaraokImportMedia();
                        _media.Music_No = sinfo[0];
                        // A name longer than 100 characters is cut to its first 90; a
                        // 120-character name keeps 90.
                        _media.Music_Name = sinfo[1].Length > 100 ? sinfo[1].Substring(0, 90) : sinfo[1];
                        _media.Music_JianPin = sinfo[2];
                        _media.Music_PinYin = sinfo[3];
                        _media.Music_Language = sinfo[4];
                        _media.Music_Format = sinfo[5];
                        _media.Music_AudioType = sinfo[6];
                        _media.Music_VolumeVal = sinfo[7];
                        _media.Music_Version = sinfo[8];
                        _media.Music_Stroke = sinfo[9];
                        _media.Music_BiHua = sinfo[10];
                        _media.Music_IsNew = Common.com.ValidHelper.TryToBoolean(sinfo[11]) ? "1" : "0";
                        _media.Music_Zwf = sinfo[12];
                        _media.Music_IsHD = Common.com.ValidHelper.TryToBoolean(sinfo[13]) ? "1" : "0";
                        _media.Music_LanguageType = sinfo[14];
                        _media.Music_YTrack = sinfo[15];
                        _media.Music_ZTrack = sinfo[16];
                        _media.Music_VideoType = sinfo[17];
                        _media.Music_ReplaceDesc = sinfo[18];
                        _media.Music_Lyric = "";
                        _media.Music_Humming = "0";
                        // Theme source depends on the mode: field 19 when IsNormal is set, field
                        // 20 otherwise. The second theme is taken only when the list has exactly
                        // two entries, so "a,b,c" sets only Theme1.
                        if (ClientSettingHelper.Setting.IsNormal)
                        {
                            if (!Common.com.ValidHelper.IsNull(sinfo[19]))
                            {
                                string[] Music_Themes = sinfo[19].Split(',');
                                _media.Music_Theme1 = Music_Themes[0];
                                if (Music_Themes.Count() == 2)
                                {
                                    _media.Music_Theme2 = Music_Themes[1];
                                }

                            }
                        }
                        else
                        {
                            if (!Common.com.ValidHelper.IsNull(sinfo[20]))
                            {
                                string[] Music_Themes = sinfo[20].Split(',');
                                _media.Music_Theme1 = Music_Themes[0];
                                if (Music_Themes.Count() == 2)
                                {
                                    _media.Music_Theme2 = Music_Themes[1];
                                }

                            }
                        }

                        // Field 21 holds singers as groups of five comma-separated values: id,
                        // name, type, jianpin, pinyin.
                        if (!Common.com.ValidHelper.IsNull(sinfo[21]))
                        {
                            string[] Music_Singers = sinfo[21].Split(',');
                            int singercount = Music_Singers.Length / 5;
                            // The count must be a multiple of five or no singer is set.
                            // "7,A,T,j,p,8,B,T,j,p" gives two singers, while nine values give
                            // none.
                            if ((Music_Singers.Length % 5) == 0)
                            {
                                for (int i = 0; i < singercount; i++)
                                {
                                    string Singer_ID = Music_Singers[i * 5];
                                    string Singer_Name = Music_Singers[i * 5 + 1];
                                    string Singer_Type = Music_Singers[i * 5 + 2];
                                    string Singer_JianPin = Music_Singers[i * 5 + 3];
                                    string Singer_PinYin = Music_Singers[i * 5 + 4];
                                    // Only the first four groups map to slots 1–4; a fifth singer
                                    // matches no case and is ignored.
                                    switch (i)
                                    {
                                        case 0:
                                            _media.sid1 = Singer_ID;
                                            _media.SName1 = Singer_Name;
                                            _media.SType1 = Singer_Type;
                                            _media.SJp1 = Singer_JianPin;
                                            _media.SPy1 = Singer_PinYin;
                                            break;
                                        case 1:
                                            _media.sid2 = Singer_ID;
                                            _media.SName2 = Singer_Name;
                                            _media.SType2 = Singer_Type;
                                            _media.SJp2 = Singer_JianPin;
                                            _media.SPy2 = Singer_PinYin;
                                            break;
                                        case 2:
                                            _media.sid3 = Singer_ID;
                                            _media.SName3 = Singer_Name;
                                            _media.SType3 = Singer_Type;
                                            _media.SJp3 = Singer_JianPin;
                                            _media.SPy3 = Singer_PinYin;
                                            break;
                                        case 3:
                                            _media.sid4 = Singer_ID;
                                            _media.SName4 = Singer_Name;
                                            _media.SType4 = Singer_Type;
                                            _media.SJp4 = Singer_JianPin;
                                            _media.SPy4 = Singer_PinYin;
                                            break;
                                    }
                                }
                            }
                        }
                        // A song is skipped when any filled singer slot names a blacklisted
                        // singer; empty slots are not looked up.
                        if ((!Common.com.ValidHelper.IsNull(_media.SName1)) && AllBlackSingerList.ContainsKey(_media.SName1)
                            || (!Common.com.ValidHelper.IsNull(_media.SName2)) && AllBlackSingerList.ContainsKey(_media.SName2)
                            || (!Common.com.ValidHelper.IsNull(_media.SName3)) && AllBlackSingerList.ContainsKey(_media.SName3)
                            || (!Common.com.ValidHelper.IsNull(_media.SName4)) && AllBlackSingerList.ContainsKey(_media.SName4)) continue;
                        _media.Media = new KaraokMedias();
                        _media.Media.MediaNo = sinfo[0];
                        _media.Media.GroupId = "1";
                        // Fixed drive root followed by the version field and the number, e.g.
                        // version "3", number "101" gives E:\3\101.mpg.
                        _media.Media.MediaFilePath = "E:\\" + sinfo[8] + "\\" + sinfo[0] + ".mpg";
                        _media.Media.Lyric = "";
                        _media.Media.ManageID = "0";
                        _media.Media.MediaId = "0";
                        AddMedias(_media);
                    }
                    // The dbtype 2 path builds a text line instead of a DataRow. It applies
                    // neither the field-22 store filter nor the blacklisted-singer check.
                    if (DataBaseCommon.Int.dbtype == 2)
                    {
                        string sid = string.Empty;
                        string suser = string.Empty;
                        if (!Common.com.ValidHelper.IsNull(sinfo[21]))
                        {
                            string[] Music_Singers = sinfo[21].Split(',');
                            int singercount = Music_Singers.Length / 5;
                            if ((Music_Singers.Length % 5) == 0)
                            {
                                for (int i = 0; i < singercount; i++)
                                {
                                    string Singer_ID = Music_Singers[i * 5];
                                    string Singer_Name = Music_Singers[i * 5 + 1];
                                    string Singer_Type = Music_Singers[i * 5 + 2];
                                    string Singer_JianPin = Music_Singers[i * 5 + 3];
                                    string Singer_PinYin = Music_Singers[i * 5 + 4];
                                    // For "7,A,T,j,p,8,B,T,j,p" this builds sid "A,T,j,p,B,T,j,p,"
                                    // and suser "7;8;"; the trailing separators are trimmed when
                                    // the line is built.
                                    sid += Singer_Name + "," + Singer_Type + "," + Singer_JianPin + "," + Singer_PinYin + ",";
                                    suser += Singer_ID + ";";
                                }
                            }
                        }

                        // Fixed field order, one '|' per field, ending in CRLF. The number field
                        // gets a ".ts" suffix, and the material id, version and record type are
                        // written as literal 0.
                        insertsql = "歌曲|";
                        insertsql += sinfo[1] + "|";  //qu_name
                        insertsql += sinfo[4] + "|";  //qu_lang
                        insertsql += sinfo[19] + "|";  //theme
                        insertsql += sid.Trim(',') + "|";  //sing
                        insertsql += sinfo[5] + "|";  //filetyp
                        insertsql += sinfo[16] + "|";  //track_r
                        insertsql += sinfo[15] + "|";  //track_l
                        insertsql += sinfo[0] + ".ts|";  //filepath
                        insertsql += sinfo[17] + "|";  //qu_channel
                        insertsql += sinfo[7] + "|";  //qu_cutoff
                        insertsql += sinfo[6] + "|";  //audiotype
                        insertsql += sinfo[2] + "|";  //co_jian
                        insertsql += sinfo[14] + "|";  //qu_qutype
                        insertsql += sinfo[9] + "|";  //qu_bihua
                        insertsql += sinfo[10] + "|";  //qu_stroke
                        insertsql += sinfo[13] + "|";  //qu_high
                        insertsql += "0|";  //materialid
                        insertsql += "0|";  //materiallastversion
                        insertsql += sinfo[3] + "|";  //pinyin
                        insertsql += "0|";  //recordtype
                        insertsql += suser.Trim(';') + "\r\n";
                        sb.Append(insertsql);
                        insertsql = string.Empty;
                    }
                    // Pauses 5 ms after every processed line, so large catalogues take a matching
                    // amount of extra wall time.
                    System.Threading.Thread.Sleep(5);
                }
                #endregion
                // The file is written only for dbtype 2 and only when at least one line was built.
                if (DataBaseCommon.Int.dbtype == 2 && !Common.com.ValidHelper.IsNull(Common.com.ValidHelper.ToStr(sb)))
                {

                    try
                    {
                        #region 录歌服务器10字段版本
                        // The file starts with a fixed header line and a blank line, followed by
                        // all buffered song lines.
                        insertsql = "雷石KTV42.1\r\n\r\n" + Common.com.ValidHelper.ToStr(sb);
                        #endregion
                        // The old file is deleted first because AppendAllText would otherwise add
                        // to it.
                        if (File.Exists(cloud_pi_path)) File.Delete(cloud_pi_path);
                        string library_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library");
                        if (!Directory.Exists(library_path))
                        {
                            Directory.CreateDirectory(library_path);
                        }
                        // A write failure is only logged, so the method still returns true;
                        // PushInserMusic later finds no file and skips the record import.
                        File.AppendAllText(cloud_pi_path, insertsql, Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        Common.com.ClassLoger.Error("CloudIISServices", new string[] { "GetInsereTable", "创建文件失败" + ex.Message });
                    }
                }
                // Reached for any parsed, non-empty catalogue, even if every line was filtered
                // out.
                return true;
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudIISServices", new string[] { "GetInsereTable", ex.Message });
            }
            return false;
        }

        /// <summary>
        /// PushMusic调用的函数 添加曲目至ImportMedias表中
        /// </summary>
        public bool AddImportTable(string MusicNo)
        {
            // Builds the staging schemas on first use, just as the full import does.
            bool improttable = false;
            CreateImportTable(out improttable);
            if (!improttable)
            {
                Common.com.ClassLoger.Info("CloudIISServices", new string[] { "PushMusicRecord", "获取表结构失败" });
                return false;
            }
            // Fetches the details of one song number for the current depot, store and user; only
            // the first result is used.
            var list = _musicaccess.GetMusicInfo(MusicNo,
                ClientSettingHelper.Setting.DepotType,
                Global.Instance.StoreId, Global.Instance.UID);
            if (list != null && list.Count > 0)
            {
                // The lyric field holds a location that is fetched here; if the fetch throws, the
                // lyric becomes empty and the song is still queued.
                var model = list[0];
                try
                {
                    if (!Common.com.ValidHelper.IsNull(model.Music_Lyric))
                    {
                        // The fetched text replaces the location, so GetImportMedia copies the
                        // lyric body itself.
                        model.Music_Lyric = Common.com.HttpUtils.Ins.GET(model.Music_Lyric, 5000, null);
                    }
                }
                catch
                {
                    model.Music_Lyric = "";
                }
                // Queues with the lookup dictionaries as they stand: if GetInsereTable has not run
                // since the last PushInserMusic, they are empty, so the record and metadata rows
                // are always added.
                AddMedias(GetImportMedia(model));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 定义一张新表
        /// </summary>
        private void CreateImportTable(out bool improttablebool)
        {
            improttablebool = false;
            // Schemas are built only once; after PushInserMusic, DataTable.Clear removes rows but
            // keeps columns, so later calls take the else branch and report success from
            // importdt's columns alone.
            if (importdt.Columns.Count == 0)
            {
                //创建新表 获取表结构

                var list = _localaccess.Karaok_GetTableColumn("importmedias");
                if (list != null && list.Count > 0)
                {
                    improttablebool = true;
                    foreach (var field in list)
                    {
                        DataColumn column = new DataColumn(field.Name, field.FieldType);
                        // Only string columns get MaxLength, so oversized text fails when the row
                        // is filled and is not left for the database to reject.
                        if (field.FieldType.FullName.Contains("String"))
                            column.MaxLength = field.Length;
                        importdt.Columns.Add(column);
                    }
                }
                else
                {
                    // Without the main schema the import cannot be staged, and the record and
                    // metadata schemas are not attempted.
                    improttablebool = false;
                    Common.com.ClassLoger.Info("CloudIISServices", new string[] { "CreateImprotTable", "获取ImprotMedias表结构失败！" });
                    return;
                }
                // The record table's schema comes from the local database; AddMedias fills it by
                // column position 1–4.
                var list_record = _localaccess.Karaok_GetTableColumn("Cloud_MusicRecord");
                if (list_record != null && list_record.Count > 0)
                {
                    improttablebool = true;
                    foreach (var field in list_record)
                    {
                        recordDt.Columns.Add(field.Name, field.FieldType);
                    }
                }
                else
                {
                    improttablebool = false;
                    Common.com.ClassLoger.Info("CloudIISServices", new string[] { "CreateImprotTable", "获取Cloud_MusicRecord表结构失败！" });
                    return;
                }
                // Maps type names (language, theme, format, audio type) to ids so AddMedias can
                // fill the id columns.
                dictType = _localaccess.Karaok_GetTypes();
                // A missing metadata schema only logs; the flag stays true because the two import
                // schemas loaded.
                var list_meta = _localaccess.Karaok_GetTableColumn("ImprotMediaMeta");
                if (list_meta != null && list_meta.Count > 0)
                {
                    if (ImprotMediaMeta.Columns.Count == 0)
                    {
                        foreach (var field in list_meta)
                        {
                            ImprotMediaMeta.Columns.Add(field.Name, field.FieldType);
                        }
                    }
                }
                else
                {
                    Common.com.ClassLoger.Info("CloudIISServices", new string[] { "PushMediaMeta", "未获取ImprotMediaMeta表结构" });
                    return;
                }
            }
            else
            {
                improttablebool = true;
            }
        }

        /// <summary>
        /// 数据写入数据库，算出个数 返回给调用函数使用
        /// </summary>
        public int PushInserMusic(int groupid)
        {
            // Stays 0 unless the dbtype 1 bulk import sets it, so a dbtype 2 flush always returns
            // 0.
            int count = 0;
            int summary = 0, summary1 = 0;
            bool exitfilecontinue = true;//节目空记录文件是否写入成功
            try
            {
                // dbtype 1 imports importdt directly; other types move the text file built by
                // GetInsereTable to the other host.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    _musicaccess.ImportMediaTruncate("ImportMedias");
                    if (importdt != null && importdt.Rows.Count > 0)
                    {
                        _localaccess.Karaok_Import(importdt, listField, out count, out summary, out summary1);
                    }
                }
                else if (File.Exists(cloud_pi_path))
                {
                    // The file goes to /tmp under its own name and the remote handler is called
                    // with that name.
                    Common.com.ClassLoger.Info("CloudIISServcies", new string[] { "PushInserMusic", "Linux执行空记录文件移动" });
                    string filename = Path.GetFileName(cloud_pi_path);
                    Common.com.linuxsync.Ins.putfiles(cloud_pi_path, "/tmp/" + filename, groupid, true, 0);
                    _linuxmedia.pushmusicrecord(filename);
                }
                else
                {
                    // A missing file also stops the record rows from being imported below.
                    exitfilecontinue = false;
                    Common.com.ClassLoger.Info("CloudIISServcies", new string[] { "PushInserMusic", cloud_pi_path + "文件不存在" });
                }
                // Record rows are imported only when the song data step did not fail for lack of a
                // file.
                if (recordDt != null && recordDt.Rows.Count > 0 && exitfilecontinue)
                {
                    _localaccess.Karaok_ImportTable(recordDt, listrecord, "cloud_Musicrecord");//安卓也支持这个表
                }
                // Queued metadata rows are imported, a stored procedure is run by name, and the
                // remote metadata staging table is truncated. This happens on every flush, even
                // when no song was imported.
                _localaccess.Karaok_ImportTable(ImprotMediaMeta, metaFileld, "ImprotMediameta");
                _localaccess.Karaok_ImportSinger("Cloud_sp_ImportMedaiMeta");
                _musicaccess.ImportMediaTruncate("ImprotMediameta");
                //清空相应数据，回收内存
                AllMediasList.Clear();
                // AllBlackSingerList is not cleared here; GetInsereTable reloads it on its next
                // run.
                AllMusicRecord.Clear();
                AllBlackList.Clear();
                MediaMetaDic.Clear();
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudIISSerivces", new string[] { "PushInserMusic", ex.Message });
            }
            finally
            {
                // Removes rows but keeps columns on every exit, so the next queue step reuses the
                // schema without rebuilding it.
                importdt.Clear();
                recordDt.Clear();
                ImprotMediaMeta.Clear();
            }
            // Returns the count reported by the bulk import, or 0 on other paths or on an
            // exception.
            return count;
        }

        #region 录歌服务新版本记录处理方式

        /// <summary>
        /// 获取KaraokImportMedia
        /// </summary>
        private KaraokImportMedia GetImportMedia(Cloud.ShowModels.Json.Music _music)
        {
            // Maps a server song object to the same import model used by the catalogue path so
            // AddMedias can treat both alike.
            KaraokImportMedia _media = new KaraokImportMedia();
            _media.Music_No = Common.com.ValidHelper.ToStr(_music.Music_No);
            _media.Music_Name = _music.Music_Caption;
            _media.Music_PinYin = _music.Music_PinYin;
            _media.Music_JianPin = _music.Music_JianPin;
            _media.Music_Language = _music.Music_Language;
            _media.Music_Format = _music.Music_VideoFormat;
            _media.Music_VideoType = Common.com.ValidHelper.ToStr(_music.Music_VideoType);
            _media.Music_AudioType = _music.Music_AudioFormat;
            _media.Music_VolumeVal = Common.com.ValidHelper.ToStr(_music.Music_Volume);
            _media.Music_Version = Common.com.ValidHelper.ToStr(_music.Music_LastVersion);
            _media.Music_Stroke = _music.Music_Stroke;
            _media.Music_BiHua = Common.com.ValidHelper.ToStr(_music.Music_Bihua);
            _media.Music_IsNew = _music.Music_IsNew ? "1" : "0";
            _media.Music_Zwf = _music.Music_Zwf;
            _media.Music_IsHD = _music.Music_IsHD ? "1" : "0";
            _media.Music_LanguageType = Common.com.ValidHelper.ToStr(_music.Music_LanguageType);
            _media.Music_Lyric = _music.Music_Lyric;
            _media.Music_YTrack = _music.Music_YTrack;
            _media.Music_ZTrack = _music.Music_ZTrack;
            // Humming is a flag here: any non-empty value gives "1", otherwise "0".
            _media.Music_Humming = Common.com.ValidHelper.IsNull(_music.Music_Humming) ? "0" : "1";
            _media.Music_ReplaceDesc = _music.Music_ReplaceDesc;

            _media.SName1 = _music.Music_SingerName;
            _media.SName2 = _music.Music_SingerNameTwo;
            _media.SName3 = _music.Music_SingerNameThree;
            _media.SName4 = _music.Music_SingerNameFour;
            _media.sid1 = Common.com.ValidHelper.ToStr(_music.Music_SingerID);
            _media.sid2 = Common.com.ValidHelper.ToStr(_music.Music_SingerTowID);
            _media.sid3 = Common.com.ValidHelper.ToStr(_music.Music_SingerThreeID);
            _media.sid4 = Common.com.ValidHelper.ToStr(_music.Music_SingerFourID);
            // A zero singer id means an empty slot, and no lookup is made for it.
            if (_music.Music_SingerID != 0)
            {
                SingerAccess singeraccess = new SingerAccess();
                var singerlist = singeraccess.GetSingerInfoById(Common.com.ValidHelper.ToStr(_music.Music_SingerID), ClientSettingHelper.Setting.DepotType);
                if (singerlist != null && singerlist.Count > 0)
                {
                    _media.SType1 = singerlist[0].Singer_TypeName;
                    // Singer jianpin and pinyin are filled only when IsNormal is off; the type
                    // name is filled in both modes.
                    if (!ClientSettingHelper.Setting.IsNormal)
                    {
                        _media.SJp1 = singerlist[0].Singer_JianPin;
                        _media.SPy1 = singerlist[0].Singer_PinYin;
                    }
                }
            }
            if (_music.Music_SingerTowID != 0)
            {
                SingerAccess singeraccess = new SingerAccess();
                var singerlist = singeraccess.GetSingerInfoById(Common.com.ValidHelper.ToStr(_music.Music_SingerTowID), ClientSettingHelper.Setting.DepotType);
                if (singerlist != null && singerlist.Count > 0)
                {
                    _media.SType2 = singerlist[0].Singer_TypeName;
                    if (!ClientSettingHelper.Setting.IsNormal)
                    {
                        _media.SJp2 = singerlist[0].Singer_JianPin;
                        _media.SPy2 = singerlist[0].Singer_PinYin;
                    }
                }
            }
            if (_music.Music_SingerThreeID != 0)
            {
                SingerAccess singeraccess = new SingerAccess();
                var singerlist = singeraccess.GetSingerInfoById(Common.com.ValidHelper.ToStr(_music.Music_SingerThreeID), ClientSettingHelper.Setting.DepotType);
                if (singerlist != null && singerlist.Count > 0)
                {
                    _media.SType3 = singerlist[0].Singer_TypeName;
                    if (!ClientSettingHelper.Setting.IsNormal)
                    {
                        _media.SJp3 = singerlist[0].Singer_JianPin;
                        _media.SPy3 = singerlist[0].Singer_PinYin;
                    }
                }
            }
            if (_music.Music_SingerFourID != 0)
            {
                SingerAccess singeraccess = new SingerAccess();
                var singerlist = singeraccess.GetSingerInfoById(Common.com.ValidHelper.ToStr(_music.Music_SingerFourID), ClientSettingHelper.Setting.DepotType);
                if (singerlist != null && singerlist.Count > 0)
                {
                    _media.SType4 = singerlist[0].Singer_TypeName;
                    if (!ClientSettingHelper.Setting.IsNormal)
                    {
                        _media.SJp4 = singerlist[0].Singer_JianPin;
                        _media.SPy4 = singerlist[0].Singer_PinYin;
                    }
                }
            }
            // The theme source follows the same mode switch as the catalogue path, but reads named
            // fields instead of positions.
            if (ClientSettingHelper.Setting.IsNormal)
            {
                //智能屏
                _media.Music_Theme1 = _music.Music_3d1;
                _media.Music_Theme2 = _music.Music_3d2;
            }
            else
            {
                _media.Music_Theme1 = _music.Music_Normal1;
                _media.Music_Theme2 = _music.Music_Normal2;
            }

            #region 另外单独使用表记录的资料信息
            _media.Media = new KaraokMedias();
            _media.Media.MediaNo = Common.com.ValidHelper.ToStr(_music.Music_No);
            _media.Media.GroupId = "1";
            // Uses version and number, e.g. version 3 and number 101 give E:\3\101.ts; dbtype 2
            // replaces this with a slash-separated path.
            _media.Media.MediaFilePath = "E:\\" + _music.Music_LastVersion + "\\" + _music.Music_No + ".ts";
            // For dbtype 2 the path becomes /video/disk-01/3/101.ts for the same example.
            if (DataBaseCommon.Int.dbtype == 2)
            {
                _media.Media.MediaFilePath = string.Format("/video/disk-01/{0}/{1}", Common.com.ValidHelper.ToStr(_music.Music_LastVersion), _music.Music_No + ".ts");
            }
            _media.Media.Lyric = _music.Music_Lyric;
            _media.Media.ManageID = "0";
            _media.Media.MediaId = "0";
            #endregion
            return _media;
        }
        #endregion

        /// <summary>
        /// 添加曲目信息至importtable中
        /// </summary>
        /// <param name="m">曲目信息实体类</param>
        private void AddMedias(KaraokImportMedia m)
        {
            try
            {
                // Only dbtype 1 fills importdt; the record and metadata rows below are queued for
                // every type.
                if (DataBaseCommon.Int.dbtype == 1)
                {
                    // Columns are filled by position 0–73, so the importmedias schema must have at
                    // least 74 columns in this order; a shorter schema throws, the catch logs it,
                    // and nothing for this song is queued.
                    DataRow row = importdt.NewRow();
                    row[0] = m.Music_Name;
                    row[1] = m.Media.MediaNo;
                    row[2] = m.Music_Language;
                    row[3] = m.SName1;
                    row[4] = m.SName2;
                    row[5] = m.SName3;
                    row[6] = m.SName4;
                    row[7] = m.Music_Theme1;
                    row[8] = m.Music_Theme2;
                    row[9] = DBNull.Value;
                    row[10] = m.Media.GroupId;
                    row[11] = m.Media.MediaFilePath;
                    row[12] = 1;
                    row[13] = m.Music_Format;
                    row[14] = m.Music_ZTrack;
                    row[15] = m.Music_YTrack;
                    row[16] = m.Music_VideoType;
                    row[17] = m.Music_AudioType;
                    row[18] = m.Music_VolumeVal;
                    row[19] = m.Music_JianPin;
                    row[20] = m.Music_LanguageType;
                    row[21] = m.Music_BiHua;
                    row[22] = m.Music_Stroke;
                    row[23] = m.Media.Lyric;
                    row[24] = m.Music_IsNew;
                    row[25] = 1;
                    row[26] = m.SType1;
                    row[27] = m.SType2;
                    row[28] = m.SType3;
                    row[29] = m.SType4;
                    row[30] = m.Music_Zwf;
                    row[31] = m.Music_Humming;
                    row[32] = m.Music_PinYin;
                    row[33] = m.SJp1;
                    row[34] = m.SJp2;
                    row[35] = m.SJp3;
                    row[36] = m.SJp4;
                    row[37] = m.SPy1;
                    row[38] = m.SPy2;
                    row[39] = m.SPy3;
                    row[40] = m.SPy4;
                    row[41] = 0;
                    row[42] = 0d;
                    row[43] = DBNull.Value;
                    row[44] = DBNull.Value;
                    row[45] = DBNull.Value;
                    row[46] = DBNull.Value;
                    row[47] = DBNull.Value;
                    row[48] = m.Media.MediaId;
                    row[49] = DBNull.Value;
                    row[50] = m.Media.ManageID;
                    row[51] = DBNull.Value;
                    row[52] = 1;
                    row[53] = 0;
                    row[54] = "No";
                    row[55] = DBNull.Value;
                    row[56] = DBNull.Value;
                    // Each type-id column stays DBNull unless its name is non-empty and found in
                    // dictType.
                    if (!string.IsNullOrEmpty(m.Music_Language))
                    {
                        if (dictType.ContainsKey(m.Music_Language))
                        {
                            row[56] = dictType[m.Music_Language];
                        }
                    }
                    row[57] = DBNull.Value;
                    row[58] = DBNull.Value;
                    row[59] = DBNull.Value;
                    row[60] = DBNull.Value;
                    row[61] = DBNull.Value;
                    row[62] = DBNull.Value;
                    row[63] = DBNull.Value;
                    if (!string.IsNullOrEmpty(m.Music_Theme1))
                    {
                        if (dictType.ContainsKey(m.Music_Theme1))
                        {
                            row[63] = dictType[m.Music_Theme1];
                        }
                    }
                    row[64] = DBNull.Value;
                    if (!string.IsNullOrEmpty(m.Music_Theme2))
                    {
                        if (dictType.ContainsKey(m.Music_Theme2))
                        {
                            row[64] = dictType[m.Music_Theme2];
                        }
                    }
                    row[65] = DBNull.Value;
                    row[66] = DBNull.Value;
                    if (!string.IsNullOrEmpty(m.Music_Format))
                    {
                        if (dictType.ContainsKey(m.Music_Format))
                        {
                            row[66] = dictType[m.Music_Format];
                        }
                    }
                    row[67] = DBNull.Value;
                    if (!string.IsNullOrEmpty(m.Music_AudioType))
                    {
                        if (dictType.ContainsKey(m.Music_AudioType))
                        {
                            row[67] = dictType[m.Music_AudioType];
                        }
                    }
                    row[68] = DBNull.Value;
                    // Stores the name length as text. A null name throws here, before the row is
                    // added, so the song is dropped entirely.
                    row[69] = m.Music_Name.Length.ToString();
                    row[70] = m.sid1;
                    row[71] = m.sid2;
                    row[72] = m.sid3;
                    row[73] = m.sid4;
                    importdt.Rows.Add(row);   
                }

                //加入记录表
                DataRow recordrow = recordDt.NewRow();
                // Column 0 is left at its default; the record keeps number, a literal "0", file
                // path and group.
                recordrow[1] = m.Music_No;
                recordrow[2] = "0";
                recordrow[3] = m.Media.MediaFilePath;
                recordrow[4] = m.Media.GroupId;
                // An existing record for the number is not queued again.
                if (!AllMusicRecord.ContainsKey(m.Music_No)) recordDt.Rows.Add(recordrow);

                //存放新的歌曲编号
                if (!AllMediasList.ContainsKey(m.Music_No)) AllMediasList[m.Music_No] = "";
                // A metadata row is queued for every added song, whether or not the song was
                // already known.
                InsertMeta(m.Music_No);
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudIISservices", new string[] { "添加记录出错", ex.Message });
            }
        }

        /// <summary>
        /// 检查媒体信息是否一致 不一致重新写入
        /// </summary>
        /// <param name="music_no"></param>
        private void InsertMeta(string music_no)
        {
            // Metadata rows use three columns: number, info text and a type flag fixed here to 2.
            var r = ImprotMediaMeta.NewRow();
            r[0] = music_no;
            r[2] = 2;
            //增量录音歌曲是否经过审核对格式无影响 后期如没有媒体资料的吹歌不需要导媒体资料
            if (MediaMetaDic.Keys.Contains(Common.com.ValidHelper.TryToInt(music_no, -1)))
            {
                // Numbers are parsed to int with -1 as fallback, so a non-numeric number falls
                // back to the empty info unless -1 is a key.
                var media_meta = MediaMetaDic[Common.com.ValidHelper.TryToInt(music_no, -1)];
                r[1] = media_meta.media_info;
            }
            else
            {
                // A song with no stored metadata gets an info object whose three fields are empty
                // strings.
                r[1] = "{\"Media_AudioType\":\"\",\"Media_VideoType\":\"\",\"Media_VideoRate\":\"\"}";
            }
            ImprotMediaMeta.Rows.Add(r);
        }

        /// <summary>
        /// Staging table for singers; its columns are added once from the ImportActors schema, and
        /// its rows are cleared after each import.
        /// </summary>
        private System.Data.DataTable improtSinger = new DataTable();
        /// <summary>
        /// 获取推送歌星资料信息
        /// </summary>
        public void PushAllSingID()
        {
            try
            {
                int storeid = ClientSettingHelper.Setting.DepotType;
                string music_fileurl = "";
                // Catalogue type 3 here; the same server call with other type values returns the
                // song, metadata and deletion lists.
                music_fileurl = _musicaccess.GetAllMusicFile(storeid, 3);
                Common.com.ClassLoger.Info("CloudIISServices", "获取歌星链接，进行数据解析", music_fileurl);
                var svrrows = _localaccess.Karaok_GetTableColumn("ImportActors");
                // Columns are added only on the first run; later runs reuse them.
                if (improtSinger.Columns.Count == 0)
                {
                    foreach (var field in svrrows)
                    {
                        improtSinger.Columns.Add(field.Name, field.FieldType);
                    }
                }
                string[] result = null;
                // One singer per line, with blank lines removed by the split.
                result = new MusicHelper().DownMusicFile(music_fileurl).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                Common.com.ClassLoger.Info("CloudIISServices", "数据解析完成,歌星总数：", Common.com.ValidHelper.ToStr(result.Length));
                if (result.Length == 0) return;
                foreach (string item in result)
                {
                    if (item.Length == 0) continue;
                    string[] sinfo = item.Split(new char[] { '|' });

                    // Only lines with exactly six fields are used. Fields 1, 0, 2 and 3 go to
                    // columns 1–4; fields 4 and 5 are not used.
                    if (sinfo.Length == 6)
                    {
                        DataRow row = improtSinger.NewRow();
                        row[1] = sinfo[1];
                        row[2] = sinfo[0];
                        row[3] = sinfo[2];
                        row[4] = sinfo[3];
                        improtSinger.Rows.Add(row);
                    }
                }
                // Imports the rows, then runs the named stored procedure over the staged singers.
                _localaccess.Karaok_ImportTable(improtSinger, svrrows, "ImportActors");
                _localaccess.Karaok_ImportSinger("Cloud_Sp_ImportedActors");
                improtSinger.Clear();
            }
            catch (System.Exception ex)
            {
                Common.com.ClassLoger.Error("CloudSetApp", "InsereSingerTable", ex);
                // Logs and then passes the exception to the caller; improtSinger is not cleared on
                // this path, so its rows remain for the next run.
                throw ex;
            }
        }
        #endregion

        #region 自然歌手数据写入

        /// <summary>
        /// Shared with the song path: InsertMeta queues rows here during GetInsereTable and
        /// AddMedias, and both this method and PushInserMusic import and clear them.
        /// </summary>
        public System.Data.DataTable ImprotMediaMeta = new DataTable();
        /// <summary>
        /// Rows InsertMeta queued earlier but not yet flushed are imported together with these and
        /// then cleared.
        /// </summary>
        public void PushMediaMeta()
        {
            try
            {
                int storeid = ClientSettingHelper.Setting.DepotType;
                // Catalogue type 4 returns the metadata list; a null or empty link ends the run
                // before any download.
                string music_fileurl = _musicaccess.GetAllMusicFile(storeid, 4);
                Common.com.ClassLoger.Info("CloudIISServices", "获取Media_meta链接，进行数据解析", music_fileurl);
                // An empty link means nothing is imported and the staging table is left untouched.
                if (Common.com.ValidHelper.IsNull(music_fileurl)) return;
                string[] result = null;
                result = new MusicHelper().DownMusicFile(music_fileurl).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                Common.com.ClassLoger.Info("CloudIISServices", "数据解析完成,MediaMeta总数：", Common.com.ValidHelper.ToStr(result.Length));
                if (result == null || result.Length == 0) return;
                var list_meta = _localaccess.Karaok_GetTableColumn("ImprotMediaMeta");
                if (list_meta != null && list_meta.Count > 0)
                {
                    // Columns are added once; a missing schema ends the run before any row is
                    // built.
                    if (ImprotMediaMeta.Columns.Count == 0)
                    {
                        foreach (var field in list_meta)
                        {
                            ImprotMediaMeta.Columns.Add(field.Name, field.FieldType);
                        }
                    }
                }
                else
                {
                    Common.com.ClassLoger.Info("CloudIISServices", new string[] { "PushMediaMeta", "未获取ImprotMediaMeta表结构" });
                    return;
                }
                //筛选已经加载过的曲目 产生变化后同步否则不执行查询
                List<int> loadedlist = new List<int>();
                // Local song numbers decide the type flag of each row.
                loadedlist = new IISAccess().GetLocalMediasNo();
                foreach (string item in result)
                {
                    if (item.Length == 0) continue;
                    string[] sinfo = item.Split(new char[] { '|' });
                    // Needs at least four fields; the number must parse to a non-zero int, so
                    // non-numeric or 0 entries are skipped.
                    if (sinfo.Length >= 4)
                    {
                        int m_no = Common.com.ValidHelper.TryToInt(sinfo[0], 0);
                        if (m_no != 0)
                        {
                            DataRow row = ImprotMediaMeta.NewRow();
                            row[0] = m_no;
                            // Braces are passed in as arguments because literal braces would
                            // otherwise be read as format items. "101|aac|25|h264" gives
                            // {"Media_AudioType":"aac","Media_VideoType":"h264","Media_VideoRate":"25"};
                            // note that field 3 is the video type and field 2 the rate.
                            row[1] = string.Format("{4}\"Media_AudioType\":\"{0}\",\"Media_VideoType\":\"{1}\",\"Media_VideoRate\":\"{2}\"{3}", sinfo[1], sinfo[3], sinfo[2], "}", "{");
                            int tgtype = 2;
                            // Songs already loaded locally are flagged 1; the rest keep 2, the
                            // same flag InsertMeta uses.
                            if (loadedlist.Contains(m_no))
                            {
                                tgtype = 1;
                            }
                            row[2] = tgtype;
                            ImprotMediaMeta.Rows.Add(row);
                        }
                    }
                }
                // Imports the staged rows and runs the same stored procedure that PushInserMusic
                // calls for metadata.
                _localaccess.Karaok_ImportTable(ImprotMediaMeta, list_meta, "ImprotMediameta");
                _localaccess.Karaok_ImportSinger("Cloud_sp_ImportMedaiMeta");
                // Cleared only on success; after an exception, rows stay queued and are imported
                // by the next flush.
                ImprotMediaMeta.Clear();
                loadedlist.Clear();
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudSetApp", "InsereSingerTable", ex);
            }
        }
        #endregion

        #endregion

        #region 删除点播节目

        /// <summary>
        /// 删除点播节目
        /// 获取客户端媒体资料中的云端编号当做库中编号
        /// 等到被删除歌曲做处理 然后客户端更新处理 数据一致
        /// 导入数据时 如果调度数据不一致 进行黑白表、媒体资料等判断
        /// </summary>
        public List<string> GetDelMusicList()
        {
            string path_local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library", "MediaDelList.txt");
            int storeid = ClientSettingHelper.Setting.DepotType;
            string[] result = null;
            {
                // The server link for catalogue type 5 replaces the local path set above, so the
                // list is always downloaded.
                path_local = _musicaccess.GetAllMusicFile(storeid, 5);

                // One song number per line; exceptions are not caught here and reach the caller.
                result = new MusicHelper().DownMusicFile(path_local).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (result == null || result.Length == 0) return new List<string>();
            }
            // An empty download gives an empty list and never null.
            return result.ToList();
        }
        #endregion

        #region 服务启动操作
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool StartService(string serviceName)
        {
            try
            {
                // A missing service returns false without trying to create it.
                if (ServiceIsExisted(serviceName))
                {
                    ServiceController m_Service = new ServiceController(serviceName);
                    // Running and start-pending services are left alone; any other state,
                    // including stopped or paused, gets a Start request.
                    if (m_Service.Status == ServiceControllerStatus.Running)
                    {
                    }
                    else if (m_Service.Status == ServiceControllerStatus.StartPending)
                    {
                    }
                    else
                    {
                        // Start only issues the request and does not wait, so true means the
                        // service exists and was asked to start or was already starting or
                        // running.
                        m_Service.Start();
                    }
                    // True is also returned when nothing was done because the service was already
                    // up.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", new string[] { "StartService", ex.Message });
                return false;
            }
        }

        /// <summary>
        /// 服务是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool ServiceIsExisted(string serviceName)
        {
            // Lists every installed service and compares the service name (not the display name)
            // with an exact, case-sensitive ==.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Returns at the first match; false if none of the listed services has the name.
                if (s.ServiceName == serviceName)
                    return true;
            }
            return false;
        }
        #endregion

        #region 定义公共变量
        //存放导入数据源
        public DataTable importdt = new DataTable();
        //定义一个字典存放类型名称和类型编号
        Dictionary<string, int> dictType = new Dictionary<string, int>();
        //保存表结构里的字段名称和属性
        private List<KaraokMediaField> listField = new List<KaraokMediaField>();
        /// <summary>
        /// Passed to the metadata import in PushInserMusic as the field list.
        /// </summary>
        private List<KaraokMediaField> metaFileld = new List<KaraokMediaField>();
        //存放歌曲的原始信息
        Dictionary<int, Media_meta> MediaMetaDic = new Dictionary<int, Media_meta>();
        /// <summary>
        /// Source of the server media dictionary that GetInsereTable uses for its known-number
        /// filter.
        /// </summary>
        private MediasAccess _mediasaccess = new MediasAccess();
        /// <summary>
        /// Keyed by song number; GetInsereTable replaces it, AddMedias adds each newly queued
        /// number, and PushInserMusic clears it.
        /// </summary>
        Dictionary<string, string> AllMediasList = new Dictionary<string, string>();
        Dictionary<string, string> AllBlackList = new Dictionary<string, string>();
        Dictionary<string, string> AllBlackSingerList = new Dictionary<string, string>();
        /// <summary>
        /// Numbers that already have a record row; AddMedias checks it so no duplicate record is
        /// queued.
        /// </summary>
        Dictionary<string, string> AllMusicRecord = new Dictionary<string, string>();
        //定义一个字典存放类型名称和类型编号
        Dictionary<string, int> Recordtype = new Dictionary<string, int>();

        //保存表结构里的字段名称和属性
        private List<KaraokMediaField> listrecord = new List<KaraokMediaField>();
        //存放导入数据源
        public DataTable recordDt = new DataTable();

        /// <summary>
        /// The date part is fixed when the single instance is built, so every later write and flush
        /// in this process uses that day's file name (cloud_pi_ followed by yyyyMMdd).
        /// </summary>
        private string cloud_pi_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library", "cloud_pi_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");

        /// <summary>
        /// Used by PushInserMusic to tell the other host which uploaded file to process.
        /// </summary>
        private LinuxMediaAccess _linuxmedia = new LinuxMediaAccess();

        #endregion

    }
}
