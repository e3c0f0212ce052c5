/*
 * Synchronises a local karaoke song library with a remote service: songs, singers, song metadata,
 * hand-added songs, deletions and replacement flags. Each sync method pulls data from MusicAccess,
 * either page by page or as a downloaded line-based text file, and writes it locally through
 * LocalAccess or other access classes. Most of these methods reset and update the shared progress
 * fields on SetViewModel.Instance and raise EventArgsComplete when they finish normally. For each
 * song, GetMusicOperation compares the server version with the local, download and record tables
 * to choose Add, Update, Null or DownLoad. SetViewModel.Instance.IsError is checked inside the
 * long loops so that an outside flag can stop work early, and LastSyncData keeps the resume
 * positions for songs and deletions.
 */
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ViewModes.AppSet;
using Cloud.ViewModes.ViewService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
namespace Cloud.ViewModes.AppSet
{
    /// <summary>
    /// 音乐同步帮助类
    /// </summary>
    public class MusicHelper : ViewModelBase
    {
        /// <summary>
        /// Remote service access used for song lists, authorisation codes, file addresses, invalid
        /// songs and replacement flags.
        /// </summary>
        private MusicAccess _musicAcc;
        private MusicSTBAccess _musicstb;
        /// <summary>
        /// Local database access shared by every sync method of this instance.
        /// </summary>
        private LocalAccess _localaccess = new LocalAccess();
        /// <summary>
        /// Staging table for singer rows. Its columns are built from the ImportActors table schema
        /// only once and kept across ActorsInit calls, while its rows are cleared after each
        /// import.
        /// </summary>
        private DataTable improtSinger = new DataTable();
        /// <summary>
        /// Authorisation code fetched in Init. Server_Insert matches each song's Music_auto list
        /// against it, so it stays empty until Init has set it.
        /// </summary>
        private string UserAuto = string.Empty;
        public MusicHelper()
        {
            _musicAcc = new MusicAccess();
            _musicstb = new MusicSTBAccess();
        }




