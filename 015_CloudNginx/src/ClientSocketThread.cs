/*
 * Accepts one connection from the shared listener and serves it: each receive of up to 4096 bytes
 * is decoded as ASCII, split into lines and passed to a RequestProcessor bound to the same socket.
 * The loop repeats while the processor reports a Keep-Alive request. Each request is logged with
 * the thread name as its ID. On any exception the socket is closed and the current thread is
 * aborted.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cloud.Nginx
{
    public class ClientSocketThread
    {
        /// <summary>
        /// Must be assigned before HandleThread runs; each call takes exactly one pending
        /// connection from it.
        /// </summary>
        public TcpListener tcpl;
        private static Encoding ASCII = System.Text.Encoding.ASCII;
        public void HandleThread()
        {
            string ClientIP = "";
            string ClientPort = "";
            string SrvIP = "";
            string SrvPort = "";
            Thread thCurrentThread = Thread.CurrentThread;
            Socket sock = null;

            try
            {
                sock = tcpl.AcceptSocket();
                SrvIP = ((IPEndPoint)sock.LocalEndPoint).Address.ToString();
                SrvPort = ((IPEndPoint)sock.LocalEndPoint).Port.ToString();
                ClientIP = ((IPEndPoint)sock.RemoteEndPoint).Address.ToString();
                ClientPort=((IPEndPoint)sock.RemoteEndPoint).Port.ToString();
               
               
                RequestProcessor rp = new RequestProcessor();
                rp.sockSendData = sock;
                // The thread name becomes the request ID in log lines and in the cache file names
                // RequestProcessor builds.
                rp.RequestID = thCurrentThread.Name;

                byte[] retBuffer = new Byte[4096];
                char[] toSplit1 = { '\r', '\n' };
                String[] Requests = new string[32];


                do
                {
                    // One receive is treated as one whole request. If the client closes, numBytes
                    // is 0 and Requests becomes [""]. That matches neither GET nor HEAD and has no
                    // Connection line, so the loop ends.
                    int numBytes =sock.Receive(retBuffer, 0, 4096, 0);
                    String tmpString = ASCII.GetString(retBuffer, 0, numBytes);
                    // Splitting on '\r' and '\n' separately leaves blank entries. For example,
                    // "GET / HTTP/1.1\r\nHost: x" gives ["GET / HTTP/1.1", "", "Host: x"]. The
                    // processor matches lines by prefix, so the blanks match nothing.
                    Requests = tmpString.Split(toSplit1);
                    Console.WriteLine(Requests[0]);
                    Console.WriteLine(SrvMain.strGMTDateTime() + " Request ID=[{0}] {1}->{2} :{3}", (thCurrentThread.Name).ToString(), ((IPEndPoint)sock.RemoteEndPoint).ToString(),((IPEndPoint)sock.LocalEndPoint).ToString(), Requests[0]);
                } while (rp.ParseRequestAndProcess(Requests));
                Console.WriteLine(String.Format(SrvMain.strGMTDateTime() + " Closed ID=[{0}] {1}->{2} :Server Closed", thCurrentThread.Name, sock.LocalEndPoint.ToString(), sock.RemoteEndPoint.ToString()));
                sock.Close();
               

            }
            catch (SocketException se)
            {
                // The endpoint strings captured after accept are used here; they are still empty
                // if AcceptSocket itself failed.
                Console.WriteLine(String.Format(SrvMain.strGMTDateTime() + " Closed ID=[{0}] {1}:{2}->{3}:{4} :Client Closed", thCurrentThread.Name,ClientIP, ClientPort,SrvIP,SrvPort));
                Console.WriteLine(se.Message);
                if (sock != null) sock.Close();
                thCurrentThread.Abort();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                if (sock != null) sock.Close();
                thCurrentThread.Abort();
            }

        }
    }
}
