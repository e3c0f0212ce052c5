/*
 * Starts the application with one instance per executable path. If another process with the same
 * name runs from the same file, its window is restored and brought forward and no new form starts.
 * Otherwise the Main form runs on an STA thread. A handler for unhandled exceptions logs the
 * error, then restarts CloudEngine.exe when no process by that name exists, or kills every process
 * by that name when one does.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Common.com;
using System.Net.Sockets;
using System.Management;
using System.Data.SqlClient;
namespace Cloud.DownEngine
{
    static class Program
    {
        /// <summary>
        /// Passed to ShowWindowAsync to restore a minimized window to its normal size and position.
        /// </summary>
        const int WS_SHOWNORMAL = 1;
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [STAThread]
        static void Main()
        {
            // A non-null result means a matching instance is already running; this process then
            // exits after activating it.
            Process instance = RunningInstance();
            if (instance == null)
            {
                Application.EnableVisualStyles();
                Application.DoEvents();//有时可以不使用

                Application.Run(new Main());
            }
            else
                HandleRunningInstance(instance);
        }
        /// <summary>
        /// Logs the exception first. It then relaunches CloudEngine.exe from the application base
        /// folder, using that folder as the working directory, but only if the file exists.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ClassLoger.Error("CurrentDomain_UnhandledException", "错误", (Exception)e.ExceptionObject);

            //获取程序完整路径  
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudEngine.exe");
            Process[] processes = Process.GetProcessesByName("CloudEngine");
            if (processes.Length == 0)//如果没有进程在运行则重新启动
            {
                if (System.IO.File.Exists(path))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = path;
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.WorkingDirectory = System.IO.Directory.GetParent(path).FullName;
                    p.Start();
                    p.Close();
                }
            }
            else//否则杀掉所有进程
            {
                ClassLoger.Error("CurrentDomain_UnhandledException", "结束进程");
                foreach (var item in processes)
                {
                    item.Kill();
                }
            }
 


        }
        /// <summary>
        /// 取得当前运行的实例
        /// </summary>
        /// <returns>如果已有实例在运行则返回该进程，否则返回null</returns>
        public static Process RunningInstance()
        {
            // Only processes with the current process name are candidates, and the current process
            // itself is skipped by comparing Ids.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历与当前进程名称相同的进程列表 
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程 
                if (process.Id != current.Id)
                {
                    //保证要打开的进程同已经存在的进程来自同一文件路径
                    if (System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("/", "//") == process.MainModule.FileName)
                    {
                        //返回已经存在的进程
                        return process;
                    }
                }
            }
            // Returns null when no other same-named process runs from this assembly's path.
            return null;
        }
        private static void HandleRunningInstance(Process instance)
        {
            // Both calls act on the other process's main window handle: the first restores it and
            // the second raises it to the front.
            ShowWindowAsync(instance.MainWindowHandle, WS_SHOWNORMAL);//显示
            SetForegroundWindow(instance.MainWindowHandle);//当到最前端
        }


    }
}
