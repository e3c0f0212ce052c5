using System;
using System.Collections.Generic;
using System.Threading;
using Cloud.DataAccess;
using Cloud.IISServices.op;
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Common.com;

namespace Cloud.IISServices
{
    /// <summary>
    /// 服务主体: 读配置, 启动磁盘检查, WCF 与各个工作线程; 每分钟检查数据库与 Redis 是否可连
    /// </summary>
    public class IIS
    {
        private static IIS _ins;
        public static IIS Ins
        {
            get
            {
                if (_ins == null) _ins = new IIS();
                return _ins;
            }
        }

        /// <summary>
        /// 引擎最后一次启动时间 (unix 秒, engineleft 写入)
        /// </summary>
        public long lefetime;

        /// <summary>
        /// 数据库/Redis 状态, 0 为连不上
        /// </summary>
        public LocalDataState DataRecord = new LocalDataState();

        private List<IWork> works = new List<IWork>();
        private bool IsWork = true;

        public void Start()
        {
            ClassLoger.Info("CloudIISService", "服务启动");
            ThreadPool.SetMinThreads(64, 64);//约 25 个常驻循环 + WCF
            ManageHelper.Init();
            ClientSettingHelper.ReadSetting(0);
            SettingCheck.Ins.ReadSetting(false);
            CheckData(null);
            ServerDiskCheck.Ins.Start();
            works.AddRange(new IWork[] { new wcf.WcfService(), SettingCheck.Ins, AssignTasks.Int, new MusicService(), new ClearLog(), new CheckUpgradeService(),
                MLSManage.Int, new MovieTask(), new PushMediaMeta(), SendMusicCount.Ins, p2pShare.Int });
            foreach (IWork w in works)
                Run(w.GetType().Name, w.start);
            foreach (ServiceWork w in new ServiceWork[] { DeleteMusic.Ins, PushAirSong.Ins, UploadLog.Int })
                Run(w.GetType().Name, w.start);
            ThreadPool.QueueUserWorkItem(o =>
            {
                while (IsWork)
                {
                    Thread.Sleep(60 * 1000);
                    CheckData(o);
                }
            });
        }

        public void Stop()
        {
            ClassLoger.Info("CloudIISService", "服务停止");
            IsWork = false;
            ServerDiskCheck.Ins.Stop();
            foreach (IWork w in works)
                Run(w.GetType().Name, w.stop);
            foreach (ServiceWork w in new ServiceWork[] { DeleteMusic.Ins, PushAirSong.Ins, UploadLog.Int })
                Run(w.GetType().Name, w.stop);
        }

        /// <summary>
        /// 一个工作线程启动失败不影响其他的
        /// </summary>
        private static void Run(string name, Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISService", name, ex.Message);
            }
        }

        private void CheckData(object o)
        {
            DataRecord.SqlState = DataBaseCommon.Int.judgeSqlOpen() ? 1 : 0;
            DataRecord.RedisState = DataBaseCommon.Int.judgeRedisOpen() ? 1 : 0;
        }
    }
}
