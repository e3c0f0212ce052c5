/*
 * Keeps a cached map of file-server groups, each with its list of servers, and the main group ID,
 * both refreshed from LoginAPI by a background thread every half hour. start also queues two
 * self-check loops, one per minute each. One checks the IIS-side service and restarts it when it
 * stops answering. The other tracks the client's state and sets CloudDown's status flag from it.
 * All three loops poll the shared IsWork flag once per second, so stop ends them at their next
 * tick.
 */
using Cloud.ShowModels.local;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Cloud.ViewModes.ViewService;
using Common.com;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Cloud.DownEngine.op
{
	/// <summary>
	/// 获取主服务器存储
	/// </summary>
	public class ServerDisk : IWork
	{

		/// <summary>
		/// 服务盘符存储
		/// </summary>
		private Dictionary<int, List<FileServer>> _file_dict = null;
		/// <summary>
		/// Created on first access to Ins; SettingCheck reads File_Dict and MainGroupID from this
		/// one instance.
		/// </summary>
		private static ServerDisk _ins = null;
		private bool IsWork = true;
		public static ServerDisk Ins
		{
			get
			{
				if (_ins == null)
				{
					_ins = new ServerDisk();
				}
				return _ins;
			}
		}

		public Dictionary<int, List<FileServer>> File_Dict
		{
			get
			{
				return _file_dict;
			}
		}

		/// <summary>
		/// 主组ID
		/// </summary>
		public int MainGroupID { get; set; }

		/// <summary>
		/// 获取服务器存储信息
		/// </summary>
		public void start()
		{
			new Thread(() =>
			{
				// Starting 5 below the 1800-tick threshold makes the first refresh run about 5
				// seconds after start.
				int count = 30 * 60 - 5;
				while (IsWork)
				{
					count++;
					Thread.Sleep(1 * 1000);
					if (count >= 30 * 60)//半小时
					{
						count = 0;//重置时限
						try
						{
							if (_file_dict == null)
							{
								_file_dict = new Dictionary<int, List<FileServer>>();
							}
							var mainid = LoginAPI.Ins.getmaingroup();
							if (mainid > 0)
							{
								MainGroupID = mainid;
							}
							else
							{
								ClassLoger.Error("CloudEngine", "DownEngine:ServerDisk()_没有获取得主组ID");
							}
							var fs_dict_temp = LoginAPI.Ins.getfileservers();
							if (fs_dict_temp != null && fs_dict_temp.Count > 0)
							{
								// The whole dictionary is swapped only when the reply is
								// non-empty, so a failed or empty fetch keeps the previous groups.
								_file_dict = fs_dict_temp;
							}
							else
							{
								// 1795 means the next attempt comes about 5 seconds later instead
								// of waiting another half hour.
								count = 30 * 60 - 5;//重置时限
								ClassLoger.Error("CloudEngine", "DownEngine:ServerDisk()_没有获取组列表");
							}
						}
						catch (Exception ex)
						{
							// 1770 retries about 30 seconds after an exception.
							count = 30 * 60 - 30;//重置时限
							ClassLoger.Error("CloudEngine", "DownEngine:ServerDisk" + ex.Message);
						}
					}
				}

			}).Start();
			//服务自检
			ThreadPool.QueueUserWorkItem(TestCloudIISServer);
			ThreadPool.QueueUserWorkItem(TestCloudClient);
		}

		private void TestCloudIISServer(object obj)
		{
			int count = 55;
			int exptCount = 0;
			while (IsWork)
			{
				Thread.Sleep(1 * 1000);
				count++;
				if (count >= 60)
				{
					exptCount = 0;
					count = 0;
					try
					{
						// Up to three zero replies, 10 seconds apart; on the third, the
						// CloudEngine process in this folder is killed and the CloudIISServices
						// service is started.
						while (LoginAPI.Ins.cloudiiserveruse() == 0)
						{
							exptCount++;
							if (exptCount >= 3)
							{
								break;
							}
							Thread.Sleep(10 * 1000);
						}
						if (exptCount >= 3)
						{
							Kill("CloudEngine");
							LibraryRefViewModel.Ins.StartService("CloudIISServices");
						}
						ClassLoger.DEBUG("CloudEngine", "TestCloudIISServer", string.Format("CloudIISServer服务运行正常！"));
					}
					catch (Exception ex)
					{
						ClassLoger.Error("CloudEngine", "TestCloudIISServer", ex.Message);
					}
				}
			}
		}

		private void TestCloudClient(object obj)
		{
			int count = 55;
			int time = 60;
			int exptCount = 0;
			while (IsWork)
			{
				Thread.Sleep(1 * 1000);
				count++;
				if (count >= time)
				{
					count = 0;
					try
					{
                        if (LoginAPI.Ins.CloudClientstate() == 0)
                        {
							// exptCount is reset only when it reaches 3, so any three zero replies
							// trigger this, even if they are not consecutive. Then checks slow to
							// every 300 seconds until a non-zero reply restores 60.
							exptCount++;
							if (exptCount < 3)
							{
								continue;
							}
							exptCount = 0;
							time = 300;
							DownManage.EmuleDown.Instance.StopCloudClinetDown();
							CloudDown.Ins.ShowStatus = false;
						}
						else
						{
							time = 60;
							CloudDown.Ins.ShowStatus = true;
						}
						ClassLoger.DEBUG("CloudEngine", "TestCloudClient", string.Format("CloudClient运行正常！"));
					}
					catch (Exception ex)
					{
						ClassLoger.Error("CloudEngine", "TestCloudClient", ex.Message);
					}
				}
			}
		}


		/// <summary>
		/// 结束进程
		/// </summary>
		/// <param name="name"></param>
		public void Kill(string name)
		{
			try
			{
				var clientptls = Process.GetProcessesByName(name);
				if (clientptls.Length != 0)
				{
					for (var i = 0; i < clientptls.Length; i++)
					{
						// A process is killed only if its executable path equals name.exe in this
						// application's base directory, compared case-insensitively. Any exception
						// silently ends the whole loop.
						if (clientptls[i].MainModule.FileName.ToLower().Equals(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("{0}.exe", name)).ToLower()))
						{
							clientptls[i].Kill();
						}
					}
				}
			}
			catch
			{

			}
		}

		public void stop()
		{
			IsWork = false;
		}
	}
}
