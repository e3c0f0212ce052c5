using System.ServiceProcess;
using System.Threading;

namespace Cloud.IISServices
{
    /// <summary>
    /// Windows 服务 "CloudIISService": 启动在线程池里做 (服务控制器不等它)
    /// </summary>
    public class CloudIISService : ServiceBase
    {
        public CloudIISService()
        {
            this.ServiceName = "CloudIISService";
        }

        protected override void OnStart(string[] args)
        {
            ThreadPool.QueueUserWorkItem(o => IIS.Ins.Start());
        }

        protected override void OnStop()
        {
            IIS.Ins.Stop();
        }
    }
}
