/*
 * Opens a listening socket on the configured host IP at port 21454 from a dedicated worker thread.
 * The worker retries once per second until setup succeeds. After each failure it logs the error,
 * uploads a termination log entry and calls LoginAPI.DelDownClent. Once listening succeeds, the
 * thread ends; incoming connections are accepted asynchronously by ServiceSocket. stop clears the
 * loop flag, closes the listener and aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common.com;
using Cloud.ViewModes.IISService;
using Cloud.FileTransmit.DownManage;
using Cloud.DataAccess;
using System.Net.Sockets;
using Cloud.ShowModels;
using Cloud.ShowModels.local;
using Common.dal;
using Cloud.ViewModes;
using Cloud.DownEngine.DownManage;

namespace Cloud.DownEngine.op
{
	public class SocketService : IWork
	{
		/// <summary>
		/// 工作状态
		/// </summary>
		private bool IsWork = true;

		/// <summary>
		/// 服务消息获取
		/// </summary>
		ServiceSocket objServiceSocket;
		/// <summary>
		/// 工作线程
		/// </summary>
		Thread th_worker;
		/// <summary>
		/// 启动服务
		/// </summary>
		public void start()
		{
			th_worker = new Thread(Work);
			th_worker.Start();
		}

		/// <summary>
		/// 工作线程
		/// </summary>
		void Work()
		{
			while (IsWork)
			{
				Thread.Sleep(1000);
				try
				{
					objServiceSocket = new ServiceSocket(ClientSettingHelper.Setting.HostIp, 21454);
					// A failed create is attempted one more time before binding; bind, listen
					// (backlog 10) or accept failures throw and go to the catch.
					if (!objServiceSocket.CreateServiceSocket())
					{
						objServiceSocket.CreateServiceSocket();
					}
					objServiceSocket.BindServiceSocket();
					objServiceSocket.ListenServiceSocket(10);
					objServiceSocket.BeginAcceptServiceSocket();
					ClassLoger.Info("CloudEngine", "SocketService:Work()", "服务已正常启动");
				}
				catch (Exception ex)
				{
					ClassLoger.Error("CloudEngine", "SocketService:Work()", ex.Message);
                    //意外停止维护日志
                    new UploadMusicAccess().UploadLogCon(Utils.DogName, new List<UploadLogModel>() { new UploadLogModel { LogCon = "CloudEngine意外终止", LogType = 8 } });
					LoginAPI.Ins.DelDownClent();
					continue;
				}
				// Leaves the loop after one successful setup; a failure reaches continue instead
				// and retries after the next 1-second sleep.
				break;
			}
		}


		/// <summary>
		/// 工作关闭
		/// </summary>
		public void stop()
		{
			try
			{
				IsWork = false;//停止服务
				// Closing the socket ends its listening, and the abort stops a worker that is
				// still retrying.
				objServiceSocket.CloseServiceSocket();//关闭端口监听
				if (th_worker != null)
					th_worker.Abort();
			}
			catch (Exception ex)
			{
				ClassLoger.Error("CloudEngine", "SocketService:stop()", ex.Message);
			}
		}
	}
}