        #region 歌曲操作
        /// <summary>
        /// 同步歌曲库
        /// </summary>
        public void Init()
        {
            // Resets the shared progress display. MaxNum 1 with Value 0 shows an empty bar until
            // the real total is known.
            SetViewModel.Instance.SetInfo = "正在初始化歌曲数据...";
            SetViewModel.Instance.Percent = "";
            SetViewModel.Instance.MaxNum = 1;
            SetViewModel.Instance.Value = 0;
            // These local lookups are loaded once and passed to every GetMusicOperation call in
            // this sync: local versions keyed by song number, downloaded songs, and the song
            // numbers held in the record table.
            Dictionary<int, SyncMediaDetails> dict = new Dictionary<int, SyncMediaDetails>();
            Dictionary<int, SyncMediaDetails> dl_dict = new Dictionary<int, SyncMediaDetails>();
            List<int> dt_record = new List<int>();
            string doncode = Utils.DogName;
            // A failure to read local state or the authorisation code is logged and rethrown, so
            // no song data is fetched without them.
            try
            {
                dict = _localaccess.Karaok_GetMediasVersion();
                dl_dict = _localaccess.Karaok_GetDownLoad();
                dt_record = _localaccess.Karaok_GetMusicRecord();
                UserAuto = _musicAcc.GetMusicAuthorize(doncode);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "MusicHelper.Init()" + ex.Message);
                throw ex;
            }
            List<AnsyMusic> list = null;
            // Starts at 2 only so that the page loop runs at least once; the first page's total
            // replaces it.
            int pageCount = 2;
            int depotType = ClientSettingHelper.Setting.DepotType;
            // Counts attempts of the file branch. It starts at 1 and each failure raises it.
            // Failures leave it at 2 and then 3, and both retry; the third failure makes it 4,
            // which ends Init.
            int RStyle = 1;
            int version = 0;
            // Normally runs once. It repeats only after a retry or after the jump to Toot when the
            // incremental backlog is too large.
            while (true)
            {
                try
                {
                    // A stored song position of zero or less means no resume point exists, so the
                    // whole catalogue comes as a file instead of in pages.
                    if (SetViewModel.Instance.LastSyncData[1] <= 0)
                    {
                        ClassLoger.Info("MusicHelper", "Init", "进行下载文件同步歌曲");
                        // A return of 0 from SupportDownMp3 selects file version 6 and any other
                        // value selects 11; the paged requests below pass the raw return value
                        // instead.
                        version = new OpenAccess().SupportDownMp3(doncode) == 0 ? 6 : 11;
                        string music_fileurl = _musicAcc.GetSyncMusicFile(depotType, ClientSettingHelper.Setting.STBID, version);
                        list = GetFile(music_fileurl);
                        if (list != null && list.Count > 0)
                        {
                            SetViewModel.Instance.MaxNum = list.Count;
                            SetViewModel.Instance.Value = 0;
                            if (list != null && list.Count > 0)
                            {
                                // Batch mode writes rows in bulk and sets LastSyncData[1] to the
                                // Unix time of the last written song, so the page loop below
                                // resumes after the file content.
                                Server_Insert(list, dict, dl_dict, dt_record, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RStyle++;
                    if (RStyle <= 3)
                    {
                        continue;
                    }
                    // All three attempts failed: the status text is set and Init returns without
                    // raising EventArgsComplete.
                    SetViewModel.Instance.SetInfo = "同步数据失败";
                    ClassLoger.Error("CloudSetApp", "批量同步数据失败！" + ex.Message);
                    return;
                }
                // Captured once, so every page in this pass asks for the same start position with
                // a growing page index, even though Server_Insert advances LastSyncData[1] as
                // songs are written.
                var startPos = SetViewModel.Instance.LastSyncData[1];
                for (int i = 1; i <= pageCount; i++)
                {
                    if (SetViewModel.Instance.IsError)
                    {
                        break;
                    }
                    try
                    {
                        if (i == 1)
                        {
                            // The download capability is fetched on the first page only and reused
                            // for the later pages.
                            version = new OpenAccess().SupportDownMp3(doncode);
                        }
                        int totalCount = 0;
                        int ktvStoreId = SetViewModel.Instance.Ktv.StoreId;
                        // Each page holds up to 100 songs, starting from the position that
                        // LastSyncData[1] held before the first page.
                        list = _musicAcc.GetSyncMusic(100, startPos, ClientSettingHelper.Setting.STBID, depotType, ktvStoreId, i,version, out totalCount);
                        if (i == 1 && totalCount > 0)
                        {
                            // Ceiling of totalCount / 100, plus one page. Example: 250 gives 2 + 1
                            // = 3, then + 1 = 4 pages; 300 gives 3 + 1 = 4 pages.
                            pageCount = ((totalCount % 100) > 0 ? (totalCount / 100 + 1) : (totalCount / 100)) + 1;
                            // More than 50 pages, which means more than 4900 songs (4901 gives 50
                            // + 1 = 51), is handled by a full file sync instead. The position is
                            // reset to 0 and the local sync data cleared, and the jump restarts
                            // the while loop, which then takes the file branch.
                            if (pageCount > 50)
                            {
                                ClassLoger.Info("MusicHelper", "Init", "同步数据过多，进行下载文件同步");
                                SetViewModel.Instance.LastSyncData[1] = 0;
                                _localaccess.ClearSyncMusic();
                                goto Toot;
                            }
                            SetViewModel.Instance.MaxNum = totalCount;
                            SetViewModel.Instance.Value = totalCount == 0 ? 1 : 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed page fetch is logged and rethrown, which ends Init without the
                        // completion event.
                        ClassLoger.Error("CloudSetApp", "MusicHelper.Init2()" + ex.Message);
                        throw ex;
                    }
                    try
                    {
                        if (list != null && list.Count > 0)
                        {
                            // Incremental mode writes each song individually and moves
                            // LastSyncData[1] forward after each one.
                            Server_Insert(list, dict, dl_dict, dt_record);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudSetApp", "MusicHelper.Init3()" + ex.Message);
                        throw ex;

                    }
                }
                // Leaves the while loop once every page is done; only the jump to Toot skips this
                // break.
                break;
            // Target of the jump above. Reaching it ends the current loop pass, and the while loop
            // runs again.
            Toot: ;

            }
            // Reached only through the break after a full page pass.
            ClassLoger.Info("MusicHelper", "Init", "同步歌曲完成");
            SetViewModel.Instance.SetInfo = "初始化歌曲数据完成";

            if (EventArgsComplete != null)
            {
                // The sender is a boxed true.
                EventArgsComplete.Invoke(true, new EventArgs());
            }
        }

        /// <summary>
        /// 同步歌星
        /// </summary>
        public void ActorsInit()
        {
            // Resets the shared progress display for singer sync.
            SetViewModel.Instance.SetInfo = "同步歌星信息...";
            SetViewModel.Instance.Percent = "";
            SetViewModel.Instance.MaxNum = 1;
            SetViewModel.Instance.Value = 0;
            try
            {
                int DepotType = ClientSettingHelper.Setting.DepotType;
                string music_fileUrl = "";
                // Gets the download address of the singer file for the current depot type.
                music_fileUrl = _musicAcc.GetAllMusicFile(DepotType, 3);
                ClassLoger.Info("MusicHelper", "MediaMetaInit", "开始同步歌星");
                // The columns of the local ImportActors table define both the staging table layout
                // and the import. If none come back, nothing is imported, but the completion
                // message and event still follow.
                List<KaraokMediaField> list = _localaccess.Karaok_GetTableColumn("ImportActors");
                if (list != null && list.Count() > 0)
                {
                    // Columns are added only on the first call, because improtSinger is a field
                    // that keeps its schema.
                    if (improtSinger.Columns.Count == 0)
                    {
                        foreach (KaraokMediaField column in list)
                        {
                            improtSinger.Columns.Add(column.Name, column.FieldType);
                        }
                    }
                    string[] rMusicFile = null;
                    // Splits the file into lines on CR and LF and drops empty entries, so CRLF
                    // line ends produce no blank lines.
                    rMusicFile = DownMusicFile(music_fileUrl).Split(new char[2]
                    {
                       '\r',
                        '\n'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    ClassLoger.Info("CloudIISServices", "数据解析完成,歌星总数：", ValidHelper.ToStr(rMusicFile.Length));
                    if (rMusicFile.Length == 0)
                    {
                        // An empty file returns without the completion message or event.
                        return;
                    }
                    foreach (string item_content in rMusicFile)
                    {
                        if (item_content.Length == 0)
                        {
                            continue;
                        }
                        string[] item = item_content.Split('|');
                        // Only lines with exactly six '|'-separated fields are used. Fields 0 to 3
                        // fill columns 1 to 4 with the first two swapped; column 0 is not set and
                        // fields 4 and 5 are ignored. Example: "a|b|c|d|e|f" gives columns 1 to 4
                        // = b, a, c, d.
                        if (item.Length == 6)
                        {
                            DataRow row = improtSinger.NewRow();
                            row[1] = item[1];
                            row[2] = item[0];
                            row[3] = item[2];
                            row[4] = item[3];
                            improtSinger.Rows.Add(row);
                        }
                    }
                    // The order matters: bulk import into ImportActors, run the stored procedure
                    // that merges the imported singers, then empty the staging table both in the
                    // database and in memory so the next run starts empty.
                    _localaccess.Karaok_ImportTable(improtSinger, list, "ImportActors");
                    _localaccess.Karaok_ImportSinger("Cloud_Sp_ImportedActors");
                    new RecoveryAccess().ClearTable("ImportActors");
                    improtSinger.Clear();
                    ClassLoger.Info("MusicHelper", "MediaMetaInit", "同步歌星结束");
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown; the completion event is not raised.
                ClassLoger.Error("CloudSetApp", "ActorsInit", ex);
                throw ex;
            }
            SetViewModel.Instance.SetInfo = "同步歌星信息完成";

            if (EventArgsComplete != null)
            {
                EventArgsComplete.Invoke(true, new EventArgs());
            }
        }



        /// <summary>
        /// 同步歌曲属性
        /// </summary>
        public void MediaMetaInit()
        {
            SetViewModel.Instance.SetInfo = "同步歌曲属性...";
            SetViewModel.Instance.Percent = "";
            SetViewModel.Instance.MaxNum = 1;
            SetViewModel.Instance.Value = 0;
            try
            {
                ClassLoger.Info("MusicHelper", "MediaMetaInit", "同步歌曲属性");
                // All metadata work is done by PushMediaMeta; a failure is logged and rethrown
                // without the completion event.
                LibraryRefViewModel.Ins.PushMediaMeta();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "MediaMetaInit", ex);
                throw ex;
            }
            SetViewModel.Instance.SetInfo = "同步歌曲属性完成";

            if (EventArgsComplete != null)
            {
                EventArgsComplete.Invoke(true, new EventArgs());
            }
        }

        /// <summary>
        /// Marks the songs the server reports as invalid, fetched 500 numbers per page, by calling
        /// UpdateMusicState for each one with a 50 ms pause. It touches no progress fields and
        /// raises no event. A page that fails is logged and the next page is still tried.
        /// </summary>
        public void GetSyncInvalidMusic()
        {
            // Starts at 1 so the first page runs; the first page's total replaces it.
            int pageCount = 1;
            for (int i = 1; i <= pageCount; i++)
            {
                try
                {
                    int totalCount = 0;
                    List<int> musicNoS = _musicAcc.GetSyncInvalidMusic(i, 500, ClientSettingHelper.Setting.DepotType, SetViewModel.Instance.Ktv.StoreId, out totalCount);
                    if (i == 1 && totalCount > 0)
                    {
                        // Ceiling of totalCount / 500, plus one page. Example: 1200 gives 2 + 1 =
                        // 3, then + 1 = 4 pages.
                        pageCount = ((totalCount % 500) > 0 ? ((totalCount / 500) + 1) : (totalCount / 500)) + 1;
                    }
                    if (musicNoS != null && musicNoS.Count > 0)
                    {
                        foreach (int item in musicNoS)
                        {
                            _musicAcc.UpdateMusicState(item);
                            Thread.Sleep(50);
                        }

                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudSetApp", "MusicHelper.Init2()" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 同步补录歌曲
        /// </summary>
        public void SyncHeadAdd()
        {
            SetViewModel.Instance.SetInfo = "正在初始化本地歌曲数据...";
            SetViewModel.Instance.Percent = "";
            SetViewModel.Instance.MaxNum = 1;
            SetViewModel.Instance.Value = 0;
            // A separate LocalAccess reads and updates the hand-added song table, while
            // _localaccess supplies the main library lookups.
            LocalAccess local = new LocalAccess();
            Dictionary<int, SyncMediaDetails> dict = new Dictionary<int, SyncMediaDetails>();
            Dictionary<int, SyncMediaDetails> local_dict = new Dictionary<int, SyncMediaDetails>();
            Dictionary<int, SyncMediaDetails> dl_dict = new Dictionary<int, SyncMediaDetails>();
            List<int> dt_record = new List<int>();

            try
            {
                // dict holds the hand-added songs with their stored version and operation;
                // local_dict holds the main library versions used for comparison.
                dict = local.Karaok_GetHandMediasVersion();
                local_dict = _localaccess.Karaok_GetMediasVersion();
                dl_dict = _localaccess.Karaok_GetDownLoad();
                dt_record = _localaccess.Karaok_GetMusicRecord();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "MusicHelper.SyncHeadAdd()" + ex.Message);
                // If the lookups fail, the method returns without raising the completion event.
                return;
            }
            try
            {
                #region 逐条操作 及同步补录

                if (dict != null)
                {
                    SetViewModel.Instance.MaxNum = dict.Count;
                    foreach (int key in dict.Keys)
                    {

                        SyncMediaDetails sm = dict[key];
                        // Builds a minimal AnsyMusic from the hand-added entry so
                        // GetMusicOperation can compare its version against the main library,
                        // download and record tables.
                        AnsyMusic music = new AnsyMusic()
                        {
                            Music_No = ValidHelper.TryToInt(key, -1),
                            Music_LastVersion = ValidHelper.ToStr(sm.Music_Version),
                            Music_IsReplace = sm.Music_IsReplace
                        };
                        int music_operation = GetMusicOperation(local_dict, dl_dict, music, dt_record);
                        // Writes only when the stored operation differs from the recomputed one,
                        // with a 50 ms pause after each write.
                        if (sm.Operation != music_operation)
                        {
                            local.Karaok_UpdateMusicOpeating(sm.Music_No, music_operation);
                            Thread.Sleep(50);
                        }
                        // Progress advances once for every hand-added song, whether it changed or
                        // not.
                        SetViewModel.Instance.PercentProccess(1);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors inside the loop are only logged, so the completion event below is still
                // raised.
                ClassLoger.Error("CloudSetApp", "musichelper.syncheadadd()", ex.Message);
            }
            if (EventArgsComplete != null)
            {
                // The sender is a boxed false.
                EventArgsComplete.Invoke(false, new EventArgs());
            }
        }
        /// <summary>
        /// 同步删歌
        /// </summary>
        public void AddDeleteMedia()
        {
            int totalCount;
            SetViewModel.Instance.SetInfo = "正在初始化删除歌曲数据...";
            SetViewModel.Instance.Percent = "";
            SetViewModel.Instance.MaxNum = 1;
            SetViewModel.Instance.Value = 0;
            List<DeleteMusic> list = new List<DeleteMusic>();

            try
            {
                // pageCount starts at 2 only so the loop runs; pages hold 500 deletions.
                int pageCount = 2;
                int pageIndex = 1;
                int pageSize = 500;

                for (; pageIndex <= pageCount; pageIndex++)
                {
                    if (SetViewModel.Instance.IsError)
                    {
                        break;
                    }
                    try
                    {
                        // Every page starts from the stored deletion position LastSyncData[3];
                        // only the page index changes.
                        list = _musicAcc.GetDeleteMusic(SetViewModel.Instance.LastSyncData[3], pageSize, pageIndex, SetViewModel.Instance.Ktv.StoreId, out totalCount);
                        if (pageIndex == 1 && totalCount > 0)
                        {
                            SetViewModel.Instance.MaxNum = totalCount;
                            // Ceiling of totalCount / pageSize with no extra page. Example: 1200
                            // gives 3 pages and 1000 gives 2.
                            if (totalCount % pageSize != 0)
                            {
                                pageCount = (totalCount / pageSize) + 1;
                            }
                            else
                            {
                                pageCount = (totalCount / pageSize);
                            }
                        }
                        if (list != null && list.Count > 0)
                        {
                            DeleteMediaAccess dmAcc = new DeleteMediaAccess();
                            foreach (DeleteMusic item in list)
                            {
                                // IsError stops the current page, and the check at the top of the
                                // outer loop stops the remaining pages.
                                if (SetViewModel.Instance.IsError)
                                {
                                    break;
                                }
                                dmAcc.SyncDeleteMusic(item);
                                // A 50 ms pause follows each deletion, and progress advances by
                                // one.
                                Thread.Sleep(50);
                                SetViewModel.Instance.PercentProccess(1);
                            }
                        }
                        else if (pageIndex == 1)
                        {
                            // An empty first page advances progress once, so the bar (MaxNum 1)
                            // shows as complete.
                            SetViewModel.Instance.PercentProccess(1);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudSetApp", "MusicHelper.AddDeleteMedia()" + ex.Message);
                        // Rethrown to the outer catch, which only logs it, so a failed page skips
                        // the completion event.
                        throw ex;
                    }
                }
                if (EventArgsComplete != null)
                {
                    // Raised with a boxed false, also when IsError ended the loop early.
                    EventArgsComplete(false, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "MusicHelper.AddDeleteMedia()" + ex.Message);
            }
        }

        /// <summary>
        ///  同步替换歌曲
        /// </summary>

        public void SyncReplace()
        {
            try
            {
                // Downloads the replacement list. No progress reset happens here, but
                // DownMusicFile still rewrites MaxNum, Value and Percent.
                string music_fileUrl = _musicAcc.GetAllMusicFile(0, 15);
                string[] rMusicFile = null;
                rMusicFile = DownMusicFile(music_fileUrl).Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty list leaves every existing replace flag untouched.
                if (rMusicFile == null || rMusicFile.Count() == 0)
                {
                    return;
                }

                // All replace flags are cleared before the listed songs are flagged, so songs
                // missing from the new list end up unflagged. The operations are then recomputed.
                _musicAcc.UpdateAllMusicReplace();
                foreach (string item in rMusicFile)
                {
                    // Only entries exactly seven characters long are passed to UpdateMusicReplace;
                    // other lines are ignored.
                    if (item != null && item.Length == 7)
                    {
                        _musicAcc.UpdateMusicReplace(item);
                    }
                }
                _musicAcc.UpdateAllMusicOperation();
            }
            catch (Exception ex) { ClassLoger.Error("MusicHelper", "SyncReplace", ex.Message); }
        }

        /// <summary>
        /// 获取json文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string DownMusicFile(string url)
        {
            string agent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1;DrateZo; 90last)  AppleWebKit/537.36 (KHTML, like Gecko) Chrome/37.0.2062.120 Safari/537.36";
            string mm = string.Empty;
            try
            {
                HttpWebRequest myRequestc = (HttpWebRequest)WebRequest.Create(new Uri(url));
                myRequestc.Method = "GET";
                myRequestc.UserAgent = agent;
                // The timeout is 600 × 1000 ms, which is 10 minutes.
                myRequestc.Timeout = 600 * 1000;
                HttpWebResponse myResponsec = (HttpWebResponse)myRequestc.GetResponse();

                // The Content-Length header is the denominator for the progress values below.
                long sumLength = myResponsec.ContentLength;
                // Progress is shown in percent: MaxNum 100, with Value running from 0 to 100.
                SetViewModel.Instance.MaxNum = 100;
                long received = 0;
                byte[] btArr;
                using (MemoryStream mStream = new MemoryStream())
                {
                    Stream resStream = myResponsec.GetResponseStream();
                    // Reads in 200 KB chunks (204800 bytes).
                    byte[] buffer = new byte[1024 * 200];

                    int readLen = resStream.Read(buffer, 0, buffer.Length);

                    while (readLen > 0)
                    {
                        // IsError stops the download, but the bytes received so far are still
                        // decoded and returned.
                        if (SetViewModel.Instance.IsError)
                        {
                            break;
                        }
                        mStream.Write(buffer, 0, readLen);
                        received += readLen;
                        // Example: 51200 of 204800 bytes gives Value 25 and Percent "25%".
                        SetViewModel.Instance.Value = ValidHelper.TryToInt(received * 100 / sumLength, -1);
                        SetViewModel.Instance.Percent = ((double)received * 100 / sumLength).ToString("#.##") + "%";
                        readLen = resStream.Read(buffer, 0, buffer.Length);
                        Console.WriteLine(SetViewModel.Instance.Value);
                    }
                    btArr = mStream.ToArray();

                    // Content of three bytes or fewer cannot hold a BOM followed by text, so it is
                    // decoded as it is.
                    if (btArr.Length <= 3)
                    {
                        mm = Encoding.UTF8.GetString(btArr);
                    }
                    else
                    {
                        byte[] UTF8_HEAD = new byte[] { 0xEF, 0xBB, 0xBF };
                        // Strips a leading UTF-8 BOM (EF BB BF) so the first line does not begin
                        // with U+FEFF, which would otherwise become part of its first field.
                        if (btArr[0] == UTF8_HEAD[0] && btArr[1] == UTF8_HEAD[1] && btArr[2] == UTF8_HEAD[2])
                        {
                            mm = (new UTF8Encoding(false)).GetString(btArr, 3, btArr.Length - 3);

                        }
                        else
                        {
                            mm = Encoding.UTF8.GetString(btArr);
                        }
                    }
                    resStream.Close();
                    resStream.Dispose();
                    mStream.Close();
                    mStream.Dispose();
                }
                return mm;
            }
            catch (Exception ex)
            {

                // Rethrown; callers log it with their own context.
                throw ex;
            }
        }

        /// <summary>
        /// 获取歌曲列表
        /// </summary>
        /// <param name="music_fileurl"></param>
        /// <returns></returns>
        private List<AnsyMusic> GetFile(string music_fileurl)
        {
            List<AnsyMusic> list = new List<AnsyMusic>();
            try
            {
                SetViewModel.Instance.SetInfo = "正在下载资源文件...";
                SetViewModel.Instance.Percent = "";
                // Downloaded and split into non-empty lines in the same way as the other
                // line-based files.
                string[] rMusicFile = DownMusicFile(music_fileurl).Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                SetViewModel.Instance.SetInfo = "正在初始化歌曲数据...";

                string musicSource = string.Empty;
                string doncode = Utils.DogName;
                // The authorisation code is fetched again. A song line is kept only when field 18
                // is "0" or a comma list containing this code.
                musicSource = _musicAcc.GetMusicAuthorize(doncode);
               
                foreach (string item_content in rMusicFile)
                {
                    if (SetViewModel.Instance.IsError)
                    {
                        break;
                    }
                    if (item_content.Length == 0)
                    {
                        continue;
                    }
                    string[] item = item_content.Split('|');
                    // At least 19 fields are required. Fields 0 to 17 fill the song in order and
                    // field 18 is the authorisation list; shorter lines are dropped.
                    if (item.Length > 18)
                    {
                        string auto_usercode = item[18];
                        if (auto_usercode == "0" || auto_usercode.Split(',').Contains(musicSource))
                        {
                            // Unparsable numbers fall back to 0 for the id and to -1 for the
                            // download count, song number and Unix time.
                            AnsyMusic music = new AnsyMusic()
                            {
                                Music_Id = ValidHelper.TryToInt(item[0], 0),
                                Music_3d1 = item[1],
                                Music_3d2 = item[2],
                                Music_DownLoadCount = ValidHelper.TryToInt(item[3], -1),
                                Music_IsHD = ValidHelper.TryToBoolean(item[4]),
                                Music_IsNew = ValidHelper.TryToBoolean(item[5]),
                                Music_IsOften = ValidHelper.TryToBoolean(item[6]),
                                Music_IsReplace = ValidHelper.TryToBoolean(item[7]),
                                Music_LastVersion = item[8],
                                Music_Lname = item[9],
                                Music_No = ValidHelper.TryToInt(item[10], -1),
                                Music_Normal1 = item[11],
                                Music_Normal2 = item[12],
                                Music_State = ValidHelper.TryToBoolean(item[13]),
                                Music_Unixtime = ValidHelper.TryToLong(item[14], -1),
                                Music_LastVersionDate = item[15].ToString(),
                                Music_Name = item[16],
                                Music_Singer = item[17],
                            };
                            list.Add(music);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudSetApp", "MusicHelper——>GetFile", ex);
                // Logged and rethrown, so Init's file-branch catch counts it as a failed attempt.
                throw ex;
            }

            return list;
        }


        /// <summary>
        /// 保存歌曲列表
        /// </summary>
        private void Server_Insert(List<AnsyMusic> list, Dictionary<int, SyncMediaDetails> dict, Dictionary<int, SyncMediaDetails> dl_dict, List<int> dt_record, bool isbatch = false)
        {
            // Starts at 1 and is incremented before each row is buffered, so it passes 10000 after
            // the 10000th row and triggers a flush.
            int i = 1;
            DataTable dt = new DataTable();
            // The schema is built only in batch mode and matches the columns written to
            // Cloud_MusicInfo in bulk.
            if (isbatch)
            {
                dt.Columns.Add("Music_ID", typeof(System.Int32));
                dt.Columns.Add("Music_No", typeof(System.Int32));
                dt.Columns.Add("Music_Name", typeof(System.String));
                dt.Columns.Add("Music_Singer", typeof(System.String));
                dt.Columns.Add("Music_3D1", typeof(System.String));
                dt.Columns.Add("Music_3D2", typeof(System.String));
                dt.Columns.Add("Music_DownLoadCount", typeof(System.Int32));
                dt.Columns.Add("Music_IsHD", typeof(System.Boolean));
                dt.Columns.Add("Music_IsNew", typeof(System.Boolean));
                dt.Columns.Add("Music_IsOften", typeof(System.Boolean));
                dt.Columns.Add("Music_IsReplace", typeof(System.Boolean));
                dt.Columns.Add("Music_State", typeof(System.Boolean));
                dt.Columns.Add("Music_LastVersion", typeof(System.String));
                dt.Columns.Add("Music_Lname", typeof(System.String));
                dt.Columns.Add("Music_Normal1", typeof(System.String));
                dt.Columns.Add("Music_Normal2", typeof(System.String));
                dt.Columns.Add("Music_Operation", typeof(System.Int32));
                dt.Columns.Add("Music_LastVersionDate", typeof(System.DateTime));
                dt.Columns.Add("Music_UnixTime", typeof(System.Int64));
            }

            // Keeps the last buffered song so the final flush can store its Unix time as the
            // resume position.
            AnsyMusic lastmusic = null;
            foreach (AnsyMusic item in list)
            {
                if (SetViewModel.Instance.IsError)
                {
                    break;
                }
                // A song is kept when it has no authorisation list, when the list is "0", or when
                // the comma list contains UserAuto. Example: "12,34" is kept when UserAuto is
                // "34".
                if (item.Music_auto == null || item.Music_auto == "0" || item.Music_auto.Split(',').Contains(UserAuto))
                {
                    int operation = GetMusicOperation(dict, dl_dict, item, dt_record);
                    if (isbatch)
                    {
                        i++;
                        DataRow dr = dt.NewRow();
                        // The lowercase "music_id" still resolves to Music_ID, because DataRow
                        // name lookup falls back to a case-insensitive match.
                        dr["music_id"] = item.Music_Id;
                        dr["Music_No"] = item.Music_No;
                        dr["Music_Name"] = item.Music_Name;
                        dr["Music_3D1"] = item.Music_3d1;
                        dr["Music_3D2"] = item.Music_3d2;
                        dr["Music_DownLoadCount"] = item.Music_DownLoadCount;
                        dr["Music_IsHD"] = item.Music_IsHD;
                        dr["Music_IsNew"] = item.Music_IsNew;
                        dr["Music_IsOften"] = item.Music_IsOften;
                        dr["Music_IsReplace"] = item.Music_IsReplace;
                        dr["Music_State"] = item.Music_State;
                        dr["Music_LastVersion"] = item.Music_LastVersion;
                        dr["Music_Lname"] = item.Music_Lname;
                        dr["Music_Normal1"] = item.Music_Normal1;
                        dr["Music_Normal2"] = item.Music_Normal2;
                        dr["Music_Operation"] = operation;
                        dr["Music_LastVersionDate"] = item.Music_LastVersionDate;
                        dr["Music_Singer"] = item.Music_Singer;
                        dr["Music_UnixTime"] = item.Music_Unixtime;
                        dt.Rows.Add(dr);
                        lastmusic = item;
                        // Flushes each 10000 rows, reports them as progress, and stores the
                        // current song's Unix time as the resume position before the buffer and
                        // counter are reset.
                        if (i > 10000)
                        {
                            try
                            {
                                ClassLoger.Info("Server_Insert", "开始同步一万条数据");
                                _localaccess.SyncMusic(dt, "Cloud_MusicInfo");
                                Thread.Sleep(50);
                                SetViewModel.Instance.PercentProccess(dt.Rows.Count);
                                SetViewModel.Instance.LastSyncData[1] = Convert.ToInt32(item.Music_Unixtime);
                                dt.Clear();
                                i = 1;
                                ClassLoger.Info("Server_Insert", "完成同步一万条数据");
                            }
                            catch (Exception ex)
                            {

                                // A failed flush is only logged, and the loop goes on buffering.
                                ClassLoger.Error("Server_Insert", "同步一万条数据", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Incremental path: one write per song. A failure propagates to Init,
                            // which logs and rethrows it.
                            _localaccess.SyncMusic(item, operation);
                            SetViewModel.Instance.LastSyncData[1] = Convert.ToInt32(item.Music_Unixtime);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        SetViewModel.Instance.PercentProccess(1);
                    }
                }
            }

            // Flushes the last partial batch, which holds fewer than 10000 rows.
            if (isbatch && dt.Rows.Count > 0)
            {
                try
                {
                    _localaccess.SyncMusic(dt, "Cloud_MusicInfo");
                    SetViewModel.Instance.PercentProccess(dt.Rows.Count);
                    SetViewModel.Instance.LastSyncData[1] = Convert.ToInt32(lastmusic.Music_Unixtime);
                    dt.Clear();

                }
                catch (Exception ex)
                {

                    ClassLoger.Error("Server_Insert", "同步一万条数据", ex.Message);
                }
            }
        }

        /// <summary>
        /// 获取歌曲信息
        /// </summary>
        /// <param name="dict">版本号</param>
        /// <param name="music">服务器歌曲信息</param>
        /// <param name="dt_record">操作记录</param>
        /// <returns></returns>
        private int GetMusicOperation(Dictionary<int, SyncMediaDetails> dict, Dictionary<int, SyncMediaDetails> dl_dict, AnsyMusic music, List<int> dt_record)
        {
            // The default is Add, so a song unknown locally, or listed in dt_record, is added
            // unless the download rule below applies.
            int operation = Operation.Add.AsInt();//添加
            // Version comparison happens only for songs already in the local table and not in the
            // record list.
            if (dict.Keys.Contains(music.Music_No) && !dt_record.Contains(music.Music_No))
            {
                SyncMediaDetails lc_music = dict[music.Music_No];
                // The server version is parsed as a float; a non-numeric value throws.
                float lc_lastVersion = float.Parse(music.Music_LastVersion);
                // Example: server version "3", LocalVersion 2, Music_Version 0 and Music_IsReplace
                // true fall through to Update. With LocalVersion 3 the result would be Null.
                if (lc_lastVersion <= lc_music.LocalVersion)
                {
                    operation = Operation.Null.AsInt();
                }
                else if (lc_music.Music_Version > 0 && lc_lastVersion <= lc_music.Music_Version)
                {
                    operation = Operation.Null.AsInt();
                }
                else if (music.Music_IsReplace)
                {
                    operation = Operation.Update.AsInt();
                }
                else
                {
                    operation = Operation.Null.AsInt();
                }

            }
            // This check runs last and overrides the earlier result. If the server version equals
            // the downloaded version and the file exists, the operation is DownLoad.
            if (dl_dict.Keys.Contains(music.Music_No))
            {
                SyncMediaDetails dlmusic = dl_dict[music.Music_No];
                // The path is DownLoadPath joined directly with the song number, with no separator
                // added between them.
                if (float.Parse(music.Music_LastVersion) == dlmusic.Music_Version && File.Exists(ClientSettingHelper.Setting.DownLoadPath + dlmusic.Music_No))
                {
                    operation = Operation.DownLoad.AsInt();
                }
            }
            return operation;
        }
        #endregion

        #region 事件
        /// <summary>
        /// Raised with a boxed true by Init, ActorsInit and MediaMetaInit, and with a boxed false
        /// by SyncHeadAdd and AddDeleteMedia.
        /// </summary>
        public event EventHandler EventArgsComplete;

        #endregion
    }
}
