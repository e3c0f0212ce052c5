/*
 * Wraps one accepted connection and a 4 KB buffer that is reused for every receive.
 * SetupRecieveCallback starts an asynchronous receive that calls ServiceSocket.OnRecievedData with
 * this object as state. GetRecievedData ends that receive and copies out only the bytes that
 * arrived. Because all receives share one buffer, only one may be pending at a time.
 */
using System;

using System.Net.Sockets;

namespace Cloud.DownEngine
{
    public class SocketClient
    {
        private Socket m_sock;
        /// <summary>
        /// 4096 bytes; anything longer arrives over several receives, each handled separately.
        /// </summary>
        private byte[] m_byBuff = new byte[4 * 1024];
        
        public SocketClient(Socket sock)
        {
            m_sock = sock;
        }
        /// <summary>
        /// 获取
        /// </summary>
        public Socket Sock
        {
            get
            {
                return m_sock;
            }
        }
        /// <summary>
        /// 开始等待接收数据
        /// </summary>
        public void SetupRecieveCallback(ServiceSocket serviceSocket)
        {
            AsyncCallback recieveData = new AsyncCallback(serviceSocket.OnRecievedData);
            m_sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, this);
        }


        /// <summary>
        /// 获得数据
        /// </summary>
        /// <param name="ar"></param>
        /// <returns></returns>
        public byte[] GetRecievedData(IAsyncResult ar)
        {
            int nBytesRec = 0;
            try
            {
                    // Any error here is swallowed and the count stays 0, which yields an empty
                    // array that the caller treats as a disconnect.
                    nBytesRec = m_sock.EndReceive(ar);
            }
            catch { }

            byte[] byReceseved = new byte[nBytesRec];
            Array.Copy(m_byBuff, byReceseved, nBytesRec);
            return byReceseved;//返回实际接收到的字节数组
        }
    }
}
