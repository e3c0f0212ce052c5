/*
 * Entry point that runs ServerMain under the Windows service control manager.
 */
using System.ServiceProcess;

namespace Cloud.UpdateSong
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[]{new ServerMain()});
        }
    }
}
