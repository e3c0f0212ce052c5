/*
 * Runs as a Windows service that, on start, polls for client settings and starts the background
 * Operation workers once they load. If the settings never load, it shows a message box and stops
 * itself. Stopping the service stops the same Operation instance and then disposes the service.
 */
using System.ServiceProcess;
using System.Threading;

using Cloud.ViewModes;
using Common.com;
using Cloud.Foundations;

namespace Cloud.ViewsService
{
    public partial class CloudMusicService : ServiceBase
    {
        private Operation operation = new Operation();
        public CloudMusicService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            start();
        }

        public void start()
        {
            ClassLoger.DEBUG("cloudmusicservice", "服务启动");
            ManageHelper.Init();
            // Retries ReadSetting once per second, at most 30 times, and breaks as soon as Setting
            // is non-null.
            int i = 0;
            while (i < 30)
            {
                i++;
                Thread.Sleep(1000);
                ClientSettingHelper.ReadSetting(0);
                if (ClientSettingHelper.Setting != null)
                    break;
            }

            // If Setting is still null after all tries, no worker is ever started.
            if (ClientSettingHelper.Setting == null)
            {
                Common.com.Interop.ShowMessageBox("云端设置信息不完整服务无法启动请启动云端向导完成设置信息", " CloudMusicService服务", 0, 30, false);
                this.Stop();
                return;
            }
            operation.Start();
        }

        protected override void OnStop()
        {
            ClassLoger.DEBUG("cloudmusicservice", "服务关闭");
            try
            {
                operation.Stop();
                this.Dispose();
            }
            catch
            {
 
            }

        }
    }
}
