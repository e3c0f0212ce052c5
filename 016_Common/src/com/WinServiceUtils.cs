using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Common.com
{
    /// <summary>
    /// Windows 服务管理 (ServiceController / sc.exe)
    /// </summary>
    public class WinServiceUtils
    {
        private readonly string serviceName;

        public WinServiceUtils(string serviceName)
        {
            this.serviceName = serviceName;
        }

        public bool IsInstall()
        {
            return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsStart()
        {
            return Status() == ServiceControllerStatus.Running;
        }

        public ServiceControllerStatus Status()
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                return sc.Status;
            }
        }

        public void Start()
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
        }

        public void Stop()
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc.CanStop && sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
        }

        /// <summary>
        /// 结束指定程序名的进程
        /// </summary>
        public void Kill(string exeName)
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try { p.Kill(); }
                catch { }
            }
        }

        /// <summary>
        /// 以自动启动方式创建服务
        /// </summary>
        public bool Create(string exePath)
        {
            return Sc(string.Format("create {0} binPath= \"{1}\" start= auto", serviceName, exePath)) == 0;
        }

        public int GetWindowsServiceStartType()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName))
            {
                return key == null ? -1 : key.GetValue("Start").TryToInt(-1);
            }
        }

        public void SetWindowsServiceStartType(int startType)
        {
            string mode = startType == (int)ServiceStartMode.Automatic ? "auto" : startType == (int)ServiceStartMode.Manual ? "demand" : "disabled";
            Sc(string.Format("config {0} start= {1}", serviceName, mode));
        }

        /// <summary>
        /// 升级服务的最新版本信息 (version, md5, url); 本系统没有其来源, 返回空字典
        /// </summary>
        public Dictionary<string, object> getupgradeappinfo()
        {
            return new Dictionary<string, object>();
        }

        private static int Sc(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("sc.exe", args) { UseShellExecute = false, CreateNoWindow = true }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
