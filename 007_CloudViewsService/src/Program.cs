/*
 * Entry point that hands a single CloudMusicService instance to the service control manager
 * through ServiceBase.Run.
 */
using System.ServiceProcess;

namespace Cloud.ViewsService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{ 
				new CloudMusicService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
