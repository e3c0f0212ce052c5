/*
 * Switches debug output on and off on a cloud host's services. Main reads the host IP from stored
 * settings, sends command 0 to start printing, waits for Enter, then calls Stop, which sends
 * command 1. SendLogCommand delivers one command value to two HTTP endpoints and one raw TCP
 * endpoint. Each endpoint has its own try block, so a service that cannot be reached does not keep
 * the others from getting the command. Stop is also registered for console close events, so
 * closing the window sends the stop command too.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Linq;

using Cloud.DataAccess;
using Cloud.ShowModels;
using Common.com;

namespace Cloud.DEBUG
{
    class Program
    {
        private static SettingAccess setting = new SettingAccess();
        private static ShowCloudSettingInfo cloud_setting = null;

        public delegate Boolean ControlCtrlDelegate(int CtrlType); // 控制台关闭时停止debug打印
        [DllImport("kernel32.dll")]
        static extern Boolean SetConsoleCtrlHandler(ControlCtrlDelegate HandlerRoutine, Boolean Add);
        /// <summary>
        /// Held in a static field so the delegate passed to native code stays referenced and is not
        /// garbage collected while the handler is registered.
        /// </summary>
        static ControlCtrlDelegate cancelHandler = new ControlCtrlDelegate(HandlerRoutine);
        public static Boolean HandlerRoutine(Int32 CtrlType)
        {
            Stop();
            // Returning false lets the next handler in the chain run, normally the default one
            // that ends the process.
            return false;
        }

        private static String pidpath = "debug.pid";
        private static String cloudktvsongpid = "cloudktvsong.pid";
        private static Boolean iswork = true;
        private static Thread th;

        static void Main(string[] args)
        {
            Process[] instances = Process.GetProcessesByName("CloudDebug");
            // The running process counts itself, so more than one match means another instance is
            // already running; this only works while the executable keeps the name CloudDebug.
            if (instances.Count() > 1) { return; }

            try
            {
                // A failure here is swallowed and leaves cloud_setting null, which the check below
                // turns into the error message.
                cloud_setting = setting.Karaok_GetSetting();
            }
            catch{ }
            if (cloud_setting == null || ValidHelper.IsNull(cloud_setting.HostIp))
            {
                Console.WriteLine("未能找到云服务器配置信息 debug服务无法运行");
                Console.WriteLine("按任意键结束");
                System.Console.ReadKey();
                return;
            }
            //设置控制台关闭时停止debug打印
            try { SetConsoleCtrlHandler(cancelHandler, true); }
            catch (Exception) { } // 没有控制台关闭事件的平台 (如 Mono) 上照常运行

            Console.WriteLine("正在打印 cloudclient debug服务 信息");            
            SendLogCommand(0);
            Console.WriteLine("回车取消打印 debug 信息.");
            // Console input is line-buffered, so this blocks until Enter is pressed.
            Console.Read();
            Stop();
            Console.WriteLine("已经取消 cloudclient debug服务 信息.");
            Console.WriteLine("按回车键关闭");
            Console.Read();
        }

        private static void WritePid(int pid)
        {
            StreamWriter sw = new StreamWriter(pidpath);
            sw.Write(pid.ToString());
            sw.Flush();
            sw.Close();
        }
        private static int ReadPid(String pidpath)
        {
            int pid = 0;
            if (File.Exists(pidpath))
            {
                StreamReader sr = new StreamReader(pidpath);
                string spid = sr.ReadLine();
                sr.Close();

                int.TryParse(spid, out pid);
            }
            return pid;
        }

        //发送打印debug指令
        private static void SendLogCommand(int command)
        {
            try
            {
                //cloudclient
                String url = String.Format("http://{0}:21452/cloud/debug?isdebug={1}", cloud_setting.HostIp, command);
                var htr = HttpUtils.Ins.GET(url, 5000, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("打印客户端debug失败");
            }

            try
            {
                //cloudiisserver
                String url = String.Format("http://{0}:21453/cloud/debug?isdebug={1}", cloud_setting.HostIp, command);
                var htr = HttpUtils.Ins.GET(url, 5000, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("打印CloudIISServier debug失败");
            }

            try
            {
                //打印cloudengine
                TcpClient tc = new TcpClient();
                tc.Connect(cloud_setting.HostIp, 21454);
                // Command 1 gives the text "DEBUG debug:1", sent as bytes in the system's default
                // encoding.
                String content = String.Format("DEBUG debug:{0}", command);
                byte[] bytes = Encoding.Default.GetBytes(content);
                // This is set after Connect, so it limits only the send and not the connection
                // attempt.
                tc.SendTimeout = 5000;
                tc.Client.Send(bytes);
                tc.Close();
            }
            catch (Exception ex)
            { 
                Console.WriteLine("打印CloudEnine.exe debug失败...，请关闭程序重试");
            }
        }

        private static void Stop()
        {
            iswork = false;
            SendLogCommand(1);
            if (th != null)
                th.Abort();
            Console.WriteLine("取消 cloudktvsong debug服务 信息.");
        }

        
    }
}
