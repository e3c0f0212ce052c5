/*
 * Hosts UserService over WCF on a dedicated thread. start launches Work, which opens a ServiceHost
 * and then sleeps in an endless loop to keep the thread alive. stop closes the host, aborting it
 * if Close throws, and then aborts that thread.
 */
using System;
using System.Threading;
using System.ServiceModel;
using Common.com;

namespace Cloud.IISServices.wcf
{

    public class WcfService : Cloud.IISServices.op.IWork
    {
        ServiceHost openhost;
        Thread th_worker;
        public void start()
        {
            th_worker = new Thread(new ThreadStart(Work));
            th_worker.Start();
        }

        void Work()
        {
            try
            {
                openhost = new ServiceHost(typeof(UserService));
                // Close waits up to 50 seconds for open calls to finish.
                openhost.CloseTimeout = TimeSpan.FromMilliseconds(50000);
                openhost.Opened += (object sender, EventArgs e) =>
                {
                    ClassLoger.Info("CloudIISService", "wcf服务启动启动");
                };
                openhost.Open();
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudIISService", "Work公共WCF服务错误:" + ex.Message);
            }
            // The loop runs even when opening failed, so only stop ends this thread.
            while (true) 
            {
                Thread.Sleep(3000);
            }
        }
        public void stop()
        {
            try
            {
                if (openhost != null)
                {
                    // Abort tears the host down when a graceful close fails.
                    try { openhost.Close(); }
                    catch { openhost.Abort(); }
                }
                if (th_worker != null)
                {
                    th_worker.Abort();
                }
            }
            catch { }
        }
    }
}
