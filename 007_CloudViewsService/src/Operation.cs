/*
 * Runs six long-lived polling loops in the background: one queued on the thread pool and five on
 * dedicated threads kept in thPool. Each loop sleeps one second per pass and counts passes in i.
 * When i reaches that loop's timespan, it resets i, calls one view-model action with failures
 * swallowed, and sets the next interval in seconds. All loops share the isWork flag; Stop clears
 * it and aborts the dedicated threads, while the pool loop ends only at its next check of the
 * flag.
 */
using Cloud.Foundations;
using Cloud.ViewModes.ViewService;
using Cloud.ViewModes;
using Cloud.ViewsService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cloud.ViewsService
{
    public class Operation
    {
        /// <summary>
        /// Every loop reads this on each pass, so once it is false a loop exits after its current
        /// sleep.
        /// </summary>
        private bool isWork = true;
        List<Thread> thPool = new List<Thread>();
        public void Start()
        {
            // This is the only loop not tracked in thPool, so Stop cannot abort it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(RefDataBase));
            Do(new ThreadStart(GetMusicData));
            Do(new ThreadStart(GetMsgData));
            Do(new ThreadStart(GetDriveInfo));
            Do(new ThreadStart(MediaClickCount));
            Do(new ThreadStart(CheckUpdate));
        }

        /// <summary>
        /// Each started thread is recorded so Stop can abort it later.
        /// </summary>
        private void Do(ThreadStart worker)
        {
            Thread th = new Thread(worker);
            th.Start();
            thPool.Add(th);
        }

        public void Stop()
        {
            isWork = false;
            for (int i = 0; i < thPool.Count; i++)
            {
                try
                {
                    // Abort failures are ignored so that one thread cannot keep the rest from
                    // being aborted.
                    thPool[i].Abort();
                }
                catch
                {
 
                }
            }
        }

        /// <summary>
        /// The first check comes after 30 seconds. Later waits are derived from the last sync time
        /// stored under thunderudate in synchro.db and from the Datasyntime setting, given in
        /// hours.
        /// </summary>
        private void GetMusicData()
        {
            DateTime lastupdate = DateTime.MinValue;
            int timespan = 30;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    i = 0;
                    timespan = 3600;
                    double t = 0;
                    try
                    {
                        // When no stored time is found or parsed, the last sync is treated as five
                        // days ago.
                        lastupdate = DateTime.Now.AddDays(-5);
                        string sztime;
                        if (TempleteHelper.GetValue(out sztime, "thunderudate","synchro.db"))
                            DateTime.TryParse(sztime, out lastupdate);
                        // For example, Datasyntime 2 gives 7200 seconds.
                        timespan = ClientSettingHelper.Setting.Datasyntime * 60 * 60;

                        t = (DateTime.Now - lastupdate).TotalSeconds;
                    }
                    catch
                    {
                        // Any failure, including a null Setting, forces a sync by making t exceed
                        // timespan.
                        t = timespan + 1;
                    }

                    if (t > timespan)
                    {
                        try
                        {
                            MusicUpdateViewModel.Ins.SyncMusicInfo();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // When a sync is not due yet, the loop waits only the remaining time. For
                        // example, a timespan of 7200 with the last sync 3000 seconds ago gives
                        // the next check in 4200 seconds.
                        timespan -= Convert.ToInt32(t);
                    }
                    GC.Collect();
                }
            }
        }

        private void GetMsgData()
        {
            // Messages are queried first after one hour, then every 24 hours.
            int timespan = 60 * 60;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    i = 0;
                    try
                    {
                        ClientMsgViewModel.Ins.Query();
                    }
                    catch
                    {
                    }
                    timespan = 24 * 60 * 60;
                }
            }
        }

        private void GetDriveInfo()
        {
            // Disk info is first fetched after 5 minutes, then hourly.
            int timespan = 300;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    i = 0;
                    timespan = 60 * 60;
                    try
                    {
                        MusicUpdateViewModel.Ins.ServerDiskMsg();
                    }
                    catch
                    {
                    }
                    GC.Collect();
                }
            }
        }
        private void RefDataBase(object obj)
        {
            // Media info is refreshed first after one minute, then every two hours.
            int timespan = 60;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    timespan = 60 * 60 * 2;
                    i = 0;
                    try
                    {
                        LibraryRefViewModel.Ins.UpdateMediaInfo();
                    }
                    catch
                    { }
                }
            }
        }

        private void MediaClickCount()
        {
            int timespan = 30 * 60;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    i = 0;
                    int n = 0;
                    try
                    {
                        ClassLoger.DEBUG("CloudMusicService", "mediaclickcount--Click on the quantity");
                        n = MediaClickViewModel.Instance.UploadData();
                    }
                    catch
                    {
                    }

                    // n stays 0 when UploadData throws or returns 0, which gives an hourly retry;
                    // any other value waits a day.
                    if (n == 0)
                    {
                        timespan = 1 * 60 * 60;
                    }
                    else
                    {
                        timespan = 1 * 60 * 60 * 24;
                    }
                }
            }
        }

        private void CheckUpdate()
        {
            // Update detection runs first after 10 minutes, then hourly.
            int timespan = 10 * 60;
            int i = 0;
            while (isWork)
            {
                Thread.Sleep(1000);
                i++;
                if (i >= timespan)
                {
                    i = 0;
                    try
                    {
                        DetectUpdateViewModel.Instance.StartDetect();
                    }
                    catch
                    {
                    }
                    timespan = 1 * 60 * 60;
                }
            }

        }
    }
}
