/*
 * Downloads one music file into SavePath under MusicInfo.MusicNo through EmuleDownHelper tasks,
 * and resumes from .part or .part.met files when they exist. DownloadToFile creates or resumes a
 * task, stores TaskId and reads its status. When asked to, it starts polling through
 * RefDownStatus, which runs Compute on a one-shot Timer. Compute measures progress over two
 * seconds to set Rate, then acts on the status: finished states delete the task and raise events,
 * an error restarts the download, and an empty or zero status schedules another poll. The locker
 * and isDispose fields guard every helper call, and pollRound tags each polling chain so stale
 * callbacks stop.
 */
using System;

using Cloud.FileTransmit.Common;
using System.IO;
using System.Threading;
using Cloud.FileTransmit.DownManage;
using System.Net;


namespace Cloud.FileTransmit.EmuleDownLoad
{
    public class EmuleDownLoader : DownLoaderAbs
    {
        /// <summary>
        /// Set by Dispose while holding locker; each task method checks it inside the lock and
        /// returns early once it is set, with a result that differs by method.
        /// </summary>
        private bool isDispose;
        /// <summary>
        /// Per-instance lock that serializes helper calls and the status fields they update.
        /// </summary>
        private object locker = new object();

        public EmuleDownLoader(string url, string savePath,MusicDownLoadInfo mi)
            :base(url,savePath,mi)
        {
           
        }

        public override  event DownLoadHandler DownLoadComplete;
        public override event DownLoadHandler DownLoadFailed;

        public override event DownLoadHandler DownUrlUnValid;

        public override event DownLoadHandler p2pDownError;

        /// <summary>
        /// The IsHas* methods let callers test whether any handler is attached to the matching
        /// event before relying on it.
        /// </summary>
        public override bool IsHasp2pDownError()
        {
            return p2pDownError != null;
        }

        public override bool IsHasDownEvent()
        {
            return DownLoadComplete != null;
        }

        public override  bool IsHasDownFailedEvent()
        {
            return DownLoadFailed != null;
        }

        public override bool IsHasDownUrlUnValid()
        {
            return DownUrlUnValid != null;
        }

        /// <summary>
        /// An existing final file whose length equals MusicInfo.MusicSize counts as done: status
        /// becomes complete, DownLoadComplete is raised and FILE_EXISTS is returned. A file of any
        /// other length is deleted and downloaded again.
        /// </summary>
        public override  EmuleResult DownloadToFile(bool isDownNow)
        {
            bool ret = false;
            string fileName = MusicInfo.MusicNo;
            string fileFre = Path.Combine(SavePath, fileName);
            lock (locker)
            {
                if (isDispose)
                    return EmuleResult.OPERATION_ERROR;
                try
                {

                    if (File.Exists(fileFre))
                    {
                        FileInfo FI = new FileInfo(fileFre);
                        long length = FI.Length;
                        if (MusicInfo.MusicSize == length)
                        {

                            Tstatus = EPartFileStatus.PS_COMPLETE;
                            Rate = 0.0;
                            if (DownLoadComplete != null)
                                DownLoadComplete(this, this);
                            return EmuleResult.FILE_EXISTS;
                        }
                        else
                            File.Delete(fileFre);
                    }
                    // The loop makes up to five attempts: with times at 4 the condition still
                    // holds, so attempt 5 runs and then the loop exits. From attempt 4 on, a
                    // failure deletes the part files, so the next attempt creates a fresh task
                    // instead of resuming.
                    int times = 0;
                    do
                    {
                        times++;
                        UInt32 taskid = 0;

                        if (File.Exists(fileFre + ".part") || File.Exists(fileFre + ".part.met"))
                        {
                            // ContinueTaskFromPartFile signals success with 0, while CreateTask
                            // returns a bool.
                            if (EmuleDownHelper.ContinueTaskFromPartFile(fileFre, ref taskid, isDownNow) == 0)
                                ret = true;
                        }
                        else
                        {
                            ret = EmuleDownHelper.CreateTask(Url, SavePath, ref taskid, isDownNow);
                        }
                        // TaskId is overwritten on every attempt, including failed ones.
                        TaskId = taskid;


                        if (!ret && times > 3)
                        {
                            if (File.Exists(fileFre + ".part"))
                                File.Delete(fileFre + ".part");
                            if (File.Exists(fileFre + ".part.met"))
                                File.Delete(fileFre + ".part.met");
                        }

                    } while (!ret && times <= 4);
                }
                catch (Exception ee)
                {
                    ret = false;
                    global::Common.com.ClassLoger.Error("Emule", "DownloadToFile()" + ee.Message);
                }



                // Only a successful result with an id from 1 to 1000 counts as a started task.
                // Polling starts only when isDownNow is true.
                if (TaskId > 0 && TaskId <= 1000 && ret)
                {
                    IsInit = true;
                    QueryTaskInfo();
                    if (isDownNow)
                        RefDownStatus(true);
                }
            }

            if (ret == false) return EmuleResult.OPERATION_ERROR;
            return EmuleResult.OPERATION_SUCCESS;




        }


