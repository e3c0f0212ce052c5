/*
 * Sends text commands as UDP datagrams, either at once through send or queued through Post with an
 * optional delay. start binds a UdpClient to the configured host IP on a system-assigned port,
 * creates both queues and launches the sender thread. Post therefore must not be called before
 * start. Post adds to the command queue under locker. The sender thread polls every 100 ms and
 * uses LoadCmd to move commands that are due into the send queue, then sends each one and ignores
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Cloud.ViewModes;
using System.Threading;

using Common.com;
namespace Cloud.DownEngine.op
{
	public class UDPSendServer : IDisposable, IWork
	{
		public static int UDP_SEND_PORT = 20151;
		private static object locker = new object();

		private UDPSendServer() { }
		private static UDPSendServer mUDPSendServer;
		public static UDPSendServer Ins
		{
			get
			{
				if (mUDPSendServer == null)
				{
					lock (locker)
					{
						if (mUDPSendServer == null)
						{
							mUDPSendServer = new UDPSendServer();
						}
					}
				}
				return mUDPSendServer;
			}
		}

		const int SEND_INTERVAL = 100;
		List<command> mCmdQueue;
		List<command> mSendQueue;
		Thread send_thread;
		bool mRunning = false;
		UdpClient udpserver;

		private void UDPSendThread()
		{
			while(mRunning)
			{
				if (mCmdQueue.Count <= 0)
				{
					try
					{
						Thread.Sleep(SEND_INTERVAL);
					}
					catch (Exception)
					{
						// An exception during the sleep (such as a thread interrupt) ends the
						// sender loop.
						mRunning = false;
					}
					continue;
				}
				LoadCmd();
				foreach (command e in mSendQueue)
				{
					try
					{
						send(e.cmd, e.tagetip, e.point);
					}
					catch
					{ }
				}
				mSendQueue.Clear();
			}
		}

		public void Post(string cmd, string dstAddr,int aftermillissecond=0)
		{
			lock (locker)
			{
				aftermillissecond = aftermillissecond < 0 ? 0 : aftermillissecond;
				// This overload leaves point at 0, which send replaces with UDP_SEND_PORT (20151).
				mCmdQueue.Add(new command() { cmd = cmd, tagetip = dstAddr , sendtime = DateTime.Now.AddMilliseconds(aftermillissecond) });
			}
		}

		public void Post(string cmd, string dstAddr,int point, int aftermillissecond = 0)
		{
			lock (locker)
			{
				aftermillissecond = aftermillissecond < 0 ? 0 : aftermillissecond;
				mCmdQueue.Add(new command() { cmd = cmd, tagetip = dstAddr, sendtime = DateTime.Now.AddMilliseconds(aftermillissecond) , point = point });
			}
		}

		public void LoadCmd()
		{
			lock (locker)
			{
				foreach (command e in mCmdQueue)
				{
					// A command is released once its send time is less than 2 seconds away.
					// Posting with a 5000 ms delay therefore sends it about 3 seconds later.
					if ((e.sendtime - DateTime.Now).TotalMilliseconds < 2000)
					{
						mSendQueue.Add(e);
					}
				}
				// Removal happens in a second pass because changing mCmdQueue inside its own
				// foreach would throw.
				foreach (command e in mSendQueue)
				{
					mCmdQueue.Remove(e);
				}
			}
		}

		private bool CmdQueueIsEmpty
		{
			get 
			{
				lock (locker)
				{
					return mCmdQueue.Count > 0;
				}
			}
		}

		public bool send(string[] cmds, string dstAddr, int point = 2008)
		{
			if (dstAddr == null)
			{
				return false;
			}
			if (udpserver != null)
			{
				// Each string becomes one datagram encoded with Encoding.Default. The first
				// failure stops the rest and returns false.
				for (int i = 0; i < cmds.Length; i++)
				{
					string cmd = cmds[i];

					try
					{
						byte[] sendbytes = Encoding.Default.GetBytes(cmd);
						// A port of 0 or below falls back to UDP_SEND_PORT.
						if (0 >= point)
						{
							point = UDP_SEND_PORT;
						}
						udpserver.Send(sendbytes, sendbytes.Length, dstAddr, point);
					}
					catch (Exception)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public bool send(string cmd, string dstAddr, int point)
		{
			return send(new string[] { cmd }, dstAddr, point);
		}

		public void Dispose()
		{
			// The sender loop stops, the thread is aborted and the socket is closed; queued
			// commands are not sent.
			mRunning = false;
			if (send_thread != null)
			{
				send_thread.Abort();
			}
			if (udpserver != null)
			{
				udpserver.Close();
			}
		}

		struct command
		{
			public string cmd;
			public string tagetip;
			public int point;
			public DateTime  sendtime;
		};

		/// <summary>
		/// 主逻辑，开启服务
		/// </summary>
		public void start()
		{
			IPEndPoint ip = new IPEndPoint(IPAddress.Parse(ClientSettingHelper.Setting.HostIp), 0);
			udpserver = new UdpClient(ip);

			mRunning = true;
			mCmdQueue = new List<command>();
			mSendQueue = new List<command>();

			send_thread = new Thread(new ThreadStart(UDPSendThread));
			send_thread.Start();
		}

		/// <summary>
		/// 主逻辑，关闭服务
		/// </summary>
		public void stop()
		{
			Dispose();
		}
	}
}
