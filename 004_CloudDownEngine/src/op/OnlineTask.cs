using System;
using System.Threading;
using Cloud.DataAccess;
using Cloud.DownEngine.DownManage;
using Cloud.FileTransmit.DownManage;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.DownEngine.op
{
    /// <summary>
    /// 点歌任务、数据下载: 客户端在线 (CloudDown.ShowStatus) 时, 每 30 秒把客户端下载列表 (Cloud_DownFile 中
    /// 未完成的记录) 里尚不在下载队列的交给 DownHelper.DownManage (队列满 20 项时不再加)
    /// </summary>
    public class OnlineTask : IWork
    {
        private static OnlineTask _int;
        public static OnlineTask Int
        {
            get
            {
                if (_int == null)
                {
                    _int = new OnlineTask();
                }
                return _int;
            }
        }

        private bool IsWork = true;
        private DownAccess _dal = new DownAccess();

        public void start()
        {
            ThreadPool.QueueUserWorkItem(Work);
        }

        private void Work(object obj)
        {
            int second = 0;
            while (IsWork)
            {
                Thread.Sleep(1000);
                second++;
                if (second >= 30)
                {
                    second = 0;
                    if (CloudDown.Ins.ShowStatus)
                    {
                        try
                        {
                            DownClientList();
                        }
                        catch (Exception ex)
                        {
                            ClassLoger.Error("CloudEngine", "OnlineTask", ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按文件类型、加入时间取未完成的记录; 队列的键同 DownLoadManage (编号_类型, 电影 编号_片型_3)
        /// </summary>
        public void DownClientList()
        {
            foreach (DownFile df in _dal.GetDownList(0))
            {
                string key = df.filetype == "3" ? df.musicid + "_" + df.movietype + "_3" : df.musicid + "_" + df.filetype;
                if (!DownLoadManage.Instance.DownDict.ContainsKey(key))
                {
                    DownHelper.Instance.DownManage(ValidHelper.ToStr(df.musicid), ValidHelper.TryToInt(df.filetype, 0), df.movietype, 0);
                }
            }
        }

        public void stop()
        {
            IsWork = false;
        }
    }
}
