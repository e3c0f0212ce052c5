/*
 * Reports this machine's hardware identity to the data layer about every 12 hours, on one
 * thread-pool loop that start queues and stop ends. Each report gathers the first processor ID,
 * the baseboard serial, a sorted list of adapter MAC addresses and the store ID. It adds two IDs
 * fetched over TCP from a dongle server, serializes everything as JSON and hands it to
 * KtvInfoCountAccess. The dongle lookup gates the report: with no server configured or a failed
 * exchange nothing is sent and the loop retries sooner. The public helpers catch their own errors
 * and return an empty string or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using Common;
using Common.com;
using Cloud.ViewModes;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Dynamic;
using System.Security.AccessControl;
using System.Security;
using System.Security.Principal;
using Cloud.DataAccess;
using Cloud.ViewModes.IISService;
namespace Cloud.DownEngine.op
{
    //计算机设置
    class ComputerSetting : IWork
    {
        //开始
        public void start()
        {
            ThreadPool.QueueUserWorkItem(ComputerInfo);
        }

        KtvInfoCountAccess _ktvaccess = new KtvInfoCountAccess();

        //计算机信息
        public void ComputerInfo(object obj)
        {
            // Starts 120 seconds short of the 43200-second (12-hour) period, so the first report
            // goes out about two minutes after start.
            int nTime = 43080;//计时（秒）

            while (IsWork)
            {
                Thread.Sleep(1000);
                nTime++;
                if (nTime >= 12 * 60 * 60)
                {
                    // After an attempt with dongle IDs and no exception, the counter waits the
                    // full 12 hours before the next one.
                    nTime = 0;
                    string strDogName = Utils.DogName;//信息授权码
                    try
                    {
                        string cupid = GetCpuId();
                        string baid = GetBaseboard();
                        string addr = ShowAdapterInfo();
                        int store = Global.Instance.StoreId;
                        var info = GetDogDeviceInfo();
                        // Without dongle IDs no report is built; the else branch sets the counter
                        // 600 seconds short of the period, so the attempt repeats in 10 minutes.
                        if (info != null)
                        {
                            var computer = new
                            {
          store = store,               //门店ID
          dogname = strDogName,        //授权码
          cpu = cupid,                 //cpuID
          baseborad = baid,            //主板ID
          nadar = addr,               //网卡地址
          mDogDeveloperID = info.mDogDeveloperID,     //加密狗序列号
          mDogDeviceID = info.mDogDeviceID,          //加密狗厂商ID
          maxuser = Utils.MaxUser,        //可用点数量
                            };
                            var data = JsonHelper.SerializeObject(computer);
                            ClassLoger.DEBUG("CloudEngine", "computer", data);
                            // The boolean result only controls the success log; the CPU, baseboard
                            // and MAC log below is written either way.
                            if (_ktvaccess.KtvComputerInfo(data))
                            {
                                ClassLoger.Info("CloudEngine", "ComputerInfor", "添加成功！");
                            }
                            ClassLoger.Info("CloudEngine", "ComputerInfor", string.Format("CupID={0},主板ID={1},网卡Max={2}", cupid, baid, addr));
                        }
                        else
                            nTime = 12 * 60 * 60 - 600;
                    }
                    catch (Exception ex)
                    {
                        // Any exception escaping the block sets the counter 3600 seconds short, so
                        // the next attempt comes one hour later.
                        nTime = 12 * 60 * 60 - 3600;
                        ClassLoger.Error("CloudEngine", "ComputerInfo", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Stop flag for the loop; stop clears it, and the loop ends after its current sleep.
        /// </summary>
        private bool IsWork = true;

        //cpu信息
        public string GetCpuId()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection mo = mc.GetInstances();

                string strID = null;
                // Reads only the first Win32_Processor instance; with no instances strID stays
                // null and null is returned.
                foreach (ManagementObject mo1 in mo)
                {
                    strID = mo1.Properties["ProcessorId"].Value.ToString();

                    break;
                }

                return strID;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "GetCpuId", ex.Message);
            }

            return "";
        }

        //主板id
        public string GetBaseboard()
        {
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_baseboard");
                string serialNumber = string.Empty;
                // Each instance overwrites serialNumber, so the last baseboard's serial wins; with
                // no instances the result is an empty string.
                foreach (ManagementObject mo in mos.Get())
                {
                    serialNumber = mo["SerialNumber"].ToString();
                }

                return serialNumber;
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "GetBaseboard", ex.Message);
            }

            return "";
        }

        //获取计算机网卡
        public string ShowAdapterInfo()
        {
            try
            {
                // If HostIp is null, the Contains call below throws and the catch returns an empty
                // string.
                string ip = ClientSettingHelper.Setting.HostIp;//客户端获取的IP地址
                NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
                List<string> strlist = new List<string>();
                foreach (NetworkInterface net in nets)
                {
                    //遍历所有NetworkInterface对象
                    //这个对象,有自己的属性和集合类
                    //首先遍历UnicastIPAddressInformation

                    foreach (UnicastIPAddressInformation unip in net.GetIPProperties().UnicastAddresses)
                    {

                        //获得IP类型采用InterNetwork
                        if (unip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (ip.Contains("127.0.0.1") || !"127.0.0.1".Contains(unip.Address.ToString()))
                            {
                                // One MAC is added per matching IPv4 address, so an adapter with
                                // two IPv4 addresses appears twice.
                                strlist.Add(net.GetPhysicalAddress().ToStr());
                            }
                        }
                    }

                }
                // Sorting makes the joined string independent of enumeration order: two adapters A
                // and B always give "A|B".
                strlist.Sort();
                return string.Join("|", strlist.ToArray());
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "ShowAdapterInfo", ex.Message);
            }

            return "";

        }

        //加密狗开发商识别码
        public dynamic GetDogDeviceInfo()
        {
            try
            {
                string server = Utils.DogServer;
                // No configured dongle server yields null, which ComputerInfo treats as a failed
                // lookup.
                if (string.IsNullOrEmpty(server)) return null;
                var data = _GetDogDeviceInfo(server);
                // Copies three fields of the returned struct into a dynamic object; ComputerInfo
                // reads mDogDeveloperID and mDogDeviceID from it.
                dynamic info = new ExpandoObject();
                info.mDogBAK = data.mDogBAK;
                info.mDogDeveloperID = data.mDogDeveloperID;
                info.mDogDeviceID = data.mDogDeviceID;
                return info;
            }
            catch (Exception ex)
            {
         
                // Exceptions from _GetDogDeviceInfo, including its final throw, end here, so
                // callers get null instead of an exception.
                ClassLoger.Error("CloudEngine", "GetDogDeviceInfo", ex);
            }
            return null;
        }

        private static tagDogDeviceInfo _GetDogDeviceInfo(string dogserverip)
        {
            TcpClient t = new TcpClient();
            try
            {
                // A failed connect is only logged; Connected stays false and execution falls
                // through to the throw at the end.
                t.Connect(dogserverip, 6688);
            }
            catch (Exception ex)
            {
                ClassLoger.Error("CloudEngine", "_GetDogDeviceInfo " + dogserverip, ex);
            }
            if (t.Connected)
            {
                try
                {
                    tagDogDeviceRevcBuffer msge = new tagDogDeviceRevcBuffer();
                    msge.nType = 103;
                    byte[] buffer = PublicFunc.StructToBytes(msge);
                    t.Client.Send(buffer);
                    buffer = new byte[4];
                    // Receive waits at most 2 seconds; a timeout raises an exception that the
                    // catch below handles.
                    t.Client.ReceiveTimeout = 2000;
                    int recv = t.Client.Receive(buffer);
                    if (recv == 4)
                    {
                        // The 4-byte reply header gives a count of 64-byte units: a header of 2
                        // means a 128-byte body.
                        int rlen = PublicFunc.ByteToInt(buffer) * 64;
                        buffer = new byte[rlen];
                        recv = t.Client.Receive(buffer);
                        // Receive can return fewer bytes than requested; a short body is logged
                        // and treated as failure.
                        if (recv == rlen)
                        {
                            object obj = PublicFunc.BytesToStruct(buffer, typeof(tagDogDeviceInfo));
                            if (obj != null && obj is tagDogDeviceInfo)
                            {
                                t.Close();
                                return (tagDogDeviceInfo)obj;
                            }
                        }
                        else
                        {
                            ClassLoger.Fail("CloudEngine", "_GetDogDeviceInfo/3", recv.ToString());
                        }
                    }
                    else
                    {
                        ClassLoger.Fail("CloudEngine", "_GetDogDeviceInfo/1", recv.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ClassLoger.Error("CloudEngine", "/_GetDogDeviceInfo/2" + dogserverip, ex);
                    t.Close();
                }
            }
            // Every path that does not return a parsed struct reaches this throw.
            throw new Exception("获取信息错误...");
        }

        //移除
        public void stop()
        {
            IsWork = false;
        }
    }
}