        /// <summary>
        /// The current field values go in as defaults by ref, and the fields are overwritten only
        /// when the helper reports success, so a failed query keeps the last known status. When
        /// disposed, it returns success without querying.
        /// </summary>
        private  EmuleResult QueryTaskInfo()
        {
            EmuleResult ret = EmuleResult.OPERATION_SUCCESS;
            try
            {
                lock (locker)
                {
                    if (isDispose)
                        return ret;
                    EPartFileStatus filestatus = Tstatus;
                    UInt64 filesize = FileSize;
                    UInt64 recsize = RecSize;

                    ret = EmuleDownHelper.GetTaskInfo(unchecked((UInt32)TaskId), ref  filestatus, ref  filesize, ref recsize);
                    if (ret == EmuleResult.OPERATION_SUCCESS)
                    {
                        Tstatus = filestatus;
                        FileSize = filesize;
                        RecSize = recsize;
                    }
                }
            }
            catch (Exception ee)
            {

                global::Common.com.ClassLoger.Error("Emule", "QueryTaskInfo()" + ee.Message);
            }

            return ret;
        }


        /// <summary>
        /// Polling stops before the task is marked paused and Rate is zeroed. A helper failure or
        /// an exception gives OPERATION_ERROR, and a disposed instance gives success.
        /// </summary>
        public  EmuleResult PauseTask()
        {
            try
            {
                lock (locker)
                {
                    if (isDispose)
                        return EmuleResult.OPERATION_SUCCESS;
                    EmuleResult ret = EmuleDownHelper.PauseTask(unchecked((UInt32)TaskId));
                    if (ret == EmuleResult.OPERATION_SUCCESS)
                    {
                        RefDownStatus(false);
                        Tstatus = EPartFileStatus.PS_PAUSED;
                        Rate = 0;
                        return ret;
                    }
                }
            }
            catch (Exception ee)
            {

                global::Common.com.ClassLoger.Error("Emule", "PauseTask()" + ee.Message);
            }

            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// TaskId 0 means no task exists, either because none was created or because Compute
        /// cleared it after finishing, so a new download with polling starts instead of a resume.
        /// This call happens outside the lock.
        /// </summary>
        public  override EmuleResult ContinueTask()
        {
            try
            {
             
                 if(TaskId==0)
                     return DownloadToFile(true);
                lock (locker)
                {
                    if (isDispose)
                        return EmuleResult.OPERATION_SUCCESS;
                    EmuleResult ret = EmuleDownHelper.ResumeTask(unchecked((UInt32)TaskId));
                    if (ret == EmuleResult.OPERATION_SUCCESS)
                    {
                        RefDownStatus(true);
                        // PS_EMPTY keeps the next Compute run rescheduling until the helper
                        // reports a different status.
                        Tstatus = EPartFileStatus.PS_EMPTY;
                    }
                    return ret;
                }
            }
            catch (Exception ee)
            {

                global::Common.com.ClassLoger.Error("Emule", "PauseTask()" + ee.Message);
            }

            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// Status is reset to paused and polling stops even when the helper fails, as long as
        /// TaskId is 0, since there is no task to stop. The helper's result is still returned.
        /// </summary>
        public  override EmuleResult StopTask()
        {
            try
            {
                lock (locker)
                {
                    if (isDispose)
                        return EmuleResult.OPERATION_SUCCESS;
                    EmuleResult ret = EmuleDownHelper.StopTask(unchecked((UInt32)TaskId));
                    if (ret == EmuleResult.OPERATION_SUCCESS || TaskId == 0)
                    {
                        Tstatus = EPartFileStatus.PS_PAUSED;
                        Rate = 0;
                        RefDownStatus(false);
                    }
                    return ret;
                }
            }
            catch (Exception ee)
            {

                global::Common.com.ClassLoger.Error("Emule", "StopTask()" + ee.Message);
            }

            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// With no task id, only the leftover .part and .part.met files are removed, success is
        /// reported, and isdeleteFile is not used. A disposed instance returns FILEPATH_ERROR.
        /// </summary>
        public  override EmuleResult DeleteTask(bool isdeleteFile)
        {
            try
            {
                if (TaskId <= 0)
                {

                    try
                    {
                        string fileName = MusicInfo.MusicNo;
                        string fileFre = Path.Combine(SavePath, fileName);
                        if (File.Exists(fileFre + ".part"))
                            File.Delete(fileFre + ".part");
                        if (File.Exists(fileFre + ".part.met"))
                            File.Delete(fileFre + ".part.met");
                    }
                    catch (Exception ex1)
                    {
                        global::Common.com.ClassLoger.Error("Emule", "DeleteTask()" + ex1.Message);
                    }
                    return EmuleResult.OPERATION_SUCCESS;
                }
                lock (locker)
                {
                    if (isDispose)
                        return EmuleResult.FILEPATH_ERROR;
                    return EmuleDownHelper.DeleteTask(unchecked((UInt32)TaskId), isdeleteFile);
                }
            }
            catch (Exception ee)
            {

                global::Common.com.ClassLoger.Error("Emule", "DeleteTask()" + ee.Message);
            }

            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// Holds the current one-shot timer; timercall is created once and reused for every chain.
        /// </summary>
        Timer _timer;
        TimerCallback timercall;
        /// <summary>
        /// Every call increments pollRound, so any Compute chain started earlier sees a mismatched
        /// round and stops. True starts a timer that fires once immediately (due 0, period 0);
        /// false disposes the current one.
        /// </summary>
        private void RefDownStatus(bool isref)
        {
            if (timercall == null)
                timercall = new TimerCallback(Compute);
            pollRound++;
            if (isref)
            {
              
                  _timer = new Timer(timercall, pollRound, 0, 0);
                    
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                }
            }
        }

        int errorcount = 0;
        private volatile int pollRound;
        /// <summary>
        /// Each run reads the received size, sleeps two seconds, checks that its round is still
        /// current, and reads the size again.
        /// </summary>
        private void Compute(object state)
        {
            try
            {
                DateTime dt1 = DateTime.Now;
                EmuleResult ret1 = QueryTaskInfo();
                UInt64 reced1 = RecSize;
                System.Threading.Thread.Sleep(2000);
                // If RefDownStatus ran during the sleep, for example through pause, stop or a new
                // start, this chain ends here without touching status or Rate.
                if (!(state is int) || (int)state != pollRound)
                    return;
                EmuleResult ret2 = QueryTaskInfo();
                UInt64 reced2 = RecSize;



                DateTime dt2 = DateTime.Now;
                if (ret1 == EmuleResult.OPERATION_SUCCESS && ret2 == EmuleResult.OPERATION_SUCCESS)
                {
                    try
                    {
                        UInt64 byteLong = reced2 - reced1;
                        DateTime t1 = dt1;
                        DateTime t2 = dt2;
                        // Rate is in bytes per millisecond: 200000 bytes received over 2000 ms
                        // gives 100.
                        Rate = byteLong / (t2 - t1).TotalMilliseconds;
                    }
                    catch
                    {

                    }
                }

                // PS_AlwayDown, and PS_PushDown below, are treated as finished: the task is
                // deleted while its file is kept, TaskId is cleared, the status is set again after
                // the delete, DownAlwayed is raised, and polling ends without rescheduling.
                if (Tstatus == EPartFileStatus.PS_AlwayDown)
                {

                    global::Common.com.ClassLoger.DEBUG("歌曲下载完成PS_AlwayDown");
                    DeleteTask(false);
                    TaskId = 0;
                    Tstatus = EPartFileStatus.PS_AlwayDown;
                    if (DownAlwayed != null)
                        this.DownAlwayed(this, this);
                    Rate = 0;
                    _timer.Dispose();
                    return;
                
                }

                if (Tstatus == EPartFileStatus.PS_PushDown)
                {
                    global::Common.com.ClassLoger.DEBUG("歌曲下载完成PS_PushDown");
                    DeleteTask(false);
                    TaskId = 0;
                    Tstatus = EPartFileStatus.PS_PushDown;
                    if (DownAlwayed != null)
                        this.DownAlwayed(this, this);
                    Rate = 0;
                    _timer.Dispose();
                    return;
                
                }

                if (ret1 == EmuleResult.OPERATION_SUCCESS && ret2 == EmuleResult.OPERATION_SUCCESS)
                {
                    try
                    {
                        UInt64 byteLong = reced2 - reced1;
                        DateTime t1 = dt1;
                        DateTime t2 = dt2;
                        Rate = byteLong / (t2 - t1).TotalMilliseconds;
                    }
                    catch
                    {

                    }
                }
                // After completion, TaskId 0 makes a later ContinueTask start over through
                // DownloadToFile rather than resume a task that no longer exists.
                if (Tstatus == EPartFileStatus.PS_COMPLETE)
                {
                    global::Common.com.ClassLoger.DEBUG("歌曲下载完成PS_COMPLETE");
                    DeleteTask(false);
                    TaskId = 0;

                    if (this.DownLoadComplete != null)
                    {
                        global::Common.com.ClassLoger.DEBUG("ThunderDownLoader", "执行下载完成事件");
                        this.DownLoadComplete(this, this);
                    }
                    else
                        global::Common.com.ClassLoger.DEBUG("ThunderDownLoader", "无绑定下载完成事件");
                    Rate = 0;
                    _timer.Dispose();
                    return;
                }

                // With a zero status, a HEAD request checks the url. A 404 or 403 raises
                // DownUrlUnValid and ends polling, and any other code falls through.
                if ((int)Tstatus == 0)
                {
                    var code = this.GetHttpStatusCode();
                    if (code == HttpStatusCode.NotFound || code == HttpStatusCode.Forbidden)
                    {
                        if (DownUrlUnValid != null)
                            DownUrlUnValid(this, this);
                        return;
                    }
                }

                // The timer is disposed before the next step is chosen. PS_ERROR stops the task
                // and calls DownloadToFile(true), which resumes or recreates the task and starts a
                // new chain through RefDownStatus.
                _timer.Dispose();
                if (Tstatus == EPartFileStatus.PS_ERROR)
                {

                    global::Common.com.ClassLoger.Info("EmuleDownLoader", "下载失败", MusicInfo.MusicNo);
                    StopTask();
                    DownloadToFile(true);
                    return;
                }
               


            }
            catch (Exception)
            {

               

            }

            // Rescheduling happens only while the status is PS_EMPTY or zero and this chain's
            // round is current, including after a swallowed exception. Any other status ends
            // polling with Rate at 0.
            if ((Tstatus == EPartFileStatus.PS_EMPTY || (int)Tstatus == 0) && state is int && (int)state == pollRound)
            {
                _timer = new Timer(timercall, state, 0,0);
            }
            else
                Rate = 0;








        }

        /// <summary>
        /// A task that is not paused is stopped while holding the lock, before the flag is set, so
        /// StopTask's disposed check does not skip it. The status and timer are reset outside the
        /// lock.
        /// </summary>
        public override void Dispose()
        {
            lock (locker)
            {
                if (Tstatus != EPartFileStatus.PS_PAUSED)
                    StopTask();
                isDispose = true;
            }
            Tstatus = EPartFileStatus.PS_PAUSED;
            if (_timer != null)
                _timer.Dispose();


        
        }




        /// <summary>
        /// Sends a HEAD request to Url. An error response carried in a WebException still yields
        /// its code, other failures leave NotModified, and an empty Url returns 0. None of these
        /// match 404 or 403, so polling continues.
        /// </summary>
        private HttpStatusCode GetHttpStatusCode()
        {
            HttpStatusCode result = HttpStatusCode.NotModified;
            if (string.IsNullOrEmpty(Url))
            {
                return 0;
            }
            HttpWebResponse response = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "HEAD";

                response = request.GetResponse() as HttpWebResponse;
                result = response.StatusCode;
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response != null)
                    result = response.StatusCode;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Raised by Compute when the status becomes PS_AlwayDown or PS_PushDown.
        /// </summary>
        public override event DownLoadHandler DownAlwayed;

        public override bool IsHasDownAlwayed()
        {
            return DownAlwayed != null;
        }
    }
}
