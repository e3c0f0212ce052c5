/*
 * Broadcasts a presence heartbeat and keeps a short-lived Redis key fresh, on one thread-pool loop
 * that start queues and stop ends. Every 5 seconds it fills the reused msgBuff struct and sends it
 * as a UDP datagram to a fixed multicast group and port, from a socket bound to the host IP. It
 * then either writes the current Unix time under "livestatus:3" with a 15-second expiry or deletes
 * that key.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Common;
using Cloud.ViewModes;
using Common.com;
using Common.cache;

namespace Cloud.DownEngine.op
{
    /// <summary>
    /// 心跳广播
    /// </summary>
    public class HeartBeat : IWork
    {
        private tagRevcBuffer msgBuff;
        public void start()
        {
            //发送UDP组播
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // Interval in seconds between sends; it is set back to 5 at the start of every
                // attempt, so a 60-second back-off lasts for one wait only.
                int nTime = 5;
                int nFailCount = 0;
                int second = 0;
                while (iswork)
                {
                    second++;
                    Thread.Sleep(1000);
                    if (second >= nTime)
                    {
                        second = 0;
                        try
                        {
                            nTime = 5;
                            msgBuff.nType = 3;
                            char type = Convert.ToChar((uint)(0 + ((msgBuff.nType >> 0) & 0xFF) + ((msgBuff.nType >> 8) & 0xFF) + ((msgBuff.nType >> 16) & 0xFF) + ((msgBuff.nType >> 24) & 0xFF)));
                            msgBuff.nReserve = 0;
                            char reserve = Convert.ToChar((uint)(0 + ((msgBuff.nReserve >> 0) & 0xFF) + ((msgBuff.nReserve >> 8) & 0xFF) + ((msgBuff.nReserve >> 16) & 0xFF) + ((msgBuff.nReserve >> 24) & 0xFF)));
                            msgBuff.strReserve = type.ToString() + reserve.ToString();
                            msgBuff.strIP = ClientSettingHelper.Setting.HostIp;
                            msgBuff.strEnd = "";

                            IPEndPoint remote_point = new IPEndPoint(IPAddress.Parse("233.0.0.1"), 5150);
                            // Binds the sender to HostIp; port 0 lets the system choose the local
                            // port.
                            IPEndPoint group = new IPEndPoint(IPAddress.Parse(ClientSettingHelper.Setting.HostIp), 0);
                            byte[] msg = PublicFunc.StructToBytes(msgBuff);
                            UdpClient vard_udpclient = new UdpClient(group);
                            vard_udpclient.Send(msg, msg.Length, remote_point);

                            vard_udpclient.Close();
                            string strkey = string.Format("livestatus:{0}", 3);
                            // No store, or a positive MealType, removes the key; otherwise each
                            // beat rewrites it, and the 15-second expiry covers two missed
                            // 5-second beats before the key disappears.
                            if (Global.Instance.StoreId <= 0 || Global.Instance.MealType > 0)
                            {
                                _redisstring.Del(strkey);
                            }
                            else
                            {
                                string value = JsonHelper.SerializeObject(Utils.GetUnixTime().ToStr());
                                _redisstring.set(strkey, value);
                                _redisstring.Expire(strkey, 15);
                            }

                        }
                        catch (Exception ex)
                        {
                            nFailCount++;
                            // nFailCount is not cleared on success, so every tenth failure overall
                            // triggers one 60-second wait.
                            if (nFailCount == 10)
                            {
                                nTime = 60;
                                nFailCount = 0;
                            }
                            ClassLoger.Error("CloudEngine", "发送广播失败", ex.Message);
                        }
                    }
                }
            });


        }

        /// <summary>
        /// 停止
        /// </summary>
        public void stop()
        {
            iswork = false;
        }

        private bool iswork = true;
        RedisString _redisstring = new RedisString(5);
    }
}
