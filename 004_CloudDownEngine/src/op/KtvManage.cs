/*
 * Keeps a client download engine in step with a server by polling status and switching downloads
 * on or off. start reads the p2p download control and the box settings for
 * Common.com.Utils.DogName, sets IsDownMarkMLS, and queues refstatus on the thread pool. Each
 * polling round of refstatus refreshes the shared fields: incer_down, share settings, server
 * speeds and the MLS and MP3 flags. It then calls EngineLogin, which starts or stops EmuleDown
 * tasks depending on whether user status came back. The speed loop turns averaged CloudDown speeds
 * into a DownLoadManage limit, and stop clears IsWork so every loop ends after its current
 * one-second sleep.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Cloud.DataAccess;
using Cloud.DownEngine.DownManage;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.MLSManage;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Cloud.ViewModes.IISService;
using System.IO;
using Common.com;
using Cloud.ViewModes;
using System.Collections.Generic;
using System.Linq;

namespace Cloud.DownEngine.op
{
    /// <summary>
    /// 业务操控接口
    /// </summary>
    public class KtvManage : IWork
    {
        SettingAccess _settingaccess = new SettingAccess();
        IISAccess _iisaccess = new IISAccess();

        /// <summary>
        /// Created on the first read of Ins and reused after that, so every caller shares one set
        /// of fields and loops.
        /// </summary>
        private static KtvManage _ins;
        public static KtvManage Ins
        {
            get
            {
                if (_ins == null) _ins = new KtvManage();
                return _ins;
            }
        }
        #region   私有字段
        /// <summary>
        /// Read by every loop as its run condition; only stop sets it to false.
        /// </summary>
        private bool IsWork = true;
        #endregion

        #region 公共属性
        /// <summary>
        /// True means the next successful EngineLogin pushes the engine status; a success clears it
        /// and a failure sets it again.
        /// </summary>
        public bool CloudLogin = true;
        public int SpeedLimit;
        /// <summary>
        /// Value sent with PushEngineStatus: 0 at start and after a success, 1 after a failure.
        /// </summary>
        public int BeginDonw;
        /// <summary>
        /// The server's maxspeed from the last successful UserStatus; speed reads it as
        /// this.maxspeed because a local variable there has the same name.
        /// </summary>
        private long maxspeed = 0;
        /// <summary>
        /// Taken from the server only on the first non-null poll, then saved back through
        /// saveincerdown on every poll.
        /// </summary>
        public List<string> incer_down = new List<string>();
        public bool allowdown = false;
        public bool IsMarkMLS = false;
        public bool IsDownMarkMLS = false;
        public bool IsDownMP3 = false;
        public int alhavespeed = 0;
        public p2pShareSetting _p2psharesetting = new p2pShareSetting();
        public p2pDownControlModel _p2pdowncontrol = new p2pDownControlModel();
        public Dictionary<string, object> ServerDownSpeed = new Dictionary<string, object> { };
        public Dictionary<string, object> BoxSetting = new Dictionary<string, object> { };
        #endregion

        #region  接口实现
        /// <summary>
        /// The order matters: BoxSetting must be loaded before IsFunMLS reads it, and IsDownMarkMLS
        /// must be set before refstatus calls IsDownMLS.
        /// </summary>
        public void start()
        {
            _p2pdowncontrol = _settingaccess.Getp2pDownControl();
            var boxcode = Common.com.Utils.DogName;
            BoxSetting = new OpenAccess().settings(boxcode, null);
            IsDownMarkMLS = IsFunMLS();
            ThreadPool.QueueUserWorkItem(refstatus, null);
        }


        public bool isspeedstart = true;//判断是否进行速度限制

        private void refstatus(object obj)
        {
            bool isfirstset = true;
            int sleeptime = 60;        //指定间隔时间
            int TryLogin = 0;           //登陆失败次数
            // Starting at 50 against a 60 second interval makes the first poll run about 10
            // seconds after start instead of a full minute.
            int IntervalTime = 50;      //累计时间
            // The client version is read once and sent with every server speed request.
            var clientversion = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "CloudClient.exe").FileVersion;
            while (IsWork)
            {
                IntervalTime++;
                Thread.Sleep(1000);
                if (IntervalTime >= sleeptime) //指定间隔时间为60秒
                {
                    IntervalTime = 0;
                    PushRecord data = LoginAPI.Ins.getincerdown();
                    _p2psharesetting = LoginAPI.Ins.Getp2pShareSetting();
                    ServerDownSpeed = OpenAccess.getdownspeed(clientversion);
                    // IsMarkMLS is computed before IsDownMP3Music because that method reads it.
                    IsMarkMLS = IsDownMLS();
                    IsDownMP3 = IsDownMP3Music();
                    if (data != null)
                    {
                        allowdown = data.allowdown;
                        // isfirstset only turns false once a non-null response arrives, so
                        // incer_down is replaced from the server only once and the local list is
                        // kept after that.
                        if (isfirstset)
                        {
                            incer_down = data.incer_down;
                        }
                        isfirstset = false;
                    }
                    LoginAPI.Ins.saveincerdown(incer_down);
                    // An exception in EngineLogin is logged and the loop keeps going, so it
                    // retries on the next interval.
                    try
                    {
                        EngineLogin(ref sleeptime, ref TryLogin);
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudEngine", "KtvManage.start()" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The ref parameters let this method change the polling loop's interval and its count of
        /// consecutive failures.
        /// </summary>
        public void EngineLogin(ref int sleeptime, ref int TryLogin)
        {
            var datas = LoginAPI.Ins.UserStatus();
            if (datas != null)
            {
                SpeedLimit = LoginAPI.Ins.Login_Client(datas);
                maxspeed = datas.maxspeed;
                ClassLoger.DEBUG("CloudEngine", "当前的下载速度为：", ValidHelper.ToStr(SpeedLimit));
                //下载
                EmuleDown.Instance.StartTask();
                // The status is pushed on the first success after start, or after a failure, and
                // not again while status keeps coming back.
                if (CloudLogin)
                {
                    LoginAPI.Ins.PushEngineStatus(BeginDonw);
                }
                CloudLogin = false;
                BeginDonw = 0;
                TryLogin = 0;
            }
            else
            {
                EmuleDown.Instance.StopTask();
                CloudLogin = true;
                BeginDonw = 1;
                LoginAPI.Ins.EngineLogin();
                ClassLoger.Info("CloudEngine", "未获取用户信息，暂停所有歌曲下载");
                LoginAPI.Ins.UploadLogAdd("未获取用户信息", "key_userid", 1);
                TryLogin++;
                // After six failures in a row the poll interval grows to 120 seconds; a later
                // success resets TryLogin but leaves sleeptime unchanged.
                if (TryLogin >= 6)
                {
                    sleeptime = 120;
                }
            }
        }

        /// <summary>
        /// Every 10 seconds calls DownSingleSpeedManage(0) until stop clears IsWork.
        /// </summary>
        private void AlwaySpeed(object obj)
        {
            int IntervalTime = 0;      //累计时间
            int sleeptime = 10;        //指定间隔时间
            while (IsWork)
            {
                IntervalTime++;
                Thread.Sleep(1000);
                if (IntervalTime >= sleeptime) //指定间隔时间为10秒
                {
                    IntervalTime = 0;
                    EmuleDown.Instance.DownSingleSpeedManage(0);
                }
            }
        }

        /// <summary>
        /// 根据速度 调整限速
        /// </summary>
        /// <param name="obj"></param>
        private void speed(object obj)
        {
            // limit is in units of 1024 when compared with speeds, and is multiplied by 1000
            // before it is applied.
            double limit = 200;
            double maxspeed = 0.0;
            double avespeed;
            List<double> list1 = new List<double>();
            var intervalcheck = 0;
            var upserver = Common.com.Utils.GetUnixTime();
            while (IsWork)
            {
                intervalcheck++;
                Thread.Sleep(1000);
                // One sample every 3 seconds, so 15 samples span about 45 seconds.
                if (intervalcheck >= 3)
                {
                    intervalcheck = 0;
                    if (isspeedstart && ClientSettingHelper.Setting.DownSpeed <= 0)//需要检测限速并且未设置成功
                    {
                        // Sampling begins at the first non-zero speed; after that, zero readings
                        // are also added while the list is not empty.
                        if (CloudDown.Ins.DownSpeed > 0.0 || list1.Count > 0)
                        {
                            // Readings above 100000 are skipped and do not count toward the 15
                            // samples.
                            if (CloudDown.Ins.DownSpeed / 1000.0 <= 100.0)
                            {
                                list1.Add(CloudDown.Ins.DownSpeed);
                                if (list1.Count >= 15)
                                {
                                    // The list is cleared at 15 entries, so dividing by 15 gives
                                    // the mean of exactly one batch.
                                    avespeed = list1.Sum() / 15.0;
                                    list1.Clear();
                                    if (avespeed > 1024)
                                    {
                                        if (maxspeed == 0.0 || maxspeed < avespeed)
                                        {
                                            maxspeed = avespeed;
                                        }
                                        // limit only goes down here; for example, a max of 6144
                                        // gives 6, then 5.5 and 5500 applied, and 3072 gives 3,
                                        // then 2.8 and 2800; exactly 2.0 is left unchanged.
                                        if ((limit * 1024) > maxspeed)//限速并不是精确的，略大于设置值 所以以最大速度为预期速度来调
                                        {
                                            limit = maxspeed / 1024;
                                            if (limit > 5.0)
                                            {
                                                limit -= 0.5;
                                            }
                                            else if (limit > 2.0)
                                            {
                                                limit -= 0.2;
                                            }
                                            else if (limit < 2.0 && limit > 1.0)
                                            {
                                                limit -= 0.1;
                                            }
                                            else if (limit < 1.0)
                                            {
                                                limit = 1;
                                            }
                                        }
                                        // Every 600 seconds limit is reset from the server value
                                        // and the local max is cleared; SpeedLimit / 1000 is
                                        // integer division, so 2500 becomes 2 and 2000 is applied.
                                        if ((upserver + 600) < Common.com.Utils.GetUnixTime())
                                        {
                                            upserver = Common.com.Utils.GetUnixTime();
                                            limit = SpeedLimit == this.maxspeed ? this.maxspeed / 1000 : SpeedLimit / 1000;
                                            maxspeed = 0.0;
                                        }
                                        ClassLoger.Info("speedlimit", string.Format("平均速度:{0},max_speed:{1} ,limit:{2}", avespeed, maxspeed, limit * 1000));
                                        // For example, a limit of 1.4 becomes 1400 here.
                                        var _limit = (int)(limit * 1000);
                                        DownLoadManage.Instance.SetSpeedLimit(_limit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否机顶盒允许mls
        /// </summary>
        /// <returns></returns>
        private bool IsDownMLS()
        {
            // All checks must pass; the first one that fails returns false without touching
            // FfmpegManage.
            if (!IsDownMarkMLS)
            {
                return false;
            }

            if (!new MusicAccess().ShowOpenMLS())
            {
                return false;
            }
            // Requires both the ffmpeg executable and a non-empty thundershadow folder under the
            // download path.
            if (!File.Exists(System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg", "Thunderffmpeg.exe")))
            {
                return false;
            }
            var music_path = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thundershadow");
            if (!Directory.Exists(music_path))
            {
                return false;
            }
            if (Directory.GetFiles(music_path).Count() == 0)
            {
                return false;
            }
            // The ffmpeg folder is handed to FfmpegManage only when MLS is confirmed.
            FfmpegManage.Int.FfmpergClientFile = System.IO.Path.Combine(ClientSettingHelper.Setting.DownLoadPath, "thunderffmpeg");
            return true;
        }

        /// <summary>
        /// 是否推送MLS，默认5000免费包
        /// </summary>
        /// <returns></returns>
        public bool IsFunMLS()
        {
            if (BoxSetting != null &&
                BoxSetting.Count > 0 &&
                BoxSetting.ContainsKey("stbtypename") &&
                ValidHelper.ToStr(BoxSetting["stbtypename"]) == "5000及以前版本" &&
                _iisaccess.GetKaraokVersions("5.0.0.75", false) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前客户端是否下载MP3伴唱
        /// </summary>
        /// <returns></returns>
        public bool IsDownMP3Music()
        {
            //当前版本是5000及以前版本并且没有授权mls 并且满足mls模块的基本条件下   才判断需要播放.mp4
            //200900 中 5000版本的是 kto3   200900申明 stbtypename大于等于5000 不走此版本 直接走.mp3伴唱  20160414只要不是MLS的版本都下载Mp3伴唱
            if (BoxSetting != null &&
                BoxSetting.Count > 0 &&
                BoxSetting.ContainsKey("stbtypename") &&
                ValidHelper.ToStr(BoxSetting["stbtypename"]) == "5000及以前版本" &&
                !IsMarkMLS)
            {
                return false;
            }
            return true;
        }

        public void stop()
        {
            // Loops finish their current one-second sleep, then exit at the next check of IsWork.
            IsWork = false;
        }
        #endregion
        private static object localobj = new object();
    }
}
