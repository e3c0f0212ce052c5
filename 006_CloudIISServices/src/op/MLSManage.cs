/*
 * Keeps singing resources for one device up to date in the background. When the device passes
 * IsFunMLS, start queues two thread-pool jobs. The first fetches and unpacks the ffmpeg client
 * once if its executable is missing. The second syncs a hidden thundershadow folder against the
 * server's shadow list about a minute after start and then daily: it deletes local files whose
 * numeric name is not listed, downloads missing entries and re-downloads ones that fail the hash
 * check. Both jobs read the download path setting and share the access objects held in fields.
 */
using Cloud.DataAccess;
using Cloud.ShowModels;
using Common.com;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 清唱相关处理操作
    /// </summary>
    public class MLSManage : IWork
    {
        /// <summary>
        /// Access objects used by both background jobs and by FileHash; each instance creates its
        /// own.
        /// </summary>
        private MusicAccess _musicaccess = new MusicAccess();
        private IISAccess _iisaccess = new IISAccess();
        CloudContentAccess _cloudaccess = new CloudContentAccess();
        /// <summary>
        /// Checked at the top of each one-second pass of DownMLSShadow; stop clears it, and the
        /// loop exits at its next check, or after a sync already running finishes.
        /// </summary>
        private bool IsWork = true;

        #region  对象实例

        /// <summary>
        /// Backing store for Int; stays null until Int is first read.
        /// </summary>
        private static MLSManage _int { get; set; }

        public static MLSManage Int
        {
            get
            {
                // The first read builds the instance and every later read returns that same
                // object.
                if (_int == null)
                {
                    _int = new MLSManage();
                }
                return MLSManage._int;
            }
        }

        #endregion 对象实例

        public void start()
        {
            // Both jobs are queued only when IsFunMLS passes; otherwise only an info line is
            // logged.
            if(IsFunMLS())
            {
                ThreadPool.QueueUserWorkItem(DownFfmpegClien);
                ThreadPool.QueueUserWorkItem(DownMLSShadow);

            }
            else
            {
                ClassLoger.Info("MLSManage", new string[] { "未符合条件" });
            }
        }

        private void DownMLSShadow(object obj)
        {
            // time starts 60 below StartTime (3540 against 3600), so the first sync runs after
            // about 60 one-second ticks instead of an hour.
            int time = 3540;
            int StartTime = 60 * 60;
            while (IsWork)
            {
                time += 1;
                Thread.Sleep(1 * 1000);
                // The counter is reset before the stop check, so a skipped round waits a full
                // StartTime again; because continue also skips the switch to daily at the end, a
                // stopped device keeps being rechecked hourly.
                if (time >= StartTime)
                {
                    time = 0;
                    if (SettingCheck.Ins.IsStop)
                    {
                        continue;
                    }
                    string dogname = Utils.DogName;
                    //清唱流水影缓存目录
                    string thundershadowPath = Path.Combine(ViewModes.ClientSettingHelper.Setting.DownLoadPath, "thundershadow");
                    // The cache folder is created if absent and marked hidden on every pass.
                    if (!Directory.Exists(thundershadowPath))
                    {
                        Directory.CreateDirectory(thundershadowPath);
                    }
                    //隐藏目录
                    File.SetAttributes(thundershadowPath, FileAttributes.Hidden);
                    try
                    {
                        //流水影信息
                        var ver = _iisaccess.ShowKaraokVer("5.0.0.35");
                        List<MLSShadowModel> shadowList = _cloudaccess.GetMLSShadowList(dogname, ver);
                        // An empty server list leaves local files untouched; deletion only happens
                        // when the list has entries.
                        if (shadowList.Count > 0)
                        {
                            //本地目录下得文件
                            var AddFileList = Directory.GetFiles(thundershadowPath);

                            Dictionary<int, MLSShadowModel> DicFileList = new Dictionary<int, MLSShadowModel>();
                            List<int> LocMusicNos = new List<int>();
                            foreach (var item in shadowList)
                            {
                                // Numbers the server wants; local files are matched against this
                                // list by number only, not by full name.
                                LocMusicNos.Add(item.music_no);
                            }
                            //流水影解析本地是否存在
                            foreach (var item in AddFileList)
                            {
                                // A local file is identified by its name without extension parsed
                                // as an int: 123.png gives 123, while a non-numeric name gives -1
                                // and is deleted unless -1 is on the list.
                                int music_no = ValidHelper.TryToInt(Path.GetFileNameWithoutExtension(item), -1);
                                //不存在本地删除
                                try
                                {
                                    if (!LocMusicNos.Contains(music_no))
                                    {
                                        File.Delete(item);
                                        continue;
                                    }
                                }
                                catch (Exception e)
                                {

                                    ClassLoger.Error("DownMLSShadow", "删除错误流水影信息失败", e.Message);
                                    // A file that cannot be deleted is skipped and not added to
                                    // DicFileList, so it is not hash-checked.
                                    continue;
                                }
                                MLSShadowModel model = new MLSShadowModel()
                                {
                                    music_no = music_no,
                                    ShadowUrl = item,
                                };
                                // ShadowUrl here holds the local path, not a URL; a second file
                                // with the same number, such as 123.png and 123.jpg, overwrites
                                // the first entry.
                                DicFileList[music_no] = model;
                            }

                            //流水影下载
                            foreach (var model in shadowList)
                            {
                                string FileName = string.Empty;
                                string[] cutstr = model.ShadowUrl.Split('?');
                                if (cutstr.Length == 1)
                                {
                                    FileName = Path.GetFileName(model.ShadowUrl);
                                }
                                else
                                {
                                    FileName = Path.GetFileName(cutstr[0]);
                                }
                                string SaveFile = Path.Combine(thundershadowPath, FileName);
                                //不存在的情况
                                if (!DicFileList.ContainsKey(model.music_no))
                                {
                                    DownFileShadow(model.ShadowUrl, SaveFile, model.music_no);
                                }
                                else
                                {
                                    MLSShadowModel filemodel = DicFileList[model.music_no];
                                    long length = 0;
                                    //存在本地Hash校验本次图片是否符合来修改
                                    bool bFlag = FileHash(filemodel.ShadowUrl, model.ShadowUrl, out length);
                                    if (bFlag)
                                    {
                                        ClassLoger.Info("MLSManage", string.Format("流水影本次存在：{0}", model.music_no));
                                    }
                                    //不符合修改 删除流水影进行重新下载
                                    else if (!bFlag && length != 0)
                                    {
                                        ClassLoger.Info("MLSManage", string.Format("流水影修改，进行删除从新下载：{0}", model.music_no));
                                        File.Delete(filemodel.ShadowUrl);
                                        DownFileShadow(model.ShadowUrl, SaveFile, model.music_no);
                                    }
                                }

                            }
                        }
                        else
                        {
                            ClassLoger.DEBUG("MLSManage", "当前无数据下载");
                        }


                    }
                    catch (Exception ex)
                    {
                        // Any failure in the pass is logged, and the schedule below still moves to
                        // daily.
                        ClassLoger.Error("MLSManage", ex.Message);
                    }
                    //每天进行一次判断
                    StartTime = 24 * 60 * 60;
                }
            }
        }

        private void DownFfmpegClien(object obj)
        {
            //清唱ffmpeg目录
            try
            {
                string ffmpegExe = Path.Combine(ViewModes.ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg", "Thunderffmpeg.exe");
                // The job runs once per start and does nothing when the executable is already
                // present.
                if (!File.Exists(ffmpegExe))
                {
                    string ffmpegPath = Path.Combine(ViewModes.ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg");
                    string zipFile = Path.Combine(ViewModes.ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg.zip");
                    // delFile is the archive parked inside thunderffmpeg after a successful
                    // unpack, which lets a later run unpack again without downloading.
                    string delFile = Path.Combine(ViewModes.ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg", "thunderffmpeg.zip");
                    if (!Directory.Exists(ffmpegPath))
                    {
                        Directory.CreateDirectory(ffmpegPath);
                    }
                    //隐藏目录
                    File.SetAttributes(ffmpegPath, FileAttributes.Hidden);
                    // Downloads only when neither archive copy exists; otherwise an existing copy
                    // is reused.
                    if (!File.Exists(delFile) && !File.Exists(zipFile))
                    {
                        //从网上下载资源文件
                        string url = _musicaccess.GetMLSClient();
                        if (!ValidHelper.IsNull(url))
                        {
                            int i = 0;
                            // i runs from 1 to 4, so there are up to four attempts, stopping at
                            // the first success.
                            while (i <= 3)
                            {
                                i++;
                                //从网上下载
                                if (HttpUtils.Ins.DownFile(url, zipFile))
                                    break;
                            }
                        }
                        else
                        {
                            ClassLoger.DEBUG("ffmpeg", "DownClient", "无下载资源链接");
                            return;
                        }
                    }
                    else
                    {
                        if (!File.Exists(zipFile))
                        {
                            // Brings the parked archive back to the root path so the unzip step
                            // below finds it.
                            File.Move(delFile, zipFile);
                        }
                    }
                    // If every download failed there is no archive, and the job ends without a log
                    // line.
                    if (File.Exists(zipFile))
                    {
                        //进行文件解压
                        ClassLoger.DEBUG("ffmpeg", "UnZipFile", "进行文件解压");
                        ZipPack.UnZipFile(zipFile, ffmpegPath);
                    }
                    // Success is judged by the executable existing after unzip; only then is the
                    // archive parked as delFile and a server log entry with LogType 6 sent.
                    if (File.Exists(ffmpegExe))
                    {
                        File.Move(zipFile, delFile);
                        File.Delete(zipFile);
                        ///进行下载成功写日志
                        UploadMusicAccess uploadaccess = new UploadMusicAccess();
                        uploadaccess.UploadLogCon(Utils.DogName, new List<UploadLogModel>()
                        {
                                new UploadLogModel()
                                {
                                    LogCon ="ffmpeg资源文件下载成功",
                                    LogType =6
                                }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("MLSManage", "DownFfmpegClien", ex.Message);

            }
        }
        public bool IsFunMLS()
        {
            string dogname = Utils.DogName;
            OpenAccess access = new OpenAccess();
            var sdttsetting = access.settings(dogname, null);
            if (sdttsetting != null && sdttsetting.Count > 0 && sdttsetting.ContainsKey("stbtypename") &&
                ValidHelper.ToStr(sdttsetting["stbtypename"]) == "5000及以前版本")
            {
                if (_iisaccess.GetKaraokVersions("5.0.0.75",false))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 文件hash
        /// </summary>
        public bool FileHash(string localFile, string Urlstr,out long UrlLength)
        {
            // Returns true when the server hash string contains the Qiniu ETag of the local file;
            // this is a substring test, not equality.
            UrlLength = 0;
            try
            {
                string UrlHash = _musicaccess.GetMusicUrlMD5(Urlstr,out UrlLength);
                var localhash = Qiniu.Util.ETag.CalcHash(localFile);
                ClassLoger.DEBUG("FileHash", string.Format("Local:{0} LocalHash:{1} Url:{2} UrlHash:{3}", localFile, localhash, Urlstr, UrlHash));
                if (UrlHash.Contains(localhash))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("FileHash", ex.Message);
            }
            // Any exception, such as an unreadable local file or a failed lookup, ends here and
            // counts as a match, so DownMLSShadow keeps the local file.
            return true;
        }
        /// <summary>
        /// 文件下载
        /// </summary>
        private void DownFileShadow(string ShadowUrl, string SaveFile, int music_no)
        {
            // Up to four attempts, as in DownFfmpegClien; the result logged below depends on
            // whether the file exists afterwards, not on DownFile's return value.
            int i = 0;
            while (i <= 3)
            {
                i++;
                if (HttpUtils.Ins.DownFile(ShadowUrl, SaveFile))
                {
                    break;
                }
            }
            if (File.Exists(SaveFile))
            {
                ClassLoger.DEBUG("MLSManage", string.Format("流水影下载完成：{0} ", music_no));

            }
            else
            {
                ClassLoger.DEBUG("MLSManage", string.Format("流水影下载失败：{0} ", music_no));

            }
        }

        public void stop()
        {
            // Only DownMLSShadow reads this flag; a running DownFfmpegClien is unaffected.
            IsWork = false;
        }
    }
}
