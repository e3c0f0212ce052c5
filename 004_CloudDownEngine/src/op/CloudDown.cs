/*
 * Runs the cloud download engine's background reporting through one shared instance: start queues
 * four thread-pool loops that each wake once per second until stop clears IsWork. While ShowStatus
 * is on (ClientLogin sets it), two loops push the total download rate and a JSON list of the music
 * downloads to LoginAPI, and the second also records their summed rate for DownSpeed. The other
 * two loops run whatever the login state, one logging when queued tasks show no speed and one
 * deleting stale real-time download tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using Common;
using Cloud.ViewModes;
using Cloud.DownEngine.DownManage;
using Common.com;
using Cloud.ViewModes.IISService;
using Cloud.FileTransmit.DownManage;

namespace Cloud.DownEngine.op
{
    /// <summary>
    /// 云视听下载管理
    /// </summary>
    public class CloudDown : IWork
    {
         private static CloudDown _ins = null;
        public static CloudDown Ins
        {
            // Created lazily on the first read; every later caller gets that same object.
            get { if (_ins == null) _ins = new CloudDown(); return _ins; }
        }

        //下载速度
        public double DownSpeed { get { return _downspeed; } }

        /// <summary>
        /// Written only by GetMusicDownStatus, and it keeps its last value while ShowStatus is off.
        /// </summary>
        private double _downspeed = 0;
        public bool ShowStatus = false;
        public void start()
        {
            // Each loop occupies its own pool thread, sleeping between passes, until IsWork turns
            // false.
            ThreadPool.QueueUserWorkItem(GetCurrentStatus);
            ThreadPool.QueueUserWorkItem(GetMusicDownStatus);
            ThreadPool.QueueUserWorkItem(UploadLogAdd);
            ThreadPool.QueueUserWorkItem(AlwayDownStatus);
        }

        private void GetCurrentStatus(object obj)
        {
            while (IsWork)
            {
                Thread.Sleep(1000);
                if (ShowStatus)
                {
                    try
                    {
                        LoginAPI.Ins.donwCurrentStatus(DownLoadManage.Instance.TotalRate);
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.DEBUG("CloudEngine", "GetCurrentStatus", ex.Message);
                    }
                }
            }
        }

        private void GetMusicDownStatus(object obj)
        {
            while (IsWork)
            {
                Thread.Sleep(1000);
                if (ShowStatus)
                {
                    double speed = 0;
                    try
                    {
                        if (EmuleDown.Instance.DownloadList.Count > 0)
                        {
                            List<MusicDownLoadInfo> list = new List<MusicDownLoadInfo>();
                            foreach (DownLoaderAbs downloader in EmuleDown.Instance.DownloadList)
                            {
                              
                                var down=downloader.MusicInfo;
                        // Copies the downloader's live progress onto its MusicInfo, so the
                        // serialized list carries the current rate, received size, file size and
                        // status.
                        down.Rate = downloader.Rate;
                        speed += down.Rate;
                        down.RecSize = downloader.RecSize;
                        down.FileSize = downloader.FileSize;
              down.Tstatus = downloader.Tstatus;
           
                                list.Add(downloader.MusicInfo);
                            }
                            var str = JsonHelper.SerializeObject(list);
                            LoginAPI.Ins.MusicDownList(str);
                        }
                        else
                        {
                            // An empty queue still sends an empty string, so the receiver sees the
                            // list cleared.
                            LoginAPI.Ins.MusicDownList("");
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.DEBUG("CloudEngine", "GetMusicDownStatus", ex.Message);
                    }
                    // Set after the try, so if an exception interrupts the loop, the partial sum
                    // up to that downloader is stored; an empty queue stores 0.
                    _downspeed = speed;

                }
       
            }
        }

        /// <summary>
        /// 客户端上线
        /// </summary>
        /// <param name="logintype"></param>
        public void ClientLogin(int logintype)
        {
            // Any value other than 1 counts as a logout: status reporting stops and cloud client
            // downloads are halted.
            if (logintype == 1)//客户端登录
            {
                int ser = 0, mealtype = 0;
                KtvManage.Ins.EngineLogin(ref ser, ref mealtype);
                ShowStatus = true;
            }
            else
            {
                ShowStatus = false;
                EmuleDown.Instance.StopCloudClinetDown();//强退登录终止
            }
        }

        public void stop()
        {
            IsWork = false;
        }

        //记录下载速度日志
        public void UploadLogAdd(object obj)
        {
            int second = 0;
            int tymin = 60;
            while (IsWork)
            {
                second++;
                Thread.Sleep(1000);
                // The counter advances only on the sleep above, not on the extra waits below, so a
                // 60-second period stretches by up to 9 seconds whenever it probes.
                if (second >= tymin)
                {
                    second = 0;
                    if (EmuleDown.Instance.DownloadList.Count > 0)
                    {
                        int amount = 1;
                        // Gives a zero total rate about 9 more seconds: amount runs from 1 to 9
                        // with a sleep each, and the tenth check sends the no-speed log; any
                        // positive rate ends the wait without logging.
                        while (DownLoadManage.Instance.TotalRate <= 0)
                        {
                            if (amount >= 10)
                            {
                                // The period is never set back, so after the first no-speed report
                                // the checks run every 1800 seconds instead of 60.
                                tymin = 1800;
                                LoginAPI.Ins.UploadLogAdd("下载列表无速度", "key_downRate", 1);//有下载任务无速度
                                break;
                            }
                            Thread.Sleep(1000);
                            amount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared stop flag for all four loops; each loop exits after its current sleep once stop
        /// sets it false.
        /// </summary>
        public bool IsWork = true;

        //删除下载时间超过一小时实时下载
        public void AlwayDownStatus(object obj)
        {
            int second = 0;
            while (IsWork)
            {
                second++;
                Thread.Sleep(1000);
                // second is never reset, so after the first hour this check runs on every
                // one-second tick.
                if (second >= 3600)
                {
                    try
                    {
                        // Picks tasks with OpType 2 that were added more than 3600 Unix seconds
                        // ago; ToList takes a snapshot so CloudDelete can change DownloadList
                        // without disturbing the enumeration.
                        var datalist = EmuleDown.Instance.DownloadList.Where(a => a.MusicInfo.OpType == 2 && a.AddTaskTime + 3600 < Utils.GetUnixTime()).ToList();
                        if (datalist.Count() > 0)
                        {
                            List<string> mlist = new List<string>();
                            foreach (var data in datalist)
                            {
                                mlist.Add(data.MusicInfo.MusicID.ToStr());
                            }
                            foreach (string s in mlist)
                            {
                                EmuleDown.Instance.CloudDelete(s, true);
                                ClassLoger.Info("AlwayDownStatus", "实时下载添加时长超过一小时结束任务，编号：" + s);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("AlwayDownStatus", ex.Message, ex);
                    }
                }
            }
        }
    }
}
