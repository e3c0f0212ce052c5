/*
 * Runs an asynchronous TCP listener. Setup must call CreateServiceSocket, then a Bind overload,
 * then ListenServiceSocket, then BeginAcceptServiceSocket, because each step uses the socket held
 * in m_serviceSock. Each accepted connection is wrapped in a SocketClient whose receive loop calls
 * back into OnRecievedData. That method hands each buffer to ConnectSocket for dispatch and then
 * starts the next receive. An empty receive or a dispatch exception closes that client. The accept
 * loop starts a new accept after every connection until the listening socket is disposed.
 */
using System;


using System.Net;
using System.Net.Sockets;
using System.Management;
using System.Data.SqlClient;

namespace Cloud.DownEngine
{
    public class ServiceSocket
    {

        #region 变量定义
        /// <summary>
        /// Used by OnRecievedData to write receive errors to the debug file and, when its console
        /// flag is set, to the console.
        /// </summary>
        private DebugInfoExport debugInfoExport = new DebugInfoExport();
        private ConnectSocket connectSocket = new ConnectSocket();
        public string m_hostName;//
        public IPAddress[] m_ipAddress;
        public int m_portListen;
        public Socket m_serviceSock;
        private System.Collections.ArrayList m_aryClients;
        #endregion 变量定义

        #region 静态函数
        public ServiceSocket()
        {
            //初始化成员变量
            m_hostName = GetHostName();
            // Must run after m_hostName is set, because GetIpAddress() reads that field.
            m_ipAddress = GetIpAddress();
            // Default listening port when no port is given.
            m_portListen = 8889;
            m_serviceSock = null;
        }

        public ServiceSocket(string strHostName, int iPortListen)
        {
            //初始化成员变量
            m_hostName = strHostName;
            // DNS resolution happens here in the constructor, so a name that cannot be resolved
            // makes construction throw.
            m_ipAddress = Dns.GetHostByName(strHostName).AddressList;
            m_portListen = iPortListen;
            m_serviceSock = null;
        }

        public string GetHostName()
        {
            return Dns.GetHostName();
        }
        //Gets the IP addresses identifying this service host.
        public IPAddress[] GetIpAddress()
        {
            // A null or empty host name returns null without contacting DNS.
            if (m_hostName != null && m_hostName.Length > 0)
            {
                return Dns.GetHostByName(m_hostName).AddressList;
            }
            else
            {
                return null;
            }
        }

        //Gets the IP addresses identifying the given host.
        public IPAddress[] GetIpAddress(string strHostName)
        {
            if (strHostName != null && strHostName.Length > 0)
            {
                return Dns.GetHostEntry(strHostName).AddressList;
            }
            return null;
        }

        //创建服务器socket对象
        public bool CreateServiceSocket()
        {
            //服务端实例化断节套接字
            m_serviceSock = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);
            // A failure to create the socket shows up as an exception from its constructor rather
            // than as a false result here.
            if (m_serviceSock != null)
            {
                return true;
            }
            return false;
        }

        //绑定服务器socket对象
        public bool BindServiceSocket()
        {
            //服务端绑定IP地址和端口
            m_serviceSock.Bind(new IPEndPoint(IPAddress.Parse(m_hostName), m_portListen));
            // Reached only if Bind succeeded, since the Parse and Bind calls above throw on
            // failure. m_hostName must hold an IP address literal, because IPAddress.Parse does
            // not look up host names.
            return true;
        }
        //绑定服务器socket对象
        public bool BindServiceSocket(IPAddress ipAddress, int iPortListen)
        {
            // Returns false only when the address is null and the port is 0 together; either one
            // alone still goes on to Bind.
            if (ipAddress == null && iPortListen == 0)
            {
                return false;
            }
            //服务端绑定IP地址和端口
            m_serviceSock.Bind(new IPEndPoint(ipAddress, iPortListen));
            return true;
        }

