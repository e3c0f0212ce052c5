/*
 * Keeps the local song library stocked with placeholder records for songs it does not yet have,
 * using two thread-pool loops that start() launches together. PushAirMedias checks hourly (the
 * first check is about ten minutes after start). For today and each of the previous 14 days it
 * fetches that day's song list, inserts each missing song through InsertMedias, and records
 * finished days in KtvManage.Ins.pushrecord.incer_record. PushAlwayMedias runs a bulk import every
 * 15 days, or sooner when IsPushMusicRecord is set, and advances pushrecord.full_record on
 * success. While the bulk import runs it sets _isrefallmedia, which makes the daily loop stop at
 * its next check. Both loops must first pass the same schedule, store, package, version, database,
 * payment and dog-name checks.
 */
using Cloud.DataAccess;
using Cloud.DataAccess.local;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.ViewService;
using Common.com;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 推送主控机没有的歌曲
    /// </summary>
    public class PushAirSong : ServiceWork
    {
        private static PushAirSong _ins = null;
        /// <summary>
        /// Lazily creates the single instance on first read; the constructor is private, so this
        /// property is the only way to get one.
        /// </summary>
        public static PushAirSong Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new PushAirSong();
                }
                return _ins;
            }
        }

        private IISAccess _iisaccess = new IISAccess();
        private LinuxMediaAccess _linuxmediaaccess = new LinuxMediaAccess();
        private DownLoadAccess _dlaccess = new DownLoadAccess();
        private MusicAccess _musicaccess = new MusicAccess();
        /// <summary>
        /// True only while PushAlwayMedias runs the bulk import; PushAirMedias reads it before each
        /// day and each song and ends its pass when it is set.
        /// </summary>
        private bool _isrefallmedia = false;
        /// <summary>
        /// Setting this from outside makes PushAlwayMedias act on its next one-second tick instead
        /// of waiting out the hour. It then runs the bulk import even if full_record is still in
        /// the future, and the loop clears the flag as soon as it acts on it.
        /// </summary>
        public bool IsPushMusicRecord;

        private PushAirSong()
        {

        }

        public override void start()
        {
            // Both loops run on pool threads independently and poll IsWork once a second, so
            // stop() ends each of them at its next check.
            ThreadPool.QueueUserWorkItem(new WaitCallback(PushAirMedias));

            ThreadPool.QueueUserWorkItem(new WaitCallback(PushAlwayMedias));

        }

        /// <summary>
        /// 数据同步保证15天内数据库里都有数据
        /// </summary>
        /// <param name="obj"> 线程参数</param>
        private void PushAirMedias(object obj)
        {
            #region 参数设置

            // Counts one-second ticks, so 600 makes the first attempt about ten minutes after
            // start. Later branches raise it to 3600 so that further attempts are hourly, while a
            // pass refused at the first gates keeps the shorter interval.
            int sleepint = 600;
            int sleepcount = 0;

            #endregion

            while (IsWork)
            {
                //休眠
                Thread.Sleep(1000);
                sleepcount = sleepcount + 1;
                if (sleepcount < sleepint)
                {
                    continue;
                }
                sleepcount = 0;

                #region  条件判断

                // These gates leave sleepint unchanged, so a pass refused here is tried again
                // after the same interval.
                if (SettingCheck.Ins.IsStop) //是否在可执行时段
                {
                    continue;
                }
                if (Global.Instance.StoreId <= 0) //门店ID有效
                {
                    continue;
                }
                if (Global.Instance.MealType != 0) //套餐有效
                {
                    continue;
                }

                // IsAlway comes from the IsAlwayDown setting that SettingCheck refreshes every
                // minute; while it is off nothing is pushed.
                if (SettingCheck.Ins.IsAlway == false)
                {
                    continue;
                }

                if (_iisaccess.GetKaraokVersions("5.0.0.35", false) == false)
                {
                    continue;
                }
                #endregion

                #region
                // A database state of 0 is not expected to clear quickly, so the loop switches to
                // the hourly interval before giving up on this pass.
                if (IIS.Ins.DataRecord.SqlState == 0)
                {
                    sleepint = 3600;
                    ClassLoger.Info("PushAlwayMedias", "当前环境无法连接数据库，不支持推送空记录");
                    continue;
                }

                if (Global.Instance.Wpayment == 0)
                {
                    ClassLoger.Info("CloudIISServices", "PushAirMedias", "微支付授权不正确" + "," + "Wpayment" + ":" + Global.Instance.Wpayment);
                    continue;
                }
                #endregion

                #region 判断是否权限操作
                // A store without the air-record permission also drops to the hourly interval
                // before asking again.
                if (KtvManage.Ins.strorinfo.IsAllowAirRecord == 0)
                {
                    sleepint = 3600;
                    ClassLoger.Info("CloudIISServices", "当前无推动空记录权限");
                    continue;
                }
                #endregion

                // Dog_Name is sent with every song-list request below; a null or empty value ends
                // this pass.
                string Dog_Name = Utils.DogName;

                if (ValidHelper.IsNull(Dog_Name))
                {
                    sleepint = 3600;
                    ClassLoger.Info("CloudIISServices", "PushAirMedias", "未检测出加密狗名字停止推送");
                    continue;
                }

                sleepint = 3600;

                // Repeats the 15-day pass from the start when the calendar day changes mid-pass,
                // so the day offsets are recomputed against the new date.
                bool isdaychange;
                do
                {
                    isdaychange = false;
                    int cday = DateTime.Now.Day;

                    // i = 0 is today and i = 14 is fourteen days ago, so exactly 15 dates are
                    // covered per pass.
                    for (int i = 0; i < 15; i++)
                    {
                        try
                        {
                            if (_isrefallmedia)
                            {
                                break;
                            }
                            // For i = 1 this is yesterday in yyyy-MM-dd form; the same string is
                            // the key stored in incer_record.
                            string nnn = DateTime.Now.AddDays(-i).ToString("yyyy-MM-dd");

                            //跨天则重新开始
                            if (DateTime.Now.Day != cday)
                            {
                                isdaychange = true;
                                break;
                            }

                            //如果已经记录
                            if (KtvManage.Ins.pushrecord.incer_record.Contains(nnn))
                            {
                                // Days already in incer_record were fully handled earlier and are
                                // skipped without a request.
                                continue;
                            }

                            // A null list skips the day without recording it, so it is requested
                            // again on the next pass.
                            List<string> song_list = _iisaccess.PushMusicList(ClientSettingHelper.Setting.DepotType, Dog_Name, nnn);

                            if (song_list == null)
                            {
                                continue;
                            }

                            ClassLoger.Info("CloudIISServices", "开始执行单日推送空记录功能," + "推送日期：" + nnn + ",推送条数：" + song_list.Count);
                            int count = 0;
                            foreach (string MusicNo in song_list)
                            {
                                // The 50 ms pause throttles inserts: a list of 1,000 songs takes
                                // at least 50 seconds. IsWork and _isrefallmedia are rechecked
                                // before each song.
                                Thread.Sleep(50);
                                if (!IsWork || _isrefallmedia)
                                    break;

                                if (InsertMedias(MusicNo))
                                {
                                    count++;
                                }
                            }
                            // A day is recorded only if every song returned true. InsertMedias
                            // returns true whenever it does not throw, including songs it skipped,
                            // so a day stays open only after an exception or an interrupted loop.
                            if (count == song_list.Count)
                            {
                                KtvManage.Ins.pushrecord.incer_record.Add(nnn);
                            }

                        }
                        catch (Exception e)
                        {
                            // An exception ends only the current day; the loop moves on to the
                            // next date and the failed day stays unrecorded.
                            ClassLoger.Error("CloudIISServices", "PushAirSong:PushAirMedias", e.Message);
                        }
                    }
                } while (isdaychange);
            }
        }

        private void PushAlwayMedias(object obj)
        {
            #region 参数设置

            int sleepcount = 0;
            // Counts one-second ticks, so 3600 gives an hourly check; IsPushMusicRecord bypasses
            // the wait.
            int sleepint = 3600;
            #endregion

            while (IsWork)
            {
                //休眠
                Thread.Sleep(1000);
                sleepcount = sleepcount + 1;
                if ((sleepcount < sleepint) && (IsPushMusicRecord == false))
                {
                    continue;
                }
                sleepcount = 0;

                #region  条件判断

                if (SettingCheck.Ins.IsStop) //是否在可执行时段
                {
                    sleepint = 3600;
                    continue;
                }
                if (Global.Instance.StoreId <= 0) //门店ID有效
                {
                    sleepint = 3600;
                    continue;
                }
                if (Global.Instance.MealType != 0) //套餐有效
                {
                    sleepint = 3600;
                    continue;
                }

                if (SettingCheck.Ins.IsAlway == false)
                {
                    sleepint = 3600;
                    continue;
                }
                if (_iisaccess.GetKaraokVersions("5.0.0.35", false) == false)
                {
                    continue;
                }
                #endregion

                if (IIS.Ins.DataRecord.SqlState == 0)
                {
                    sleepint = 3600;
                    ClassLoger.Info("PushAlwayMedias", "当前环境无法连接数据库，不支持推送空记录");
                    continue;
                }

                if (Global.Instance.Wpayment == 0)
                {
                    ClassLoger.Info("CloudIISServices", "PushAlwayMedias", "微支付授权不正确" + "," + "Wpayment" + ":" + Global.Instance.Wpayment);
                    continue;
                }

                string Dog_Name = Utils.DogName;

                if (ValidHelper.IsNull(Dog_Name))
                {
                    sleepint = 3600;
                    ClassLoger.Info("CloudIISServices", "PushAirMedias", "未检测出加密狗名字停止推送");
                    continue;
                }

                // full_record holds Unix seconds and is compared with the current time; it is
                // logged on each pass as the next scheduled run.
                long current_time = Utils.GetUnixTime();

                ClassLoger.Info("CloudIISServices", "PushAirSong:PushAlwayMedias", "下次执行时间：" + KtvManage.Ins.pushrecord.full_record);


                if (current_time >= KtvManage.Ins.pushrecord.full_record || IsPushMusicRecord)
                {
                    // Cleared before the permission check, so a request made without permission is
                    // dropped rather than kept for later.
                    IsPushMusicRecord = false;

                    //判断是否权限操作
                    if (KtvManage.Ins.strorinfo.IsAllowAirRecord == 0)
                    {
                        ClassLoger.Info("CloudIISServices", "当前无推动空记录权限");
                        continue;
                    }

                    try
                    {
                        // Raised before the import starts so PushAirMedias stops its daily pass;
                        // both the success path and the catch lower it again.
                        _isrefallmedia = true;
                        ClassLoger.Info("CloudIISServices", "PushAlwayMedias", "执行推送全部空记录功能！");


                        // When DownImportMusicFile returns false, full_record is not advanced, so
                        // the bulk import is tried again on the next hourly pass.
                        if (LibraryRefViewModel.Ins.DownImportMusicFile(Dog_Name))
                        {
                            ClassLoger.Info("CloudIISServices", "PushAlwayMedias", "执行批量添加空记录功能");

                            _dlaccess.SystemSettinginfo("0", "新增歌曲加载");

                            int count = LibraryRefViewModel.Ins.PushInserMusic(ServerDiskCheck.Ins.Main_GroupId);

                            ClassLoger.Info("CloudIISServices", "批量添加空记录,成功歌曲数目为", ValidHelper.ToStr(count));

                            // 15 * 24 * 60 * 60 = 1,296,000 seconds, so the next scheduled bulk
                            // import is 15 days after this one finishes.
                            KtvManage.Ins.pushrecord.full_record = Utils.GetUnixTime() + 15 * 24 * 60 * 60;

                            UploadLog.Int.CloudError(Utils.GetUnixTime() + "推送空记录，成功数：" + ValidHelper.ToStr(count), "pushmusic", 1);
                        }
                        else
                        {
                            ClassLoger.Info("CloudIISServices", "PushAlwayMedias", "推送空记录失败");
                        }
                        _isrefallmedia = false;
                    }
                    catch (Exception e)
                    {
                        ClassLoger.Error("CloudIISServices", "PushAirSong:PushAlwayMedias", e.Message);
                        _isrefallmedia = false;
                    }

                }
            }
        }


        /// <summary>
        /// 插入空记录
        /// </summary>
        /// <param name="MusicNo"></param>
        /// <returns></returns>
        private bool InsertMedias(string MusicNo)
        {
            // Returns true whenever nothing throws. That includes songs already present as a .mpg
            // or .ts file in DownLoadPath, songs known to BoolMediasInfo, and songs with no
            // returned info; only an exception gives false.
            try
            {
                bool istsfile = File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, MusicNo + ".mpg"));

                if (istsfile == false)
                {
                    istsfile = File.Exists(Path.Combine(ClientSettingHelper.Setting.DownLoadPath, MusicNo + ".ts"));
                }
                // Both the file check and BoolMediasInfo must report the song absent before any
                // record is written.
                if (istsfile == false && _iisaccess.BoolMediasInfo(MusicNo) == false)
                {
                    List<Music> songs_list = _musicaccess.GetMusicInfo(MusicNo, ClientSettingHelper.Setting.DepotType, Global.Instance.StoreId, Global.Instance.UID);
                    if (songs_list != null && songs_list.Count > 0)
                    {
                        int groupid = ServerDiskCheck.Ins.Main_GroupId;


                        string MusicSavePath = string.Empty;

                        // The save path depends on the database type. With dbtype 1, version v1
                        // and song 123 map to E:\v1\123.ts; otherwise they map to
                        // /video/disk-01/v1/123.ts. Only the first entry of songs_list is used.
                        if (DataBaseCommon.Int.dbtype == 1)
                        {
                            MusicSavePath = @"E:\" + songs_list[0].Music_LastVersion + @"\" + MusicNo + @".ts";
                        }
                        else
                        {
                            MusicSavePath = "/video/disk-01/" + songs_list[0].Music_LastVersion + "/" + MusicNo + ".ts";
                        }

                        List<Singer> singer_list = new List<Singer>();

                        Music nm = GetMusic(songs_list[0], ref singer_list);

                        // The song and singer data are written through KaraokChangeOperation
                        // first, then the media entry is added for groupid, and finally a
                        // MusicRecord with state 0 stores the path.
                        _musicaccess.KaraokChangeOperation(nm, singer_list, "", MusicSavePath, Global.Instance.StoreId, Global.Instance.UID);

                        string IsNormal = ClientSettingHelper.Setting.IsNormal ? "1" : "0";
                        // The IsNormal setting, as "1" or "0", is passed only to the dbtype 1
                        // import; the other branch calls addmedias with the singer list instead.
                        if (DataBaseCommon.Int.dbtype == 1)
                        {
                            _musicaccess.CloudSpImportMusic(nm.Music_No, groupid, MusicSavePath, IsNormal);
                        }
                        else
                        {
                            _linuxmediaaccess.addmedias(nm, singer_list, groupid, MusicSavePath);
                        }
                        _iisaccess.InsertMusicRecord(new MusicRecord
                        {
                            R_GroupId = groupid,
                            R_MusicSavePath = MusicSavePath,
                            R_No = MusicNo,
                            R_State = 0
                        });
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ClassLoger.Error("CloudIISService", "PushAirSong:PushAirMedias", e.Message);
                return false;
            }
        }

        //获取导入歌曲需要的信息
        public Music GetMusic(Music m, ref List<Singer> singer_list)
        {
            // Builds a comma list of up to four singer ids, leaving an empty slot for ids of 0 or
            // less. For example, only a first singer 5 gives "5,,,", which the replacements and
            // trim reduce to "5", while singers 1 to 4 stay "1,2,3,4".
            string ids = m.Music_SingerID > 0 ? ValidHelper.ToStr(m.Music_SingerID) : "";
            ids = ids + "," + (m.Music_SingerTowID > 0 ? ValidHelper.ToStr(m.Music_SingerTowID) : "");
            ids = ids + "," + (m.Music_SingerThreeID > 0 ? ValidHelper.ToStr(m.Music_SingerThreeID) : "");
            ids = ids + "," + (m.Music_SingerFourID > 0 ? ValidHelper.ToStr(m.Music_SingerFourID) : "");
            ids = ids.Replace(",,,", "").Replace(",,", "").Trim(new char[] { ',' });

            // With no ids, singer_list keeps what the caller passed in, which from InsertMedias is
            // an empty list.
            if (!ValidHelper.IsNull(ids))
            {
                SingerAccess sa = new SingerAccess();
                singer_list = sa.GetSingerInfoById(ids, ClientSettingHelper.Setting.DepotType);
            }
            try
            {
                //歌词文件
                if (!ValidHelper.IsNull(m.Music_Lyric))
                {
                    // Music_Lyric is replaced by what HttpUtils.Ins.GET returns for its current
                    // value, and any failure empties it. The Music object passed in is itself
                    // modified and returned.
                    m.Music_Lyric = HttpUtils.Ins.GET(m.Music_Lyric);
                }
            }
            catch
            {
                m.Music_Lyric = "";
            }
            return m;
        }

        public override void stop()
        {
            // The day loop only rechecks IsWork inside its per-song loop, so a pass there ends at
            // the next song.
            this.IsWork = false;
        }
    }
}
