using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cloud.DataAccess;
using MySql.Data.MySqlClient;
using Xunit;

namespace Cloud.Tests.DEBUG
{
    /// <summary>
    /// CloudDebug.exe 作为独立进程运行 (工作目录为测试目录, 经 thunder.ini 读库)
    /// </summary>
    [Collection("karaok")]
    public class CloudDebugTests
    {
        private static void SetHostIp(string ip)
        {
            DataBaseCommon.Int.ExecuteSql("delete from Cloud_AppSetting where Setting_Name=@name", new MySqlParameter("@name", "云服务器内网IP"));
            if (ip != null)
                DataBaseCommon.Int.ExecuteSql("insert into Cloud_AppSetting(Setting_Name,Setting_Value) values(@name,@value)",
                    new MySqlParameter("@name", "云服务器内网IP"), new MySqlParameter("@value", ip));
        }

        private static string RunCloudDebug()
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "CloudDebug.exe")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write("\n\n");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void DebugOnThenOff_ReachesEngineSocket()
        {
            SetHostIp("127.0.0.1");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 21454);
            listener.Start();
            try
            {
                Task<List<string>> received = Task.Run(() =>
                {
                    List<string> commands = new List<string>();
                    for (int i = 0; i < 2; i++)
                    {
                        using (TcpClient c = listener.AcceptTcpClient())
                        {
                            byte[] buffer = new byte[100];
                            int n = c.GetStream().Read(buffer, 0, buffer.Length);
                            commands.Add(Encoding.Default.GetString(buffer, 0, n));
                        }
                    }
                    return commands;
                });
                RunCloudDebug();
                Assert.True(received.Wait(30000));
                Assert.Equal(new[] { "DEBUG debug:0", "DEBUG debug:1" }, received.Result);
            }
            finally
            {
                listener.Stop();
                SetHostIp("127.0.0.1");
            }
        }

        [Fact]
        public void MissingServerSetting_ReportsAndEnds()
        {
            SetHostIp(null);
            try
            {
                Assert.Contains("未能找到云服务器配置信息", RunCloudDebug());
            }
            finally
            {
                SetHostIp("127.0.0.1");
            }
        }
    }
}
