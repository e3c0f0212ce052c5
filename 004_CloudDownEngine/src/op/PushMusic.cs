/*
 * Downloads pushed songs in the background, one at a time. MusicnoListDown, the loop that start
 * runs, wakes hourly and walks the last 15 days of push lists from today backwards. For each day
 * not yet finished it merges any locally pushed songs with the server's list, skips songs already
 * on disk or on a file server, and starts each remaining download. It then waits in DownSleep
 * until DownComplete or DownFailed, called when the download ends, sets one of the static flags. A
 * day counts as finished, and is added to KtvManage.Ins.incer_down, only when every song on its
 * list is accounted for, so partial days are retried on later passes.
 */
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.DownEngine.DownManage;
using Cloud.FileTransmit.DownManage;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
/// <summary>
/// 推送下载歌曲
/// </summary>
namespace Cloud.DownEngine.op
{
    /// <summary>
    /// Implements IWork; start runs only MusicnoListDown, and stop ends both loops and DownSleep
    /// through IsWork.
    /// </summary>
    public class PushMusic : IWork
    {
        /// <summary>
        /// Checked by every loop and wait in this class, so stop takes effect within about a
        /// second.
        /// </summary>
        private bool IsWork = true;
        private IISAccess _iisaccess = new IISAccess();
        private MusicAccess _musicaccess = new MusicAccess();
        private MediasAccess _mediaaccess = new MediasAccess();
        /// <summary>
        /// MusicListDown appends each fetched batch here, so the list keeps growing across days.
        /// </summary>
        private List<string> PushDownList = new List<string>();
        /// <summary>
        /// Set to true by MusicListDown once a non-empty batch has been appended.
        /// </summary>
        private bool IsMusicAdd;
        /// <summary>
        /// Set by DownComplete, and consumed after DownSleep. It is static, so every
        /// instance shares it.
        /// </summary>
        private static bool _downcomplete;
        /// <summary>
        /// Set by DownFailed and cleared before each new download; like _downcomplete it is static
        /// and ends DownSleep.
        /// </summary>
        private static bool _downfailed;
        /// <summary>
        /// Backing field for Ins; the same object is returned after the first access.
        /// </summary>
        private static PushMusic _ins;
        public static PushMusic Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new PushMusic();
                }
                return PushMusic._ins;
            }
        }
        /// <summary>
        /// 开启工作
        /// </summary>
        public void start()
        {
            // Returns at once; the work runs on a pool thread until IsWork is false.
            ThreadPool.QueueUserWorkItem(this.MusicnoListDown);
        }
        public void stop()
        {
            IsWork = false;
        }
        /// <summary>
        /// 监测下载操作
        /// </summary>
        /// <param name="obj"></param>
        public void MusicListDown(object obj)
        {
            // index counts one-second ticks toward 86400; starting at 86340 makes the first check
            // run about 60 seconds after the loop begins, and later checks run daily.
            int index = 86340;
            while (IsWork)
            {
                Thread.Sleep(1000);
                index++;
                if (index >= 86400)
                {
                    index = 0;
                    if (SettingCheck.Ins.IsStop || ServerDisk.Ins.File_Dict == null)
                    {
                        // Setting index to 82800 brings the next check 3600 seconds later instead
                        // of a full day.
                        index = 60 * 60 * 23;
                    }
                    else if (!SettingCheck.Ins.CheckMainSpace())
                    {
                        index = 60 * 60 * 23;
                        ClassLoger.Info("DownEngine", new string[]
						{
							"PushMusicDonw:MusicListDown",
							"主组空间不足，不支持推送下载"
						});
                    }
                    else if (Global.Instance.StoreId > 0)
                    {
                        // A batch is fetched only when there is a store id, MealType is 0 and
                        // Wpayment is not 0; in every other case the loop waits a full day.
                        if (Global.Instance.MealType == 0)
                        {
                            if (Global.Instance.Wpayment != 0)
                            {
                                try
                                {
                                    string Dogname = Common.com.Utils.DogName;
                                    List<string> list = _iisaccess.PushDownMusicList(Global.Instance.StoreId, Dogname);
                                    if (list != null && list.Count > 0)
                                    {
                                        ClassLoger.Info("CloudEngine", new string[]
										{
											"PushMusicDown:MusicList()",
											"推送下载功能运行，本次下载歌曲数目" + list.Count
										});
                                        IsMusicAdd = true;
                                        if (PushDownList == null)
                                        {
                                            PushDownList = new List<string>();
                                        }
                                        PushDownList.AddRange(list);
                                    }
                                }
                                catch (Exception er)
                                {
                                    ClassLoger.DEBUG("CloudEngine", new string[]
									{
										"PushMusic:MusicListDown()",
										er.Message
									});
                                }
                            }
                        }
                    }
                }
            }
        }
        public void MusicnoListDown(object obj)
        {
            // Starting at 3300 of a 3600-tick cycle makes the first pass run about 300 seconds
            // after start; later passes come hourly unless index is moved below.
            int index = 3300;
            int sleepSecond = 3600;
            while (IsWork)
            {
                Thread.Sleep(1000);
                index++;
                if (index >= sleepSecond)
                {
                    index = 0;
                    if (ServerDisk.Ins.File_Dict == null || Global.Instance.StoreId <= 0 || ServerDisk.Ins.File_Dict.Count == 0 || Global.Instance.Wpayment == 0)
                    {
                        // Missing servers, store id or payment: index 3590 makes the loop check
                        // again after 10 seconds.
                        index = 3590;
                    }
                    else if (SettingCheck.Ins.IsDownStop)
                    {
                        // Outside download time the loop only logs and waits the full hour.
                        ClassLoger.DEBUG("DownEngine", new string[]
						{
							"PushMusicDonw:MusicListDown",
							"当前不是下载时间"
						});
                    }
                    else if (!SettingCheck.Ins.CheckMainSpace())
                    {
                        // Low space on the main group: index 3000 brings the next check after 600
                        // seconds.
                        index = 3000;
                        ClassLoger.Info("DownEngine", new string[]
						{
							"PushMusicDonw:MusicListDown",
							"主组空间不足，不支持推送下载"
						});
                    }
                    else
                    {
                        string Dogname = Common.com.Utils.DogName;
                        try
                        {
                            if (KtvManage.Ins.allowdown)
                            {
                                if (Global.Instance.MealType == 0)
                                {
                                    bool dayChanged = true;
                                    // The whole 15-day scan restarts whenever the calendar day
                                    // changes during it, so date offsets are always counted from
                                    // the current day.
                                    while (dayChanged)
                                    {
                                        dayChanged = false;
                                        int SystemDate = DateTime.Now.Day;
                                        // i = 0 is today and i = 14 is fourteen days ago; the scan
                                        // stops early if MealType changes, downloading is no
                                        // longer allowed or the work is stopped.
                                        for (int i = 0; i < 15; i++)
                                        {
                                            if (Global.Instance.MealType != 0 || !KtvManage.Ins.allowdown||!IsWork)
                                            {
                                                break;
                                            }
                                            DateTime date = DateTime.Now;
                                            if (date.Day != SystemDate)
                                            {
                                                dayChanged = true;
                                                break;
                                            }
                                            date = DateTime.Now;
                                            // With today as the 20th and i = 3, downdate is the
                                            // 17th of the same month, formatted "yyyy-MM-dd".
                                            date = date.AddDays((double)(-(double)i));
                                            string downdate = date.ToString("yyyy-MM-dd");
                                            List<string> pushlist = new List<string>();
                                            date = DateTime.Now;
                                            // date here is the current time, not the shifted day,
                                            // so this only confirms the day has not rolled over.
                                            // GetLocalPushMusic returns songs at most once per
                                            // day, so local songs join the first unfinished date
                                            // of the scan.
                                            if (date.Day == SystemDate && !KtvManage.Ins.incer_down.Contains(downdate))
                                            {
                                                pushlist = this.GetLocalPushMusic() ?? new List<string>();
                                            }
                                            if (!KtvManage.Ins.incer_down.Contains(downdate))
                                            {
                                                // Days already in incer_down are skipped entirely,
                                                // so a finished day is never fetched again.
                                                List<string> list2 = this._iisaccess.PushDownMusicNoList(ClientSettingHelper.Setting.DepotType, Dogname, downdate);
                                                pushlist.AddRange(list2);
                                                if (pushlist != null && pushlist.Count<string>() > 0)
                                                {
                                                    int downcount = 0;
                                                    ClassLoger.Info("DownEngine", new string[]
													{
														"PushMusicDonw:MusicListDown",
														"开始推送下载，下载日期：" + downdate + "下载数量：" + pushlist.Count
													});
                                                    foreach (string pushfileno in pushlist)
                                                    {
                                                        // Waits in one-second steps while music downloads
                                                        // are stopped or the download manager has no free
                                                        // job slot. The ten-step inner loop lets stop end
                                                        // the wait within a second.
                                                        while (this.IsWork && (EmuleDown.Instance.MusicDownStop || DownLoadManage.Instance.MaxJobs <= DownLoadManage.Instance.ActiveCount))
                                                        {
                                                            if (!this.IsWork)
                                                            {
                                                                break;
                                                            }
                                                            for (int j = 0; j < 10; j++)
                                                            {
                                                                if (!this.IsWork)
                                                                {
                                                                    break;
                                                                }
                                                                Thread.Sleep(1000);
                                                            }
                                                        }
                                                        // Any of these changes during a day's list abandons
                                                        // the rest of the list; the day stays unfinished, so
                                                        // it is retried on a later pass.
                                                        if (Global.Instance.StoreId <= 0 || Global.Instance.MealType !=0 || !KtvManage.Ins.allowdown || !IsWork||SettingCheck.Ins.IsDownStop)
                                                        {
                                                            break;
                                                        }
                                                        date = DateTime.Now;
                                                        if (date.Day != SystemDate)
                                                        {
                                                            dayChanged = true;
                                                            break;
                                                        }
                                                        // A file in the download folder whose name starts
                                                        // with the song number counts as done without
                                                        // downloading.
                                                        string[] downexists = Directory.GetFiles(ClientSettingHelper.Setting.DownLoadPath, pushfileno + "*");
                                                        if (downexists != null && downexists.Length >= 1)
                                                        {
                                                            downcount++;
                                                        }
                                                        else
                                                        {
                                                            // Both flags are cleared before each download so
                                                            // that DownSleep waits only for the completion or
                                                            // failure of this song.
                                                            PushMusic._downcomplete = false;
                                                            PushMusic._downfailed = false;
                                                            int status = this.MusicDown(pushfileno);
                                                            if (status == 1)
                                                            {
                                                                downcount++;
                                                            }
                                                            if (status == 0)
                                                            {
                                                                // Status 0 means a download was started, so the loop
                                                                // waits for it; it is counted only if DownComplete
                                                                // set the flag, not on failure or timeout.
                                                                this.DownSleep();
                                                                if (PushMusic._downcomplete)
                                                                {
                                                                    PushMusic._downcomplete = false;
                                                                    downcount++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (dayChanged)
                                                    {
                                                        break;
                                                    }
                                                    // Every song must be counted for the day to be
                                                    // marked finished; with 20 songs and 18 counted, the
                                                    // day is only logged and is retried on the next
                                                    // pass.
                                                    if (downcount == pushlist.Count)
                                                    {
                                                        ClassLoger.Info("CloudEngine", new string[]
														{
															"PushMusicDonw",
															"下载日期：" + downdate + ",下载完成"
														});
                                                        date = DateTime.Now;
                                                        // The day is marked finished only if the date has
                                                        // not rolled over meanwhile.
                                                        if (date.Day == SystemDate)
                                                        {
                                                            KtvManage.Ins.incer_down.Add(downdate);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ClassLoger.Info("CloudEngine", new string[]
														{
															"PushMusicDonw",
															"下载日期：" + downdate + ",下载成功数" + downcount
														});
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ClassLoger.DEBUG("CloudEngine", new string[]
							{
								"PushMusic:MusicnoListDown()",
								ex.Message
							});
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps the outcome for one song: 1 when it is already present or DownLoad returns 2, 0
        /// when DownLoad returns 1 and the caller should wait, -1 when DownLoad returns -1, and -2
        /// for any other value. Only 1 and a completed 0 count toward the day's total.
        /// </summary>
        private int MusicDown(string musicno)
        {
            if (MediaExists(musicno))
            {
                return 1;
            }
            int flag = DownHelper.Instance.DownLoad(musicno, 1);
            if (flag == 1)
            {
                return 0;
            }
            if (flag == -1)
            {
                return -1;
            }
            if (flag == 2)
            {
                return 1;
            }
            return -2;
        }
        /// <summary>
        /// Waits for _downcomplete, _downfailed or stop. While music downloads run, it leaves on every fifth
        /// tick when no auto task is active. Past tick 180 it leaves if fewer than 2 are active;
        /// otherwise it resets to 120, so that check repeats every 61 seconds. While downloads are
        /// stopped the counter is frozen and the wait has no limit.
        /// </summary>
        public void DownSleep()
        {
            // Since i starts at 1 and grows once per second, the first early exit is possible
            // after 4 seconds (i = 5), then every 5 seconds.
            int i = 1;
            while (this.IsWork && !PushMusic._downcomplete && !PushMusic._downfailed)
            {
                Thread.Sleep(1000);
                if (!EmuleDown.Instance.MusicDownStop)
                {
                    i++;
                    if (i % 5 == 0 && DownLoadManage.Instance.AutoActiveCount == 0)
                    {
                        break;
                    }
                    if (i > 180)
                    {
                        if (DownLoadManage.Instance.AutoActiveCount < 2)
                        {
                            break;
                        }
                        i = 120;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the song should not be downloaded. A media record with mediaid above 0
        /// is required, and a priority entry with Operation 1 forces a new download. With no server
        /// map, an unknown group or a failed check, it also returns true without checking disk;
        /// otherwise true means some server reports the file.
        /// </summary>
        private bool MediaExists(string serialno)
        {
            Medias medias = this._mediaaccess.GetMedias(serialno);
            if (medias != null && medias.mediaid > 0)
            {
                PriorityMusic priorityMusic = this._musicaccess.GetPriorityModel(serialno);
                if (priorityMusic != null && ValidHelper.TryToInt(priorityMusic.Operation, 0) == 1)
                {
                    return false;
                }
                string mediafilepath = this._mediaaccess.GetMediaFileName(medias.manageid);
                try
                {
                    int groupid = medias.groupid;
                    List<FileServer> serverlist = new List<FileServer>();
                    if (ServerDisk.Ins.File_Dict != null && ServerDisk.Ins.File_Dict.Count > 0)
                    {
                        // For groupid 3 with no entry in File_Dict, the song is treated as present
                        // and is not downloaded.
                        if (ServerDisk.Ins.File_Dict.Keys.Contains(groupid))
                        {
                            serverlist = ServerDisk.Ins.File_Dict[groupid];
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                    Dictionary<string, int> dic = DiskCheckViewModel.Ins.Exists(mediafilepath, serverlist);
                    // A null result, or no server reporting 1 for the file, falls through to false
                    // so the song is downloaded.
                    if (dic != null && (from key in dic
                                        where key.Value == 1
                                        select key.Key).Count<string>() != 0)
                        return true;
                }
                catch (Exception er)
                {
                    ClassLoger.Error("CloudEngine", new string[]
					{
						"PushMusicDown:MediaExists()",
						er.Message
					});
                    // A failure during the server check is also treated as present, so the song is
                    // skipped rather than downloaded again.
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 检测自己是否有推送下载歌曲
        /// </summary>
        public List<string> GetLocalPushMusic()
        {
            // PushMusicList holds the last date on which local songs were fetched; once it holds
            // today's date, this returns null for the rest of the day.
            if (!ClientSettingHelper.Setting.PushMusicList.Contains(DateTime.Now.ToString("yyyy-MM-dd")))
            {
                // The version of CloudClient.exe in the application folder is sent along with
                // DogName when asking how many songs are pushed locally.
                string AppVersion = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "CloudClient.exe").FileVersion;
                string DogName = Common.com.Utils.DogName;
                int PhoneCount = this._musicaccess.GetLocalPushMusicNumber(DogName, AppVersion);
                if (PhoneCount > 0)
                {
                    // The date is stored and saved through EditSetting before the list is read, so
                    // a failure while reading the list still counts as today's fetch.
                    ClientSettingHelper.Setting.PushMusicList = DateTime.Now.ToString("yyyy-MM-dd");
                    new SettingAccess().EditSetting("推送下载时间", DateTime.Now.ToString("yyyy-MM-dd"));
                    // Returns null when the count is 0, so the caller substitutes an empty list.
                    return this._musicaccess.GetLoacPushMusic(PhoneCount);
                }
            }
            return null;
        }
        /// <summary>
        /// 推送下载完成，写入媒体表
        /// </summary>
        /// <param name="args"></param>
        public void DownComplete(DownLoaderAbs args)
        {
            try
            {
                string musicno = ValidHelper.ToStr(args.MusicInfo.MusicID);
                // The flag is set before AddMedias, so a waiting DownSleep ends even when writing
                // the media record throws.
                PushMusic._downcomplete = true;
                this._musicaccess.AddMedias(musicno, ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID, args.MusicInfo.MusicPath, args.MusicInfo.MusicNo, args.MusicInfo.Music_Type, 1);
            }
            catch (Exception er)
            {
                ClassLoger.Error("CloudEngine", new string[]
				{
					"PushMusicDown:DownComplete()",
					er.Message
				});
            }
        }
        /// <summary>
        /// 下载失败
        /// </summary>
        public void DownFailed()
        {
            // Ends a waiting DownSleep; the song is not counted, so its day stays unfinished and
            // the song is tried again on a later pass.
            PushMusic._downfailed = true;
        }
    }
}
