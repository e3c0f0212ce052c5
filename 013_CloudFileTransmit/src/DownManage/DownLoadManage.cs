/*
 * Keeps one shared download manager that holds the queue of download tasks, indexes each task by a
 * key built from its music info, and reports totals such as speed and active counts.
 * InitDownEngine first sets Engine and starts that engine; AddTask then builds a loader of the
 * matching kind, and AddTaskP2P always builds a p2p loader. New tasks enter the queue either
 * through the dispatcher captured when Instance is first read or directly on the caller's thread,
 * always under the write lock. ContinueTask attaches the manager's handlers to a task, and those
 * handlers forward to the public events; on completion the task is removed from the queue. Rate,
 * buffer, job-limit and auto-start settings are read from and written to EmuleSet.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Common.com;
using Cloud.FileTransmit.Common;
using Cloud.FileTransmit.EmuleDownLoad;
using Cloud.FileTransmit.ThunderDown;
using System.Windows.Threading;
using Cloud.FileTransmit.p2pDown;

namespace Cloud.FileTransmit.DownManage
{
    public class DownLoadManage : IDisposable
    {

        #region   自动开始锁

        private object lockerAutoStar = new object();
        /// <summary>
        /// Static lock used only by the Instance getter so that two threads reading Instance at the
        /// same time cannot both create a manager.
        /// </summary>
        private static object objLocker = new object();

        #endregion
        #region   下载锁

        /// <summary>
        /// Reader/writer lock for _downList, _downDict and _downabsDict together: ChangeDownList
        /// takes it for writing, and the three getters below take it for reading.
        /// </summary>
        ReaderWriterObjectLocker downloadListSync = new ReaderWriterObjectLocker();

        /// <summary>  
        /// 对下载队列进行读取/写入锁  
        /// </summary>  
        public IDisposable LockDownloadList(bool lockForWrite)
        {
            if (lockForWrite)
                return downloadListSync.LockForWrite();
            else
                return downloadListSync.LockForRead();
        }

        #endregion
        #region   完成锁

        ReaderWriterObjectLocker completeListSync = new ReaderWriterObjectLocker();

        /// <summary>  
        /// 对完成队列进行读取/写入锁  
        /// </summary>  
        public IDisposable LockCompleteList(bool lockForWrite)
        {
            if (lockForWrite)
                return completeListSync.LockForWrite();
            else
                return completeListSync.LockForRead();
        }

        #endregion

        /// <summary>
        /// delete is an alias of remove, so the two values compare equal and both take the remove
        /// branch in ChangeDownList; edit changes nothing there.
        /// </summary>
        public enum ListOp
        {
            add,
            edit,
            remove,
            delete = remove
        }
        /// <summary>
        /// Signature of the lambda handed to Dispatcher.Invoke in DownListOp; it carries only the
        /// task and the operation, so the index travels through the closure.
        /// </summary>
        private delegate void ListOpHandeler(DownLoaderAbs dl, ListOp op);

        #region   变量和事件声明

        /// <summary>
        /// The ordered list and the two dictionaries are kept in step by ChangeDownList: an add
        /// writes all three, and a remove deletes from all three.
        /// </summary>
        private ObservableCollection<DownLoaderAbs> _downList = new ObservableCollection<DownLoaderAbs>();
        private Dictionary<string, MusicDownLoadInfo> _downDict = new Dictionary<string, MusicDownLoadInfo>();
        public Dictionary<string, DownLoaderAbs> _downabsDict = new Dictionary<string, DownLoaderAbs>();

        public event NotValidHandler OnNotValidHandler;
        
        public event DownLoadHandler OnDownComplete;
        public event DownLoadHandler OnDownFaild;
        public event DownLoadHandler OnDownAlwayed;
        public event DownLoadHandler p2pDownError;
       
        private static DownLoadManage _instance;
        #endregion
        #region   构造函数

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the thread running this constructor, so the
        /// thread that first reads Instance becomes the thread that later DownListOp calls run on.
        /// </summary>
        private DownLoadManage() {
            this.dis = Dispatcher.CurrentDispatcher;
       
        }

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops a second thread that waited on objLocker from replacing it.
        /// </summary>
        public static DownLoadManage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (objLocker)
                    {
                        if (_instance == null)
                        {
                            _instance = new DownLoadManage();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion
        #region   下载队列操作

        private Dispatcher dis;
        private delegate void adddel(DownLoaderAbs dl, bool isStart);

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this returns only after ChangeDownList has run on
        /// the dispatcher's thread; index is captured by the lambda because ListOpHandeler has no
        /// slot for it.
        /// </summary>
        private void DownListOp(DownLoaderAbs dl, ListOp op,int index=-1)
        {
          
            dis.Invoke(new ListOpHandeler((param,opm) =>
            {
                ChangeDownList(param, opm ,index);
            }), dl, op);


        }

        /// <summary>
        /// Builds the key and applies the operation under the write lock. Example: MusicID 42 with
        /// FileType "1" gives "42_1"; FileType "3" with MovieType 2 gives "42_2_3"; FileType "4"
        /// gives "42_4" whatever the MovieType. A null MusicInfo throws here and ends up in the
        /// catch below.
        /// </summary>
        public void ChangeDownList(DownLoaderAbs dl, ListOp op,int index=-1)
        {
            using (LockDownloadList(true))
            {
                try
                {
                    string miuscinfoid = dl.MusicInfo.MusicID + "_" + dl.MusicInfo.FileType;
                    if (dl.MusicInfo.FileType == "3")
                    {
                        miuscinfoid = dl.MusicInfo.MusicID + "_" + dl.MusicInfo.MovieType + "_" + dl.MusicInfo.FileType;
                    }
                    if (dl.MusicInfo.FileType == "4")
                    {
                        miuscinfoid = dl.MusicInfo.MusicID + "_4";
                    }
                    switch (op)
                    {
                        case ListOp.add:
                            // A negative index appends. An index larger than Count makes Insert
                            // throw, and the catch logs it, so the task is then neither in the
                            // list nor in either dictionary.
                            if (index < 0)
                            {
                                _downList.Add(dl);
                            }
                            else
                            {
                                _downList.Insert(index, dl);
                            }
                            // The indexer overwrites any entry with the same key, so a second task
                            // with an equal key replaces the first in both dictionaries while both
                            // tasks stay in the list.
                            _downabsDict[miuscinfoid] = dl;
                            _downDict[miuscinfoid] = dl.MusicInfo;
                            break;
                        case ListOp.edit:
                            break;
                        case ListOp.remove:
                            // Removal from the list goes by reference. The key checks keep a
                            // missing key from mattering, so removing a task twice is harmless.
                            _downList.Remove(dl);
                            if (_downabsDict.Keys.Contains(miuscinfoid))
                            {
                                _downabsDict.Remove(miuscinfoid);
                            }
                            if (_downDict.Keys.Contains(miuscinfoid))
                            {
                                _downDict.Remove(miuscinfoid);
                            }
                            break;
                        default:
                            break;


                    }

                }
                catch (Exception ex)
                {

                    // Errors are logged and swallowed, so callers of add or remove get no sign
                    // that the operation failed.
                    ClassLoger.Error("CloudClient", new string[] { "DownLoadManage", "DownListOp()" + ex.Message });

                }
            }
        }

        #endregion
        #region   得到队列和总数

        /// <summary>
        /// 下载队列
        /// </summary>
        public ObservableCollection<DownLoaderAbs> DownList
        {

            get
            {
                // The read lock is released as soon as the reference is returned; it does not
                // cover the caller's later enumeration or changes to the collection.
                using (LockDownloadList(false))
                {
                    return _downList;
                }
            }

        }

        /// <summary>
        ///  下载队列
        /// </summary>
        public Dictionary<string, MusicDownLoadInfo> DownDict
        {

            get
            {
                using (LockDownloadList(false))
                {
                    return _downDict;
                }
            }

        }

        /// <summary>
        /// 下载队列
        /// </summary>
        public Dictionary<string, DownLoaderAbs> DownAbsDict
        {
            get
            {
                using (LockDownloadList(false))
                {
                    return _downabsDict;
                }
            }
        }


        /// <summary>  
        /// 下载速度总和  
        /// </summary>  
        public double TotalRate
        {
            // Adds up Rate for tasks in PS_EMPTY or PS_COMPLETING and stops after MaxJobs matches.
            // Example: MaxJobs 3 and five matching tasks with rates 10, 20, 30, 40, 50 give 60.
            get
            {
                double totalrate = 0;
                int start = 0;
                try
                {
                    foreach (DownLoaderAbs dl in DownList)
                    {
                        if ((dl.Tstatus ==EPartFileStatus.PS_EMPTY ||
                            dl.Tstatus == EPartFileStatus.PS_COMPLETING))
                        {
                            start++;
                            totalrate += dl.Rate;
                        }

                        // The check runs after every item, matched or not, so with MaxJobs at 0 or
                        // below the loop stops after the first task.
                        if (start >= MaxJobs)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {

                }

                return totalrate;
            }
        }
        /// <summary>
        /// p2p下载速度总和
        /// </summary>
        public double TotalRatep2p
        {
            get
            {
                double totalrate = 0;

                // Only p2p tasks (DownType 2) that are in PS_EMPTY with P2PState 1 count here, and
                // unlike TotalRate there is no MaxJobs cap. The deferred query is enumerated
                // twice, once by Count and once by foreach.
                var list = from a in DownList
                           where a.DownType == 2 && a.Tstatus == EPartFileStatus.PS_EMPTY && a.P2PState == 1
                           select a;
                if (list.Count() > 0)
                {
                    foreach (DownLoaderAbs dl in list)
                    {
                        totalrate += dl.Rate;
                    }
                }


                return totalrate;
            }
        }

        /// <summary>  
        /// 下载中数目  
        /// </summary>  
        public int ActiveCount
        {
            get
            {
                uint totalcount = 0;
                // For the Emule engine the count comes from the engine itself and queuecount is
                // thrown away. For every other Engine value the queue is scanned: tasks in READY,
                // EMPTY or PushDown are counted unless their OpType is 2, and counting stops at
                // MaxJobs.
                var engtype = Engine;

                switch (engtype)
                {
                    case DownLoadEngine.EmuleEngine:
                        uint queuecount = 0;
                        try
                        {
                            EmuleDownHelper.GetTaskCount(ref totalcount, ref queuecount);

                        }
                        catch (Exception ex)
                        {


                            // If the engine call fails, totalcount stays 0, so the property
                            // reports no active tasks.
                            ClassLoger.Error("CloudClient", "Emule.GetTaskCount()" + ex.Message);
                        }
                        break;
                    case DownLoadEngine.ThunderEngine:
                    default:
                        for (int i = 0; i < DownList.Count; i++)
                        {
                            DownLoaderAbs dl = DownList[i];
                            if (dl.Tstatus == EPartFileStatus.PS_READY ||
                           ((dl.Tstatus == EPartFileStatus.PS_EMPTY ||
                            dl.Tstatus == EPartFileStatus.PS_PushDown)))
                            {
                                if (dl.MusicInfo.OpType != 2)
                                {
                                    totalcount++;
                                }
                            }

                            if (totalcount >= MaxJobs)
                            {
                                break;
                            }
                        }
                        break;
                }

                return Convert.ToInt32(totalcount);

            }
        }
        /// <summary>
        /// 自动下载数量
        /// </summary>
        public int AutoActiveCount
        {
            get
            {
                // Counts only tasks with OpType 1 in the same three states that ActiveCount uses,
                // with the same cap at MaxJobs.
                uint totalcount = 0;
                var engtype = Engine;

                for (int i = 0; i < DownList.Count; i++)
                {
                    DownLoaderAbs dl = DownList[i];
                    if (dl.Tstatus == EPartFileStatus.PS_READY ||
                   ((dl.Tstatus == EPartFileStatus.PS_EMPTY ||
                    dl.Tstatus == EPartFileStatus.PS_PushDown)))
                    {
                        if (dl.MusicInfo.OpType == 1)
                        {
                            totalcount++;
                        }
                    }

                    if (totalcount >= MaxJobs)
                    {
                        break;
                    }
                }

                return Convert.ToInt32(totalcount);
            }
        }

        /// <summary> 
        /// 持久下载数量
        /// </summary>
        public int ActiveAlwayDownCount
        {
            get
            {
                // Counts tasks with OpType 2. Unlike the other counts it leaves out PS_PushDown,
                // so only READY and EMPTY count, capped at MaxJobs.
                uint totalcount = 0;
                var engtype = Engine;
                for (int i = 0; i < DownList.Count; i++)
                {
                    DownLoaderAbs dl = DownList[i];
                    if (dl.Tstatus == EPartFileStatus.PS_READY || dl.Tstatus == EPartFileStatus.PS_EMPTY)
                    {
                        if (dl.MusicInfo.OpType == 2)
                        {
                            totalcount++;
                        }
                    }

                    if (totalcount >= MaxJobs)
                    {
                        break;
                    }
                }

                return Convert.ToInt32(totalcount);
            }
        }
        /// <summary>
        /// 共享cdn下载数
        /// </summary>
        public int ActiveCDNDownCount
        {
            get
            {
                // Counts every CDN task (DownType 1) in READY or EMPTY, with no MaxJobs cap.
                var numa = from a in DownList
                           where (a.Tstatus == EPartFileStatus.PS_READY || a.Tstatus == EPartFileStatus.PS_EMPTY) && a.DownType == 1
                           select a;

                return Convert.ToInt32(numa.Count());
            }
        }


        /// <summary>  
        /// 暂停数目  
        /// </summary>  
        public int PauseCount
        {
            get
            {
                // Always asks the Emule helper, whatever Engine is set, and returns its queue
                // count; it returns 0 when the call fails.
                uint totalcount = 0;
                uint queuecount = 0;
                try
                {
                    EmuleDownHelper.GetTaskCount(ref totalcount, ref queuecount);

                }
                catch (Exception ex)
                {


                    ClassLoger.Error("Emule", "GetTaskCount()" + ex.Message);
                }

                return Convert.ToInt32(queuecount);
            }
        }

        private int _replaceMc;

        /// <summary>
        /// 替换的文件数量
        /// </summary>
        public int ReplaceMusicCount
        {
            get { return _replaceMc; }

        }
        #endregion

        #region 功能函数

        //下载当前用的引擎 
        public DownLoadEngine Engine { get; set; }
        /// <summary>
        /// DownComplete reads this: 0 sends the removal through the dispatcher, and any other value
        /// removes on the calling thread.
        /// </summary>
        public int AppType { get; set; }
        /// <summary>  
        /// 初始化下载引擎  
        /// </summary>  
        public void InitDownEngine(DownLoadEngine engine)
        {


            try
            {
                // Engine is set before the engine starts, so if starting throws, the manager still
                // reports the new engine and AddTask builds loaders for it.
                this.Engine = engine;
                // Only the Emule branch uses this initial rate; the Thunder branch instead sets an
                // upload limit of 20 and 20.
                uint _downloadrate = 20480;

                switch (Engine)
                {
                    case DownLoadEngine.EmuleEngine:
                        EmuleDownHelper.StarteMule();
                        EmuleDownHelper.SetDownloadBuffer(EmuleSet.Default.DownloadBuffer);
                        EmuleDownHelper.SetDownloadRate(_downloadrate);
                        break;
                    case DownLoadEngine.ThunderEngine:
                    default:
                        ThunderDownHelper.StarteMule();
                        ThunderDownHelper.SetXunleiUploadSpeedLimit(20, 20);
                        break;


                }

            }
            catch (Exception ex)
            {

                ClassLoger.Error("CloudClient", "InitDownEngine()" + ex.Message);

                // The original message goes only to the log; the thrown exception carries neither
                // it nor the inner exception.
                throw new Exception("初始化下载引擎失败");
            }
        }



        /// <summary>  
        /// 设置下载速度限制  
        /// </summary>  
        public bool SetSpeedLimit(long speed)
        {
            // Emule takes speed converted to UInt16, so a value above 65535 or below 0 throws, is
            // logged, and returns false. Thunder receives speed times 1000, so 500 becomes 500000.
            // Any other Engine value returns true without doing anything.
            bool flag = false;
            switch (Engine)
            {
                case DownLoadEngine.EmuleEngine:
                    try
                    {

                        EmuleDownHelper.SetDownloadRate(Convert.ToUInt16(speed));

                        flag = true;

                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudClient", "DownLoadManage.SetSpeedLimit()" + ex.Message);
                        flag = false;
                    }
                    break;
                case DownLoadEngine.ThunderEngine:

                    try
                    {

                        flag = ThunderDownHelper.SetDownloadSpeedLimit(Convert.ToUInt64(speed * 1000));
                    }
                    catch (Exception ex)
                    {
                        ClassLoger.Error("CloudClient", "DownLoadManage.SetSpeedLimit()" + ex.Message);
                        flag = false;
                    }

                    break;
                default:
                    return true;

            }

            return flag;
        }

        /// <summary>  
        /// 加载任务  
        /// </summary>  
        public void LoadTask(DownLoaderAbs dl, int isserver = 0)
        {
            // Only adds the task to the queue and attaches no event handlers; isserver 0 goes
            // through the dispatcher, and any other value adds directly.
            if (isserver == 0)
            {
                this.DownListOp(dl, ListOp.add);
            }
            else
            {
                this.ChangeDownList(dl, ListOp.add);
            }
        }

        /// <summary>  
        /// 添加一个下载任务  
        /// </summary>  
        public DownLoaderAbs AddTask(string savePath, string url, MusicDownLoadInfo musicinfo, int index = -1, int isserver = 0)
        {

            // Chooses the loader type from Engine, so InitDownEngine should run first. The task is
            // returned even if the add failed and was only logged, and its events are attached
            // later by ContinueTask.
            DownLoaderAbs dl = null;
            switch (Engine)
            {
                case DownLoadEngine.EmuleEngine:
                    dl = new EmuleDownLoader(url, savePath, musicinfo);
                    break;
                case DownLoadEngine.ThunderEngine:
                default:
                    dl = new ThunderDownLoader(url, savePath, musicinfo);
                    break;

            }

            if (isserver == 0)
            {
                this.DownListOp(dl, ListOp.add, index);
            }
            else
            {
                this.ChangeDownList(dl, ListOp.add, index);
            }
            return dl;
        }

        public DownLoaderAbs AddTaskP2P(string savePath, string url, MusicDownLoadInfo musicinfo, p2pShareSetting p2psetting, p2pDownControlModel p2pdowncontrol, int index = -1, int isserver = 0)
        {

            // Ignores Engine and always creates a p2p loader; it joins the queue the same way
            // AddTask does.
            DownLoaderAbs dl = new p2pDownLoader(url, savePath, musicinfo, p2psetting, p2pdowncontrol);
            if (isserver == 0)
            {
                this.DownListOp(dl, ListOp.add, index);
            }
            else
            {
                this.ChangeDownList(dl, ListOp.add, index);
            }

            return dl;
        }

        /// <summary>  
        /// 下载任务下载完成  
        /// </summary>  
        void dl_DownLoadComplete(object sender, DownLoaderAbs args)
        {
            // The task is removed before OnDownComplete fires, so subscribers already find it
            // missing from DownList and both dictionaries; the manager, not the task, is passed as
            // sender.
            this.DownComplete(args);
            if (OnDownComplete != null)
            {
                OnDownComplete(this, args);
            }

        }

        private void DownComplete(DownLoaderAbs dl)
        {
           

            if (this.AppType == 0)
            {
                this.DownListOp(dl, ListOp.remove);
            }
            else
            {
                this.ChangeDownList(dl, ListOp.remove);
            }


        }

        /// <summary>
        /// 任务暂停
        /// </summary>
        /// <param name="dl"></param>
        /// <returns></returns>
        public EmuleResult PauseTask(DownLoaderAbs dl)
        {

            // A task that is already paused reports success without calling StopTask again; every
            // other state is passed to the loader.
            if (dl.Tstatus == EPartFileStatus.PS_PAUSED)
            {
                return EmuleResult.OPERATION_SUCCESS;

            }
            else
            {
                return dl.StopTask();
            }


        }

        /// <summary>  
        /// 继续任务  
        /// </summary>  
        public int ContinueTask(DownLoaderAbs dl)
        {

            // Returns 1 if the task is already running (EMPTY or READY) or the loader restarted it
            // with result 0, returns 2 if the job limit is reached, and returns 0 otherwise.
            // Example: MaxJobs 3 with ActiveCount 3 gives 2.
            if (dl.Tstatus == EPartFileStatus.PS_EMPTY ||
                    dl.Tstatus == EPartFileStatus.PS_READY)
            {
                return 1;
            }

            if (ActiveCount < MaxJobs)
            {
                // The IsHas checks keep repeated continue calls from attaching the same handler
                // twice, which would make each event reach the manager more than once.
                if (!dl.IsHasDownEvent())
                {
                    dl.DownLoadComplete += new DownLoadHandler(dl_DownLoadComplete);
                }
                if (!dl.IsHasDownUrlUnValid())
                {
                    dl.DownUrlUnValid += new DownLoadHandler(dl_DownLoadFailed);
                }
                if (!dl.IsHasDownAlwayed())
                {
                    dl.DownAlwayed += new DownLoadHandler(dl_DownAlwayed);
                }
                // The p2p error handler is attached only to p2p tasks (DownType 2).
                if (dl.DownType == 2 && !dl.IsHasp2pDownError())
                {
                    dl.p2pDownError += new DownLoadHandler(dl_p2pDownError);
                }
                // An empty Url, which dl_DownLoadFailed sets, skips the restart and returns 0 even
                // though the handlers are now attached.
                if (!string.IsNullOrEmpty(dl.Url))
                {
                    int flag = (int)dl.ContinueTask();

                    if (flag == 0)
                    {
                        return 1;
                    }
                }
                

                return 0;


            }
            else
            {
                return 2;
            }
        }
        /// <summary>
        /// 任务下载超时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void dl_DownAlwayed(object sender, DownLoaderAbs args)
        {
            // Forwards with the task's own sender, unlike OnDownComplete, which passes the
            // manager.
            if (OnDownAlwayed != null)
            {
                OnDownAlwayed(sender, args);
            }
            
        }

        void dl_p2pDownError(object sender, DownLoaderAbs args)
        {
            if (p2pDownError != null)
            {
                p2pDownError(sender, args);
            }
        }
        /// <summary>
        /// 任务下载cdn失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void dl_DownLoadFailed(object sender, DownLoaderAbs args)
        {
            // Clearing Url before raising the event means a later ContinueTask on this task
            // returns 0 without restarting until a caller gives it a new Url.
            args.Url = "";
            if (OnDownFaild != null)
            {
                OnDownFaild(sender, args);
            }

        }

        /// <summary>  
        /// 删除任务  
        /// </summary>  
        public void DeleteDown(DownLoaderAbs dl,int isserver=0,bool isremove=true)
        {
            try
            {
                // Asks the loader to delete, honouring the setting for partial files. The task
                // leaves the queue only when the result is OPERATION_SUCCESS and isremove is true;
                // on failure it stays listed, and exceptions are only logged.
                EmuleResult er = dl.DeleteTask(EmuleSet.Default.IsDeletePartFile);
                if (er == EmuleResult.OPERATION_SUCCESS)
                {
                    if (isremove)
                    {
                        if (isserver == 0)
                        {
                            this.DownListOp(dl, ListOp.remove);
                        }
                        else
                        {
                            this.ChangeDownList(dl, ListOp.remove);
                        }

                    }

                }
            }
            catch (Exception ex)
            {

                ClassLoger.Error("CloudClient", "DownLoadManage.DeleteDown()" + ex.Message);
            }
        }
        /// <summary>
        /// 全部删除
        /// </summary>
        public void DelAllDowm(int isserver = 0)
        {
            // ToList takes a snapshot first, because DeleteDown removes items from DownList while
            // the loop runs.
            foreach (var item in DownList.ToList())
            {
                DeleteDown(item, isserver);
            }
        }
        /// <summary>  
        /// 下载上限设置  
        /// </summary>  
        public int SetDownloadRate
        {
            get
            {
                try
                {
                    // Reads the saved limit, not the engine's live value; if the conversion fails
                    // it logs and returns 0.
                    return Convert.ToInt32(EmuleSet.Default.DownloadMaxRate);
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudClient", "DownLoadManage.SetDownloadRate()" + ex.Message);

                }
                return 0;
            }
            set
            {

                // Negative values become 0 so that the UInt32 conversion below cannot throw. With
                // the Thunder engine nothing is sent to the engine, but the value is still saved.
                if (value <= 0) value = 0;

                uint downloadrate = Convert.ToUInt32(value);

                try
                {
                    switch (Engine)
                    {
                        case DownLoadEngine.EmuleEngine:
                            EmuleDownHelper.SetDownloadRate(downloadrate);

                            break;
                        case DownLoadEngine.ThunderEngine:

                            break;
                        default:
                            break;
                    }


                }
                catch (Exception ex)
                {

                    ClassLoger.Error("CloudClient", "SetDownloadRate()" + ex.Message);
                }

                // The value is saved even if the engine call failed, so the stored setting can
                // differ from what the engine is using.
                EmuleSet.Default.DownloadMaxRate = downloadrate;
                EmuleSet.Default.Save();
                EmuleSet.Default.Reload();



            }

        }

        /// <summary>  
        /// 下载缓冲  
        /// </summary>  
        public int SetDownloadBuffer
        {

            get
            {
                try
                {
                    return Convert.ToInt32(EmuleSet.Default.DownloadBuffer);
                }
                catch (Exception ex)
                {

                    ClassLoger.Error("Emule", "SetDownloadBuffer()" + ex.Message);
                }

                return 0;
            }

            set
            {
                if (value <= 0) value = 0;
                uint buffersize = Convert.ToUInt32(value);

                try
                {
                    // The buffer is always sent to the Emule helper, whatever Engine is set, and
                    // then saved even if that call failed.
                    EmuleDownHelper.SetDownloadBuffer(buffersize);
                }
                catch (Exception ex)
                {

                    ClassLoger.Error("Emule", "SetDownloadBuffer()" + ex.Message);
                }

                EmuleSet.Default.DownloadBuffer = buffersize;
                EmuleSet.Default.Save();
                EmuleSet.Default.Reload();

            }
        }

        /// <summary>  
        /// 同时下载最大数量  
        /// </summary>  
        public int MaxJobs
        {
            get
            {
                // This limit caps ActiveCount, AutoActiveCount, ActiveAlwayDownCount and
                // TotalRate, and it gates ContinueTask.
                return EmuleSet.Default.DownMaxJobs;
            }
            set
            {

                // Unlike IsAutoStart, this setter calls no Save, so the new value is not written
                // out here.
                EmuleSet.Default.DownMaxJobs = value;
            }
        }

        /// <summary>  
        /// 是否自动开始能队列  
        /// </summary>  
        public bool IsAutoStart
        {
            get
            {
                return EmuleSet.Default.DownAutoStart;

            }
            set
            {
                EmuleSet.Default.DownAutoStart = value;
                EmuleSet.Default.Save();
                EmuleSet.Default.Reload();
            }
        }

        public void Dispose()
        {



            #region Emule任务退出回收

            // Disposes every task but leaves them in the queue; the engine is shut down only after
            // all tasks have been disposed.
            if (DownList != null && DownList.Count > 0)
            {
                foreach (var item in DownList)
                {
                    item.Dispose();
                }
            }

            #endregion

            #region Emule退出回收
            try
            {
                // Any Engine value other than EmuleEngine shuts down the Thunder helper, matching
                // the default branches elsewhere.
                if (Engine == DownLoadEngine.EmuleEngine)
                {
                    EmuleDownHelper.ExiteMule();
                }
                else
                {
                    Cloud.FileTransmit.ThunderDown.ThunderDownHelper.ExiteMule();
                }
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudClient", new string[] { "DownLoadManage", "ExiteDownLoad()" + ex.Message });
            }
            #endregion
        }




        #endregion
    }


    /// <summary>
    /// Signature shared by all the task events that the manager forwards; args is the task
    /// concerned.
    /// </summary>
    public delegate void DownLoadHandler(object sender, DownLoaderAbs args);

    public delegate void NotValidHandler(object sender, string args);

    /// <summary>
    /// The aliases share values: FlashDown and FTP equal EmuleEngine, and P2PDwon and Thunder equal
    /// ThunderEngine. A switch on Engine therefore cannot tell them apart; for example, FTP creates
    /// an EmuleDownLoader in AddTask.
    /// </summary>
    public enum DownLoadEngine
    {
        EmuleEngine = 0,
        ThunderEngine = 1,
        FlashDown = EmuleEngine,//分块Http
        P2PDwon = ThunderEngine,//迅雷P2P
        Thunder = ThunderEngine,//直接下载
        FTP = EmuleEngine//断点续传下载器
    }


    /// <summary>  
    /// 获取一个文件路径的历史节点信息  
    /// </summary>  
    public class MusicDownLoadInfo
    {

        /// <summary>
        /// Each new instance gets its own Guid unless ID is set later; the manager's key uses
        /// MusicID, FileType and MovieType, not this ID.
        /// </summary>
        private Guid _id = Guid.NewGuid();

        /// <summary>  
        /// Id  
        /// </summary>  
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string MusicNo { get; set; }
        private string _musicName;

        public string MusicName
        {
            get { return _musicName; }
            set { _musicName = value; }
        }
        private string _singName;

        public string SingName
        {
            get { return _singName; }
            set { _singName = value; }
        }
        private string _language;

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        private string _musictype;

        public string Musictype
        {
            // The getter stores "--" when the value is null or empty, so after the first read the
            // field itself is no longer empty.
            get { if (string.IsNullOrEmpty(_musictype)) { _musictype = "--"; } return _musictype; }
            set { _musictype = value; }
        }
        private string _musicVersion;

        public string MusicVersion
        {
            get { return _musicVersion; }
            set { _musicVersion = value; }
        }
        private DateTime _musicDate;

        public DateTime MusicDate
        {
            get { return _musicDate; }
            set { _musicDate = value; }
        }
        public string Date
        {
            // With MusicDate left at its default, this reads "0001-01-01".
            get { return MusicDate.ToString("yyyy-MM-dd"); }
        }

        private string _hot=string.Empty;

        public string Hot
        {
            get { return _hot; }
            set { _hot = value; }
        }
        private DateTime _completeDate;
        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime CompleteDate
        {
            get { return _completeDate; }
            set { _completeDate = value; }
        }

        public string ComDate
        {
            get { return CompleteDate.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        private DateTime _addDate;
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddDate
        {
            get { return _addDate; }
            set { _addDate = value; }
        }




        /// <summary>
        /// Part of the queue key in ChangeDownList, so two tasks with the same MusicID and FileType
        /// share one dictionary entry.
        /// </summary>
        public int MusicID { get; set; }
        private string _theme;

        public string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }
        private bool _isR;

        public bool IsR
        {
            get { return _isR; }
            set { _isR = value; }
        }
        private string downstr;
        /// <summary>
        /// 下载时间
        /// </summary>
        public string DownTime
        {
            get { return downstr; }
            set { downstr = value; }
        }


        public string Md5Code { get; set; }




        public long MusicSize { get; set; }


        private string _fileType;
        /// <summary>
        /// The values "3" and "4" change how ChangeDownList builds the key: "3" adds MovieType, and
        /// "4" fixes the suffix to "_4".
        /// </summary>
        public string FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        public string MusicPath { get; set; }


        /// <summary>
        /// Affects the queue key only when FileType is "3".
        /// </summary>
        public int MovieType { get; set; }
        /// <summary>
        /// 时长
        /// </summary>
        public int MvLength { get; set; }

        /// <summary>
        /// 模式 1按需 2持久
        /// </summary>
        public int OpType { get; set; }

        ///<summary>
        /// 歌曲类型 1kok 2pop
        /// </summary>
        public int Music_Type { get; set; }

        public EPartFileStatus Tstatus { get; set; }

        public ulong RecSize { get; set; }
        public double Rate { get; set; }
        public ulong FileSize { get; set; }

        public string UniqueNo { get; set; }

        /// <summary>
        /// 是否埋点
        /// </summary>
        public int ClientBury { get; set; }

        /// <summary>
        /// 下载文件添加时间
        /// </summary>
        public string DownFileAddTime { get; set; }

        /// <summary>
        /// 房间IP
        /// </summary>
        public string RoomIP { get; set; }


    }
}









namespace Cloud.FileTransmit.MusicUpload
{
    using Cloud.FileTransmit.UpLoad;
    /// <summary>
    /// This UpLoadState adds NotExists as 7 and has no aliases; it is a separate type from the
    /// UpLoad namespace enum of the same name, so the two cannot be used in place of each other.
    /// </summary>
    public enum UpLoadState
    {
        /// <summary>  
        /// 开始准备下载  
        /// </summary>  
        Ready,
        /// <summary>  
        /// 正在下载  
        /// </summary>  
        Run,
        /// <summary>  
        /// 等待下载  
        /// </summary>  
        Wait,
        /// <summary>  
        /// 停止下载  
        /// </summary>  
        Stop,
        /// <summary>  
        /// 下载错误  
        /// </summary>  
        Error,
        /// <summary>  
        /// 下载完成  
        /// </summary>  
        Complete,
        /// <summary> 
        /// 正在连接服务 
        /// </summary>
        Conn,
        /// <summary> 
        /// 文件不存在 
        /// </summary>
        NotExists

    }

    /// <summary>
    /// These delegates have the same signatures as those in Cloud.FileTransmit.UpLoad but are
    /// distinct types, so a handler of one cannot be assigned to the other.
    /// </summary>
    public delegate void MyEventHandler(object sender, MyEventArgs e);

    public delegate void UpLoadDataHandler(object sender, UpLoadArgs e);

}

namespace Cloud.FileTransmit.UpLoad
{

    public enum UpLoadState
    {
        /// <summary>  
        /// 开始准备下载  
        /// </summary>  
        Ready,
        /// <summary>  
        /// 正在下载  
        /// </summary>  
        Run,
        /// <summary>  
        /// 等待下载  
        /// </summary>  
        Wait,
        /// <summary>  
        /// 停止下载  
        /// </summary>  
        Stop,
        /// <summary>  
        /// 下载错误  
        /// </summary>  
        Error,
        /// <summary>  
        /// 下载完成  
        /// </summary>  
        Complete,
        /// <summary> 
        /// 正在连接服务 
        /// </summary>
        Conn,
        /// <summary>
        /// Both aliases equal Run (1), so a state read back as a number cannot show which name was
        /// used.
        /// </summary>
        UpLoading = Run,
        循环上传 = Run

    }
    public delegate void MyEventHandler(object sender, MyEventArgs e);

    public delegate void UpLoadDataHandler(object sender, UpLoadArgs e);
}
namespace Cloud.FileTransmit.ThunderDown
{

    /// <summary>  
    /// 文件下载信息,对应结构体xl_dl_handle
    /// </summary>  
    public struct url_info
    {
        /// <summary>
        /// Each string is marshalled as a fixed inline buffer of SizeConst characters including the
        /// terminating null, so at most 255 characters fit, or 1023 for full_path; longer text is
        /// cut short. All fields are private with no setters, so values get in only through
        /// marshalling.
        /// </summary>
        private UInt64 schema_len;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        private string schema;//协议名称https
        private UInt64 user_len;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        private string user;//用户名,为空
        private UInt64 password_len;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        private string password;//密码,为空
        private UInt64 host_name_len;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        private string host_name;//域名
        private UInt64 port;//端口
        private UInt64 fullpath_len;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 1024)]
        private string full_path;//地址目录

    };
}

namespace Cloud.FileTransmit.EmuleDownLoad
{
    /// <summary>
    /// Values run from 0 to 11, skip 12, then continue from 13 (PS_PushDown) up to 19
    /// (PS_NetworkError). ContinueTask treats READY and EMPTY as already running.
    /// </summary>
    public enum EPartFileStatus //文件状态
    {
        PS_READY = 0,//正在下载
        PS_EMPTY,//已经存在
        PS_WAITINGFORHASH,//等待下载
        PS_HASHING,//等待
        PS_ERROR,//出现错误 
        PS_INSUFFICIENT,   //加载缓存到硬盘 
        PS_UNKNOWN,//准备验证 
        PS_PAUSED,//表示该文件暂时已经暂停了 
        PS_COMPLETING,//准备将已经下载完成的文件由文件系统缓冲区中存盘 
        PS_COMPLETE,//已经完成下载过程，开始将文件从缓存区copy到磁盘 
        PS_Failed,
        PS_AlwayDown,
        PS_PushDown = 13,
        PS_ErrorUser,
        PS_ErrorUrl,
        PS_ErrorServer,
        PS_ErrorSpace,
        PS_NotDownUrl,
        PS_NetworkError
    }
    /// <summary>
    /// OPERATION_SUCCESS is 0, which is why ContinueTask treats a result cast to 0 as a successful
    /// restart.
    /// </summary>
    public enum EmuleResult//Emule引擎返回的状态
    {
        OPERATION_SUCCESS,//添加成功
        TASKID_ERROR,//没有这个下载任务
        OPERATION_ERROR,//当前任务下载非正常完成
        FILEPATH_ERROR,//文件路径格式错误
        FILE_EXISTS//当已经有同名的文件或临时文件 ed2k文件创建锁定
    }
    public delegate void EmuleHandler(object sender, EmuleDownLoader args);
}
namespace Cloud.FileTransmit.p2pDown
{
   public  enum Optype
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a named value.
        /// </summary>
        MSeek =1, BTdown = 2
    }
}namespace Cloud.FileTransmit.DownManage
{
    /// <summary>
    /// p2p分享设置实体
    /// </summary>
     [Serializable]
   public  class p2pShareSetting
    {
        /// <summary>
        /// AddTaskP2P passes this unchanged to the p2pDownLoader it creates; nothing in the manager
        /// reads the fields.
        /// </summary>
        public int Openp2p { get; set; }
        public int ShareThreadNum { get; set; }
        public int ShareFileNum { get; set; }
        public int connectNum { get; set; }
        public int downspeed { get; set; }
        public int uploadspeed { get; set; }
        public string p2plog { get; set; }
        public string ClientSave { get; set; }
        public string ShareUrl { get; set; }
    }
     /// <summary>
     /// p2p下载控制模型
     /// </summary>
     [Serializable]
     public class p2pDownControlModel
     {
         /// <summary>
         /// Passed unchanged by AddTaskP2P to the p2p loader; the manager itself reads none of
         /// these fields.
         /// </summary>
         public int SeepLoadTime { get; set; }
         public int SleepTime { get; set; }
         public int DownMeamSpeed { get; set; }
         public int NowDownRate { get; set; }
         public int CDNNumber { get; set; }
         public int P2PDown { get; set; }
         public int AlwayDownSeepLoadTime { get; set; }
         public int AlwayDownSleepTime { get; set; }
         public int AlwayDownMeamSpeed { get; set; }
         public int AlwayDownNowDownRate { get; set; }
         public int DownNumber { get; set; }
     }
}