        //侦听服务器socket对象的消息
        public void ListenServiceSocket(int ibacklog)
        {
            if (ibacklog <= 0)
            {
                // A backlog of zero or less becomes 10 queued pending connections.
                ibacklog = 10;
            }
            //服务端侦听
            m_serviceSock.Listen(ibacklog);
        }

        //开始接受客户端发送的数据请求
        public void BeginAcceptServiceSocket()
        {
            // 异步接受连接request
            m_serviceSock.BeginAccept(new AsyncCallback(OnConnectRequest), m_serviceSock);
        }

        // 处理客户端的连接
        public void OnConnectRequest(IAsyncResult ar)
        {
            // AsyncState is the listening socket given to BeginAccept, so the next accept is
            // started on the same socket.
            Socket serviceSock = (Socket)ar.AsyncState;
            try
            {
                // EndAccept yields the connected client socket, and NewConnection starts its first
                // receive.
                NewConnection(serviceSock.EndAccept(ar));
            }
            catch (ObjectDisposedException)
            {
                return; // 监听已关闭: 不再接受连接 (否则下面的 BeginAccept 在线程池上抛出, 进程退出)
            }
            catch (Exception exp)
            {
                // Other accept errors are printed, and the loop still starts the next accept
                // below.
                Console.WriteLine(exp.ToString());
            }

            //监听下个连接到来 BeginAccept是异步非阻塞的
            serviceSock.BeginAccept(new AsyncCallback(OnConnectRequest), serviceSock);
        }

        //当有新连接到来时用新目标创建一个socket
        public void NewConnection(Socket sockClient)
        {
            // The only reference to this client is its pending receive, which hands it back as
            // AsyncState.
            SocketClient client = new SocketClient(sockClient);
            client.SetupRecieveCallback(this);
        }

        /// <summary>
        /// 处理客户端送来的网络信息
        /// </summary>
        /// <param name="ar">返回值和控制SOCKET状态</param>
        public void OnRecievedData(IAsyncResult ar)
        {
            try
            {
                // This is the SocketClient passed as state by SetupRecieveCallback.
                SocketClient client = (SocketClient)ar.AsyncState;
                // GetRecievedData returns an empty array both on an orderly close and when
                // EndReceive fails, so both cases take the close path below.
                byte[] aryRet = client.GetRecievedData(ar);

                //判断一下是否已经断开连接
                if (aryRet.Length < 1)
                {
                    // No new receive is started after closing, which ends this client's loop.
                    client.Sock.Close();
                    return;
                }
                //处理接收到的数据
                try
                {
                    // A fresh ConnectSocket is created for every message; it has no fields, so
                    // nothing carries over between calls.
                    ConnectSocket connectSocket = new ConnectSocket();
                    connectSocket.DealWith(aryRet, client);
                }
                catch (Exception ex)
                {
                    Common.com.ClassLoger.Error("OnRecievedData", ex.Message);
                    client.Sock.Close();
                    return;
                }

                //继续监听
                client.SetupRecieveCallback(this);
            }
            catch (Exception exp)
            {
                // Covers failures in reading the data or starting the next receive. No new receive
                // follows, so that client stops being served. Logging runs whenever the print flag
                // is set, which is always true as constructed.
                if (this.debugInfoExport.bStbIsPrintDebugInfo)
                {
                    if (this.debugInfoExport.bStbIsShowConsole)
                    {
                        Console.WriteLine("*************** " + DateTime.Now.ToString() + " OnRecievedData ***************");
                        Console.WriteLine(exp.ToString());
                    }
                    debugInfoExport.StbWriteInfo("*************** " + DateTime.Now.ToString() + " OnRecievedData ***************");
                    debugInfoExport.StbWriteInfo(exp.ToString());
                }
            }
        }

        #endregion 静态函数

        //关闭储存socket对象
        public void CloseServiceSocket()
        {
            // Closing makes the pending BeginAccept complete, so EndAccept then throws
            // ObjectDisposedException, which OnConnectRequest treats as the signal to stop
            // accepting.
            m_serviceSock.Close();
            m_serviceSock.Dispose();
        }


    }
}
