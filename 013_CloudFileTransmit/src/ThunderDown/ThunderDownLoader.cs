/*
 * Drives one download through the native thunder.dll engine and reports its outcome through
 * events. DownloadToFile checks the drive, keeps or clears any finished or partial file, and
 * creates or resumes a native task over several attempts. Setting RefDownStatus to true then
 * starts a one-shot timer whose Compute callback samples progress twice, two seconds apart,
 * derives Rate, and reacts to completion, stalls, dead links or repeated failure before re-arming
 * itself. Native calls and the isDispose flag are guarded by locker, which methods re-enter when
 * they call one another. After Dispose the public operations return early.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Cloud.FileTransmit.DownManage;
using Cloud.FileTransmit.EmuleDownLoad;

namespace Cloud.FileTransmit.ThunderDown
{
    public class ThunderDownLoader : DownLoaderAbs 
    {
        /// <summary>
        /// Counts Compute ticks seen in a failed, error or unknown state; on the sixth since the
        /// last reset the task is rebuilt and the count goes back to zero.
        /// </summary>
        private int errorcount;
        /// <summary>
        /// Serialises native task calls and reads of isDispose; Monitor locks are re-entrant, so
        /// ContinueTask calling DownloadToFile, or DownloadToFile calling QueryTaskInfo, does not
        /// deadlock.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Delegate to Compute, created on the first use of the RefDownStatus setter and reused for
        /// every new timer.
        /// </summary>
        private TimerCallback timercall;
        
        /// <summary>
        /// Set once by Dispose; afterwards the locked sections return at once without calling the
        /// engine.
        /// </summary>
        private bool isDispose;
        /// <summary>
        /// Starts true, but no timer exists until the setter runs, so polling begins only when true
        /// is assigned, as DownloadToFile does when isDownNow is set.
        /// </summary>
        private bool _isref = true;

        /// <summary>
        /// 定时器
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Assigning true creates a timer with due time 0 and period 0, which runs Compute once
        /// right away on a thread-pool thread; Compute then re-arms itself. Assigning false
        /// disposes the current timer.
        /// </summary>
        private bool RefDownStatus //定时更新状态
        {
            get { return _isref; }
            set
            {
                _isref = value;
                if (timercall == null)
                {
                    timercall = new TimerCallback(Compute);
                }
                if (_isref)
                {
                    _timer = new Timer(timercall, null, 0, 0);
                }
                else
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                    }
                }
            }
        }

        public ThunderDownLoader(string url, string savePath, MusicDownLoadInfo m)
            : base(url, savePath, m)
        {


        }

        public override event DownLoadHandler DownLoadComplete;

        public override event DownLoadHandler DownLoadFailed;

        public override event DownLoadHandler DownUrlUnValid;//下载url失效

        public override event DownLoadHandler DownAlwayed; //当前播放过程中断开下载 

        public override event DownLoadHandler p2pDownError;

        /// <summary>
        /// Each IsHas method reports whether at least one handler is attached to the matching
        /// event.
        /// </summary>
        public override bool IsHasDownEvent()
        {
            if (DownLoadComplete != null)
            {
                return true;
            }
            return false;
        }

        public override bool IsHasDownFailedEvent()
        {
            if (DownLoadFailed != null)
            {
                return true;
            }
            return false;
        }

        public override bool IsHasDownUrlUnValid()
        {
            if (DownUrlUnValid != null)
            {
                return true;
            }
            return false;
        }

        public override bool IsHasDownAlwayed()
        {
            if (DownAlwayed != null)
            {
                return true;
            }
            return false;
        }

        public override bool IsHasp2pDownError()
        {
            if (p2pDownError != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="isDownNow">是否立即开始下载</param>
        /// <returns></returns>
        public override EmuleResult DownloadToFile(bool isDownNow)
        {
            // Reset here so the 60-second stall window in Compute counts from the latest start or
            // restart.
            start_reqtime = global::Common.com.Utils.GetUnixTime();
            bool ret = false;

            // The local file is named by the music number alone, with no extension added.
            string fileName = MusicInfo.MusicNo;

            string path = Path.Combine(SavePath, fileName); //完整文件路径名
            lock (locker)
            {
                if (isDispose)
                {
                    return EmuleResult.OPERATION_ERROR;
                }
                try
                {
                    //下载前检查磁盘是否存在
                    bool hasThisDriver = false;
                    // Compares the first three characters of SavePath, a drive letter, colon and
                    // backslash, with each logical drive root, ignoring case. A SavePath shorter
                    // than three characters throws inside the empty catch, leaving hasThisDriver
                    // false, so FILEPATH_ERROR is returned.
                    try
                    {
                        foreach (string s in Environment.GetLogicalDrives())
                        {
                            if (s.ToLower() == SavePath.Substring(0, 3).ToLower())
                            {
                                hasThisDriver = true;
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                    if (!hasThisDriver)
                    {
                        ToolInfo = "歌曲下载路径对应的磁盘可能不存在";
                        return EmuleResult.FILEPATH_ERROR;
                    }

                    if (!global::Common.com.ValidHelper.IsNull(SavePath) && !Directory.Exists(SavePath))
                    {
                        Directory.CreateDirectory(SavePath);
                    }

                    // A finished file is recognised only by its length matching
                    // MusicInfo.MusicSize: completion is then raised synchronously and FILE_EXISTS
                    // returned without creating a task. A file of any other length is deleted so
                    // the engine starts from nothing.
                    if (File.Exists(path)) //如果文件路径存在
                    {
                        var fi = new FileInfo(path);
                        long fileLen = fi.Length;
                        if (MusicInfo.MusicSize == fileLen)
                        {
                            Tstatus = EPartFileStatus.PS_COMPLETE;
                            Rate = 0;

                            if (DownLoadComplete != null)
                            {
                                DownLoadComplete(this, this);
                            }
                            return EmuleResult.FILE_EXISTS;
                        }
                        else //大小不一致，删除此文件
                        {
                            File.Delete(path);
                        }
                    }

                    int i = 0;


                    // Up to five attempts: i is raised before each try and the loop repeats while
                    // the try failed and i is at most 4. After a failed fourth or fifth try the
                    // engine temp file is deleted, so the fifth try creates a fresh task instead
                    // of resuming.
                    do
                    {
                        i = i + 1;
                        
                        //判断此文件的临时文件是否存在,迅雷会在文件名后面自动加上".td"
                        bool pbResult = false;
                        // The engine looks for the path with .td appended; a true result means a
                        // partial download can be resumed.
                        ThunderDownHelper.IsXunleiTempFileExist(path, ref pbResult);

                     
                        long id = 0;
                        //上传源原始文件URL作为参考地址
                        string referUrl = Url.Replace("http://", "");
                        // Drops the http prefix, keeps the text up to and including the first
                        // slash, then rebuilds it with the prefix and appends MD5, giving scheme
                        // and host with the hash as path. With no slash left, IndexOf gives -1,
                        // the kept part is empty and the result is the prefix followed by MD5.
                        referUrl = "http://" + referUrl.Substring(0, referUrl.IndexOf("/") + 1) + MD5;
                        
                        if (pbResult)
                        {
                            ret = ThunderDownHelper.ContinueTaskFromPartFile(Url, referUrl, ref  id, isDownNow, SavePath, fileName);
                        }
                        else
                        {
                            // With no engine temp entry, leftover .td and .td.cfg files are
                            // removed first so CreateTask starts from nothing.
                            if (File.Exists(path + ThunderDownHelper.PartPostfix))
                            {
                                File.Delete(path + ThunderDownHelper.PartPostfix);
                            }
                            if (File.Exists(path + ThunderDownHelper.RecordPostfix))
                            {
                                File.Delete(path + ThunderDownHelper.RecordPostfix);
                            }
                            
                            ret = ThunderDownHelper.CreateTask(Url, referUrl, SavePath, fileName, ref  id, isDownNow);
                        }

                        // TaskId takes the id from the latest attempt, even a failed one.
                        TaskId = id;
                        if (!ret && i > 3)
                        {
                            bool pbResult1 = false;
                            ThunderDownHelper.IsXunleiTempFileExist(path, ref pbResult1);
                            if (pbResult1)
                            {
                                ThunderDownHelper.DeleteXunleiTempFile(path);
                            }
                        }
                    } while (!ret && i <= 4);
                }
                catch (Exception)
                {
                    // Any exception, including one from file deletion, ends the attempts and leads
                    // to OPERATION_ERROR.
                    ret = false;
                }

                // Only a created task with a positive id is marked initialised, queried once for
                // status and sizes and, when downloading now, given a polling timer; a paused task
                // gets no timer until ContinueTask rebuilds it.
                if (TaskId > 0 & ret) //创建成功执行
                {
                    IsInit = true; //如果为下载线程暂停状态更改为false
                    QueryTaskInfo();
                    if (isDownNow)
                    {
                        RefDownStatus = true;
                    }
                }
            }

            if (!ret)
            {
                return EmuleResult.OPERATION_ERROR;
            }
            return EmuleResult.OPERATION_SUCCESS;
        }

        /// <summary>
        /// 停止任务
        /// </summary>
        /// <returns></returns>
        public override EmuleResult StopTask()
        {
            try
            {
                lock (locker)
                {
                    if (isDispose)
                    {
                        return EmuleResult.OPERATION_SUCCESS;
                    }
                    // The engine is asked to stop even when TaskId is 0. Local state becomes
                    // paused and polling stops when the engine returns 0 or there was no task, yet
                    // the returned result depends only on the engine's reply.
                    int res = ThunderDownHelper.StopTask(TaskId);
                    if (res == 0 || TaskId == 0)
                    {
                        Tstatus = EPartFileStatus.PS_PAUSED;
                        Rate = 0;
                        RefDownStatus = false;
                    }
                    return res == 0 ? EmuleResult.OPERATION_SUCCESS : EmuleResult.OPERATION_ERROR;
                }
            }
            catch (Exception)
            {

            }

            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        /// <returns></returns>
        public override EmuleResult DeleteTask(bool isdeleteFile)
        {
            try
            {
                var fileName = MusicInfo.MusicNo;
                var path = Path.Combine(SavePath, fileName);
                // With no task id, only the engine temp file for the path is cleared, outside the
                // lock and even after Dispose, and success is returned.
                if (TaskId <= 0)
                {
                    try
                    {
                        bool pbResult = false;
                        ThunderDownHelper.IsXunleiTempFileExist(path, ref pbResult);
                        if (pbResult)
                        {
                            ThunderDownHelper.DeleteXunleiTempFile(path);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return EmuleResult.OPERATION_SUCCESS;
                }
                lock (locker)
                {
                    if (isDispose)
                    {
                        // After Dispose this branch reports FILEPATH_ERROR, not success.
                        return EmuleResult.FILEPATH_ERROR;
                    }
                    // Only after the engine deletes the task is the state set to paused, the temp
                    // file optionally removed and polling stopped; a failed delete changes nothing
                    // locally.
                    bool ret = ThunderDownHelper.DeleteTask(TaskId);
                    if (ret)
                    {
                        Tstatus = EPartFileStatus.PS_PAUSED;
                        if (isdeleteFile)
                        {
                            bool pbResult = false;
                            ThunderDownHelper.IsXunleiTempFileExist(path, ref pbResult);
                            if (pbResult)
                            {
                                ThunderDownHelper.DeleteXunleiTempFile(path);
                            }
                        }
                        RefDownStatus = false;
                    }
                    return ret ? EmuleResult.OPERATION_SUCCESS : EmuleResult.OPERATION_ERROR;
                }
            }
            catch (Exception ex)
            {
                global::Common.com.ClassLoger.DEBUG("Emule", "DeleteTask()" + ex.Message);
            }
            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// 继续任务
        /// </summary>
        /// <returns></returns>
        public override EmuleResult ContinueTask()
        {
            try
            {
                // Without a task id, continuing means starting a fresh download.
                if (TaskId == 0)
                {
                    return DownloadToFile(true);
                }
                lock (locker)
                {
                    if (isDispose)
                    {
                        return EmuleResult.OPERATION_SUCCESS;
                    }
                    var fileName = MusicInfo.MusicNo;
                    var tempFileName = Path.Combine(SavePath, fileName); //完整路径的二进制文件名
                    //重新进行操作
                    string referUrl = Url.Replace("http://", "");
                    referUrl = "http://" + referUrl.Substring(0, referUrl.IndexOf("/") + 1) + MD5;
                    // Rebuilds the task: the engine data file is updated with the current Url and
                    // reference, the old task is deleted, and DownloadToFile(true) makes a new
                    // one, re-entering the lock. Because of the && the delete is skipped when the
                    // update fails, and either failure returns TASKID_ERROR.
                    if (ThunderDownHelper.UpdateDataFile(tempFileName, Url, referUrl) == 0 &&
                    ThunderDownHelper.DeleteTask(TaskId))
                    {
                        EmuleResult result = DownloadToFile(true);
                        if (result != EmuleResult.OPERATION_SUCCESS)
                        {
                            // FILE_EXISTS counts as success because the file is already complete;
                            // other failures pass through.
                            return result == EmuleResult.FILE_EXISTS ? EmuleResult.OPERATION_SUCCESS : result;
                        }
                        // PS_EMPTY is the state QueryTaskInfo uses for analysing, preparing and
                        // downloading, set here without waiting for the next poll.
                        Tstatus = EPartFileStatus.PS_EMPTY;
                        return EmuleResult.OPERATION_SUCCESS;
                    }
                    else
                    {
                        return EmuleResult.TASKID_ERROR;
                    }
                }
            }
            catch (Exception ex)
            {
                global::Common.com.ClassLoger.Error("ThunderDownLoader", "PauseTask()" + ex.Message);
            }
            return EmuleResult.OPERATION_ERROR;
        }

        /// <summary>
        /// 释放下载对象资源
        /// </summary>
        public override void Dispose()
        {
            // Stops the engine task unless already paused, stops polling, then marks the object
            // disposed under the lock so later calls return early.
            if (Tstatus != EPartFileStatus.PS_PAUSED)
            {
                StopTask();
            }
            Tstatus = EPartFileStatus.PS_PAUSED;
            RefDownStatus = false;
            if (_timer != null)
            {
                _timer.Dispose();
            }
            lock (locker)
            {
                isDispose = true;
            }
        }


        #region 下载状态处理

        /// <summary>
        /// 检查链接是否有效，无法访问文件
        /// </summary>
        /// <returns></returns>
        private HttpStatusCode GetHttpStatusCode()
        {
            // Starts as NotModified, which is returned when the request fails without any HTTP
            // response; an empty Url returns 0. A WebException carrying a response yields that
            // response's status, such as 404.
            HttpStatusCode retcode = HttpStatusCode.NotModified;
            if (string.IsNullOrEmpty(Url))
            {
                return 0;
            }
            HttpWebResponse res = null;
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Url);
                // HEAD fetches only the status and headers, not the file body.
                req.Method = "HEAD";
                res = req.GetResponse() as HttpWebResponse;
                retcode = res.StatusCode;

            }
            catch (WebException error)
            {
                res = error.Response as HttpWebResponse;
                if (res != null)
                {
                    retcode = res.StatusCode;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (res != null) res.Close();
            }
            return retcode;
        }

        private EmuleResult QueryTaskInfo()
        {
            bool bRet = true;
            try
            {
                lock (locker)
                {
                    if (isDispose)
                    {
                        return EmuleResult.OPERATION_SUCCESS;
                    }

                    long llStatus = 0;
                    ulong llFileSize = FileSize;
                    ulong llRecvSize = RecSize;

                    bRet = ThunderDownHelper.GetTaskInfo(ref llFileSize, ref llRecvSize, ref llStatus, TaskId);

                    // While the state is PS_AlwayDown or PS_PushDown the engine status is not
                    // applied, so those states survive polling until Compute handles them.
                    // Otherwise code 0 maps to ready, 1 to 3 to PS_EMPTY, 10 to paused, 11 to
                    // complete and 12 to failed; any other code leaves the state unchanged.
                    if (Tstatus != EPartFileStatus.PS_AlwayDown && Tstatus != EPartFileStatus.PS_PushDown)
                    {
                        switch (llStatus)
                        {
                            case 0://任务初始化中
                                Tstatus = EPartFileStatus.PS_READY;
                                break;
                            case 1:// 正在分析文件
                            case 2:// 任务准备中
                            case 3:// 任务下载中
                                Tstatus = EPartFileStatus.PS_EMPTY;
                                break;
                            case 10:// 任务暂停中
                                Tstatus = EPartFileStatus.PS_PAUSED;
                                break;
                            case 11:// 任务已完成
                                Tstatus = EPartFileStatus.PS_COMPLETE;
                                break;
                            case 12:// 任务失败
                                global::Common.com.ClassLoger.Info("QueryTaskInfo", "status:" + llStatus);
                                Tstatus = EPartFileStatus.PS_Failed;
                                break;
                            default:
                                break;
                        }
                    }
                    // Sizes are stored only when the native call reports success, so a failed
                    // query keeps the previous values.
                    if (bRet)
                    {
                        FileSize = llFileSize;
                        RecSize = llRecvSize;
                    }
                }
            }
            catch (Exception ex)
            {
                global::Common.com.ClassLoger.Error("CloudClient", ex.Message);
            }
            return bRet ? EmuleResult.OPERATION_SUCCESS : EmuleResult.OPERATION_ERROR;
        }


        /// <summary>
        /// 实时跟踪-迅雷
        /// </summary>
        /// <param name="state"></param>
        private void Compute(object state)
        {
            try
            {
                // The timer fires only once, so it is disposed on entry and the final block
                // creates the next one. Each early return skips re-arming, except that paths
                // calling DownloadToFile(true) start a fresh timer there.
                if (_timer != null)
                {
                    _timer.Dispose();//定时更新下载进度
                }

                DateTime t = DateTime.Now;
  
                // Two samples two seconds apart; the state from the later sample drives the checks
                // below.
                EmuleResult eRet = QueryTaskInfo();
                ulong u32Usize = RecSize;
                Thread.Sleep(2000);
                EmuleResult eRe2 = QueryTaskInfo();
                ulong u32Usize2 = RecSize;
                DateTime t2 = DateTime.Now;

                // PS_AlwayDown and PS_PushDown both delete the engine task but keep the file,
                // clear TaskId and raise DownAlwayed; the state is set again because DeleteTask
                // sets PS_PAUSED.
                if (Tstatus == EPartFileStatus.PS_AlwayDown)
                {
                    global::Common.com.ClassLoger.DEBUG("歌曲下载完成PS_AlwayDown");
                    DeleteTask(false);
                    TaskId = 0;
                    Tstatus = EPartFileStatus.PS_AlwayDown;
                    if (DownAlwayed != null)
                    {
                        DownAlwayed(this, this);
                    }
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
                    {
                        DownAlwayed(this, this);
                    }
                    Rate = 0;
                    _timer.Dispose();
                    return;
                }

                // Rate is the growth in received size divided by elapsed milliseconds: for
                // example, 200000 gained over 2000 ms gives 100. If either query failed, the
                // previous Rate is kept.
                if (eRet == EmuleResult.OPERATION_SUCCESS && eRe2 == EmuleResult.OPERATION_SUCCESS)
                {
                        try
                        {
                            ulong useLen = u32Usize2 - u32Usize; //2秒接收到的数据
                            Rate = useLen/(t2 - t).TotalMilliseconds;
                        }
                        catch
                        {                                
                        }                        
                }

                // Completion deletes the engine task but not the file and clears TaskId, so a
                // later DeleteTask only clears temp files. PS_COMPLETE is restored after
                // DeleteTask overwrote it with PS_PAUSED.
                if (Tstatus == EPartFileStatus.PS_COMPLETE) //如果已经下载完成了
                {
                    global::Common.com.ClassLoger.DEBUG("歌曲下载完成PS_COMPLETE");
                    DeleteTask(false);
                    TaskId = 0;
                    Tstatus = EPartFileStatus.PS_COMPLETE;
                    if (DownLoadComplete != null)
                    {
                        global::Common.com.ClassLoger.DEBUG("ThunderDownLoader", "执行下载完成事件");
                        DownLoadComplete(this, this);
                    }
                    else
                    {
                        global::Common.com.ClassLoger.DEBUG("ThunderDownLoader", "无绑定下载完成事件");
                    }
                    Rate = 0;
                    _timer.Dispose();
                    return;
                }
                
                //如果链接失效
                if (Tstatus == EPartFileStatus.PS_READY)
                {
                    // The link is probed only while the task is still initialising; a 404 or 403
                    // raises DownUrlUnValid and ends polling, while other codes carry on.
                    HttpStatusCode code = GetHttpStatusCode();
                    if (code == HttpStatusCode.NotFound || code == HttpStatusCode.Forbidden)
                    {
                        if (DownUrlUnValid != null)
                        {
                            DownUrlUnValid(this, this);
                        }
                        return;
                    }
                }
            
                if (Rate > 0)
                {
                    // Any positive rate clears the stall counter.
                    Zero_Times = 0; //速度归零
                }

                // A stall is a zero Rate more than 60 seconds after start_reqtime; each stall
                // resets that time, so the counter rises at most once a minute. The second stall
                // in a row restarts the task through StopTask and ContinueTask, whose
                // DownloadToFile starts a new timer. On other stalls, a GET probe that meets an
                // HTTP error raises DownUrlUnValid and ends polling.
                if (Rate == 0 && (start_reqtime + 60) < global::Common.com.Utils.GetUnixTime())
                {
                    global::Common.com.ClassLoger.DEBUG("thunderdownloader", new[] { Url, MusicInfo.MusicNo });
                    start_reqtime = global::Common.com.Utils.GetUnixTime();

                    this.Zero_Times = this.Zero_Times + 1;

                    try
                    {

                        if (this.Zero_Times == 2) //速度0大于3分钟
                        {
                            //重启
                            this.Zero_Times = 0;
                            global::Common.com.ClassLoger.DEBUG("thunderdownloader", new[] { "长期下载速度为零从新启动", global::Common.com.ValidHelper.ToStr(MusicInfo.ID) });
                            StopTask();
                            ContinueTask();
                            return;
                        }
                        else if (!this.GET(this.Url))
                        {
                            global::Common.com.ClassLoger.DEBUG("thunderdownloader",new[] { "下载链接过期", global::Common.com.ValidHelper.ToStr(MusicInfo.ID), Url });
                            this.DownUrlUnValid(this, this);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        global::Common.com.ClassLoger.Error("ThunderDownLoader", ex.Message);
                    }
                }

                // Failed, error and unknown states are counted once per tick. On the sixth, the
                // engine failure code is logged and DownLoadFailed raised. Then, for code 302 with
                // a subscriber, DownUrlUnValid is raised and polling ends; otherwise the task is
                // stopped, deleted and downloaded again, which starts a new timer.
                if (Tstatus == EPartFileStatus.PS_Failed || Tstatus == EPartFileStatus.PS_ERROR || Tstatus == EPartFileStatus.PS_UNKNOWN)
                {
                    errorcount++;
                    if (errorcount > 5)
                    {
                        errorcount = 0;
                        long status = 0;
                        ThunderDownHelper.GetFailureTaskDetail(ref status, TaskId);//失败状态下查询详细原因
                        global::Common.com.ClassLoger.DEBUG("CloudClient", new[] { "DownLoader.Compute", "下载失败 failcode=" + status, Url });
                        Console.WriteLine("DownLoader.Compute", "下载失败 failcode=" + status, Url);
                        if (DownLoadFailed != null)
                        {
                            DownLoadFailed(this, this);
                        }

                        if (DownUrlUnValid != null && status == 302)
                        {
                            DownUrlUnValid(this, this);
                            return;
                        }
                        StopTask();
                        DeleteTask(false);
                        DownloadToFile(true);
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Re-arms while downloading or initialising, or while fewer than five error ticks are
            // counted, and only if RefDownStatus is still true, so a StopTask, DeleteTask or
            // Dispose during the tick ends polling. Otherwise Rate is zeroed.
            if (Tstatus == EPartFileStatus.PS_EMPTY ||Tstatus == EPartFileStatus.PS_READY|| errorcount < 5)
            {
                if (RefDownStatus)
                {
                    _timer = new Timer(timercall, null, 0, 0);
                    return;
                }
            }
            Rate = 0;
        }

        /// <summary>
        /// Returns false only when the request fails with a protocol error, that is, the server
        /// answered with an HTTP error status. Success, timeouts and other failures all return
        /// true, and only the first line of the body is read.
        /// </summary>
        public bool GET(string url, int timeout = 5000)
        {
            bool ret = true;
            try
            {
                var Req = (HttpWebRequest)WebRequest.Create(url);
                Req.Method = "GET";
                Req.Timeout = timeout;
                var res = (HttpWebResponse)Req.GetResponse();
                var streamReceive = res.GetResponseStream();
                var streamReader = new StreamReader(streamReceive, Encoding.UTF8);
                string str1 = streamReader.ReadLine();
                if (!global::Common.com.ValidHelper.IsNull(str1)) //成功返回200
                {
                    ret = true;
                }
                streamReader.Close();
                res.Close();
                streamReceive.Close();
            }
            catch (WebException wex)//失效返回400
            {

                if (wex.Status == WebExceptionStatus.ProtocolError) //协议错误
                {
                    ret = false;
                }

            }
            return ret;
        }

        #endregion
    }
}
