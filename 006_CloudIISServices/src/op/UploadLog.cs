/*
 * Collects error and status messages from other jobs, such as the server and disk checks in
 * SettingCheck and the bulk import in PushAirSong, into a keyed dictionary and uploads them in
 * batches. CloudError adds entries under a lock. ExecuteLog, on a pool thread, waits at least an
 * hour, then uploads only while SettingCheck reports the service outside its working window, and
 * clears the dictionary after each upload.
 */
using Cloud.DataAccess;
using Cloud.ShowModels;
using Common.com;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cloud.IISServices.op
{
    /// <summary>
    /// 监控和评估IIS端对IIS端系统是否工作正常
    /// </summary>
    public class UploadLog : ServiceWork
    {
        private static UploadLog _int = null;
        public static UploadLog Int
        {
            get
            {
                if (_int == null)
                {
                    _int = new UploadLog();
                }
                return _int;
            }
        }

        private UploadMusicAccess _uploadaccess = new UploadMusicAccess();
        /// <summary>
        /// While false, CloudError ignores new messages.
        /// </summary>
        public bool UploadAdd = true;
        private Dictionary<string, UploadLogModel> dic_upload = new Dictionary<string, UploadLogModel>();
        private readonly object dic_lock = new object();

        private int sleepcount = 0;
        private int sleeptime = 3600;
        /// <summary>
        /// While true, every upload pass first queues the cloud music info count under the key
        /// cloud_musicinfo.
        /// </summary>
        private bool is_fistup = true;

        public override void start()
        {
            ThreadPool.QueueUserWorkItem(ExecuteLog);
        }

        /// <summary>
        /// log
        /// </summary>
        /// <param name="obj"></param>
        public void ExecuteLog(object obj)
        {
            while (IsWork)
            {
                sleepcount++;
                Thread.Sleep(1000);
                if (sleepcount < sleeptime)
                {
                    continue;
                }
                // sleepcount is not reset here, so once the hour has passed the loop checks every
                // second until the working window ends and then uploads at once.
                if (SettingCheck.Ins.IsStop == false)
                {
                    continue;
                }
                sleepcount = 0;
                string dog = Utils.DogName;
                List<UploadLogModel> ret = new List<UploadLogModel>();
                if (is_fistup)
                {
                    string m = _uploadaccess.GetMusicInfoCount();
                    CloudError(m, "cloud_musicinfo", 3);
                }
                
                // The upload runs inside the lock, so CloudError callers wait until it returns;
                // the dictionary is cleared only if UploadLogCon does not throw.
                lock (dic_lock)
                {
                    if (dic_upload.Keys.Count > 0)
                    {
                        ClassLoger.Info("CloudIISServices", "云端日志上传，上传条数" + dic_upload.Keys.Count);
                        ret.AddRange(dic_upload.Values.ToList<UploadLogModel>());
                        _uploadaccess.UploadLogCon(dog, ret);
                        dic_upload.Clear();
                        ret.Clear();
                    }
                }
            }
        }


        public void CloudError(string error, string keys, int type)
        {
            lock (dic_lock)
            {
                if (!dic_upload.Keys.Contains(error) && UploadAdd)
                {
                    UploadLogModel uim = new UploadLogModel();
                    uim.LogCon = error;
                    uim.LogType = type;
                    // Entries are stored under keys, so each key holds at most one pending
                    // message, such as one per server IP for the disk warnings.
                    dic_upload[keys] = uim;
                }
            }
        }

        public override void stop()
        {
            IsWork = false;
        }
    }
}
