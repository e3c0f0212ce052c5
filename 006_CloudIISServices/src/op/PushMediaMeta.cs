/*
 * Runs one pool thread that, on an hourly tick, pushes song metadata through LibraryRefViewModel
 * once the time stored in KtvManage.Ins.pushrecord.meta_record has passed, and then schedules the
 * next push 15 hours later. A tick is skipped outside the configured working window
 * (SettingCheck.Ins.IsStop) or when the database state is 0.
 */
using Cloud.ShowModels;
using Cloud.ViewModes.ViewService;
using Common.com;
using System.Threading;
namespace Cloud.IISServices.op
{
    /// <summary>
    /// 推送歌曲信息
    /// </summary>
    public class PushMediaMeta : IWork
    {
        /// <summary>
        /// Cleared by stop(); the loop sees it on its next one-second tick.
        /// </summary>
        private bool IsWork = true;

        public void start()
        {
            ThreadPool.QueueUserWorkItem(o =>
                {
                    int sleepcount = 0;
                    int sleepint = 3600;
                    while (IsWork)
                    {
                        sleepcount++;
                        Thread.Sleep(1000);
                        if (sleepcount < sleepint)
                        {
                            continue;
                        }
                        sleepcount = 0;

                        if (SettingCheck.Ins.IsStop)
                        {
                            sleepint = 3600;
                            continue;
                        }
                        #region
                        if (IIS.Ins.DataRecord.SqlState == 0)
                        {
                            sleepint = 3600;
                            ClassLoger.Info("PushAlwayMedias", "当前环境无法连接数据库，不支持推送空记录");
                            continue;
                        }
                        #endregion

                        long recordtime = KtvManage.Ins.pushrecord.meta_record;
                        long unixtime = Utils.GetUnixTime();
                        // meta_record holds Unix seconds; while it is in the future the tick only
                        // logs it at debug level.
                        if (recordtime > unixtime)
                        {
                            ClassLoger.DEBUG("CloudIISServices", "下次推送Media_meta", ValidHelper.ToStr(recordtime));
                            continue;
                        }

                        ClassLoger.Info("CloudIISServices", "执行推送Media_meta功能");
                        LibraryRefViewModel.Ins.PushMediaMeta();
                        ClassLoger.Info("CloudIISServices", "PushMediaMeta", "推送完成");

                        // 15 * 60 * 60 = 54,000 seconds, i.e. 15 hours counted from the end of the
                        // push; the next check still waits for the hourly tick.
                        KtvManage.Ins.pushrecord.meta_record = Utils.GetUnixTime() + 15 * 60 * 60;
                    }
                });
        }
        public void stop()
        {
            this.IsWork = false;
        }
    }
}
