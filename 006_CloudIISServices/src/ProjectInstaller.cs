using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Cloud.IISServices
{
    /// <summary>
    /// installutil 用: 服务 CloudIISService, LocalSystem, 自动启动 (同 007)
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            this.Installers.AddRange(new Installer[] {
                new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem, Password = null, Username = null },
                new ServiceInstaller { ServiceName = "CloudIISService", DisplayName = "CloudIISService", Description = "云端服务端调度服务", StartType = ServiceStartMode.Automatic } });
        }
    }
}
