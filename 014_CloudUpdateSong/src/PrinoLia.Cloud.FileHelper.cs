/*
 * Hosts DiskService in a WCF ServiceHost opened on a dedicated thread: Start launches that thread,
 * and Stop closes the host and aborts it. Both are kept in fields so Stop can reach them, and
 * calling Stop before Start does nothing because both are still null.
 */
using System;
using System.ServiceModel.Web;
using System.Threading;
using System.ServiceModel;

namespace Cloud.UpdateSong
{
    public class WcfService
    {
        private ServiceHost openhost;
        private Thread th_worker;
        /// <summary>
        /// 启动wcf服务
        /// </summary>
        public void Start()
        {
            th_worker = new Thread(Work);
            th_worker.Start();
        }
        /// <summary>
        /// 服务运行的主函数
        /// </summary>
        void Work()
        {
            try
            {
                openhost = new ServiceHost(typeof(DiskService));
                // 50000 ms allows up to 50 seconds for a graceful close.
                openhost.CloseTimeout = TimeSpan.FromMilliseconds(50000);
                openhost.Opened += new EventHandler((a, b) =>
                {
                    ClassLog.Log("WcfService/Work公共WCF服务已启动");
                });
                openhost.Open();

            }
            catch (Exception er)
            {
                ClassLog.Log("WcfService/Work公共WCF服务错误:" + er.Message);
            }
            
            // The thread keeps sleeping even when Open failed, so it lives until Stop aborts it;
            // as a foreground thread it also keeps the process alive.
            while (true)
                Thread.Sleep(3000);
        }


        /// <summary>
        /// 停止wcf服务
        /// </summary>
        public void Stop()
        {
            try
            {
                if (openhost != null)
                {
                    openhost.Close();
                }
                if (th_worker != null)
                {
                    th_worker.Abort();
                }
            }
            catch
            {
            }
        }
    }
}
