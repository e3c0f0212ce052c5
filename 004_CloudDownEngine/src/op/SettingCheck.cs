/*
 * Holds this engine's download settings and picks where downloaded resources are stored. start
 * queues three polling loops. One copies system settings from the database into Sys_Dict every
 * hour. One rebuilds the main-group and outside-group disk lists once a day, working from the
 * groups ServerDisk has fetched. One recomputes the service and download time windows every
 * minute. The InputDisk overloads read the cached disk lists, pick a disk and ask DiskCheck for a
 * path. When a list is empty they refresh it and retry. ReadSetting(true) also reloads the client
 * settings and applies the download speed limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.DataAccess;
using System.Threading;
using System.Data;
using Common.dal;
using Common.com;
using Cloud.ViewModes;
using Cloud.FileTransmit.DownManage;
using Cloud.ViewModes.IISService;
using Cloud.ViewModes.ViewService;
using Cloud.DataAccess.local;
using Cloud.ShowModels.local;

namespace Cloud.DownEngine.op
{
	public class SettingCheck : IWork
	{
		private static SettingCheck _ins = null;

		private IISAccess _iisaccess = new IISAccess();
		private MusicAccess _musicaccess = new MusicAccess();
		private bool IsWork = true;
		public bool _isalwayDown = false;//是否长时间下载
		private bool _isStop = true;//是否停在
		private bool _isDownStop = true;//是否停在

		/// <summary>
		/// 服务存储信息
		/// </summary>
		public Dictionary<int, List<FileServer>> Fs_disc
		{
			get
			{
				// ServerDisk replaces its dictionary on each successful refresh, so this returns
				// the latest groups and is null until the first refresh.
				return ServerDisk.Ins.File_Dict;
			}
		}
		/// <summary>
		/// 是否长时间下载
		/// </summary>
		public bool IsAlwayDown
		{
			get
			{
				return _isalwayDown;
			}
		}
		/// <summary>
		/// 是否暂停
		/// </summary>
		public bool IsStop
		{
			get
			{
				return _isStop;
			}
		}
		/// <summary>
		/// 是否下载时间限制停止
		/// </summary>
		public bool IsDownStop
		{
			get
			{
				return _isDownStop;
			}
			set
			{
				_isDownStop = value;
			}
		}
		private Dictionary<string, string> sys_dict = new Dictionary<string, string>();
		private DownLoadAccess _dlaccess = new DownLoadAccess();

		public Dictionary<string, string> Sys_Dict
		{
			get
			{
				return sys_dict;
			}
		}

		public static SettingCheck Ins
		{
			get
			{
				if (_ins == null)
				{
					_ins = new SettingCheck();
				}
				return _ins;
			}
		}
		public void start()
		{
			//获取分点配置
			ThreadPool.QueueUserWorkItem(CheckSetting);
			//磁盘选择
			ThreadPool.QueueUserWorkItem(SelectDisk);
			//软件配置
			ThreadPool.QueueUserWorkItem((e) =>
		   {
			   // Every 60 seconds ReadSetting(false) only recomputes the time-window flags,
			   // without reloading settings or touching the speed limit.
			   int count = 0;
			   while (IsWork)
			   {
				   Thread.Sleep(1 * 1000);
				   count++;
				   if (count >= 60)
				   {
					   count = 0;
					   ReadSetting(false);
				   }
			   }
		   }, null);
		}

		public void stop()
		{
			IsWork = false;
		}

		#region iis控制模块

		/// <summary>
		///  设置字典
		/// </summary>
		/// <param name="obj"></param>
		private void CheckSetting(object obj)
		{
			// 3590 puts the first load about 10 seconds after start, then one load every 3600
			// seconds.
			int count = 59 * 60 + 50;
			while (IsWork)
			{
				count++;
				Thread.Sleep(1 * 1000);
				if (count >= 60 * 60)
				{
					count = 0;
					try
					{
						DataTable dt = new SystemSetDal().GetSystemSet();
						if (dt != null && dt.Rows.Count > 0)
						{
							foreach (DataRow dr in dt.Rows)
							{
								// Each row overwrites the value under its name; keys are never
								// removed, and any failure is swallowed until the next hour.
								sys_dict[ValidHelper.ToStr(dr["SettingInfo_Name"])] = ValidHelper.ToStr(dr["SettingInfo_Value"]);
							}
						}
					}
					catch
					{ }
				}
			}
		}

		public void ReadSetting(bool isref = true)
		{
			try
			{
				// Up to three tries: if Setting is still null, isref is forced to true so the next
				// pass reloads it.
				for (int i = 0; i < 3; i++)
				{
					if (isref)
					{
						ClientSettingHelper.ReadSetting(1);
					}
					if (ClientSettingHelper.Setting != null)
					{
						ClassLoger.DEBUG("CloudEngine.ReadSetting", "刷新软件配置");
						_isalwayDown = ClientSettingHelper.Setting.IsAlwayDown;
						//停止服务
						var bs = ClientSettingHelper.Setting.StartTime;
						var es = ClientSettingHelper.Setting.EndTime;
						//下载时间
						var down_bs = ClientSettingHelper.Setting.DownBTime;
						var down_es = ClientSettingHelper.Setting.DownETime;
						var nowhour = DateTime.Now.Hour;
						// Hours are checked as [start, end). If start is greater than or equal to
						// end, the window wraps past midnight. With 22 and 6, hour 23 is inside
						// and hour 10 is outside. Equal values such as 8 and 8 cover every hour.
						if ((nowhour >= bs && nowhour < es) || ((nowhour >= bs && nowhour < 24 || nowhour >= 0 && nowhour < es) && bs >= es))
						{
							_isStop = false;
						}
						else
						{
							_isStop = true;
						}
						//下载计时
						if ((nowhour >= down_bs && nowhour < down_es) || ((nowhour >= down_bs && nowhour < 24 || nowhour >= 0 && nowhour < down_es) && down_bs >= down_es))
						{
							IsDownStop = false;
						}
						else
						{
							IsDownStop = true;
						}
						// The periodic call stops here, so the speed limit is applied only when
						// settings are reloaded.
						if (!isref)
						{
							return;
						}
						var storeid = Global.Instance.StoreId;
						if (storeid > 0)
						{
							long speed = 0;
							speed = Global.Instance.MaxSpeed;
							//设备限速附加判断
							if (ClientSettingHelper.Setting.DownSpeed > 0 && ClientSettingHelper.Setting.DownSpeed < speed)
							{
								speed = ClientSettingHelper.Setting.DownSpeed;
							}
							ClassLoger.DEBUG("CloudEngine", String.Format("当前的下载速度为：{0}，限速类型：{1}", ValidHelper.ToStr(speed), KtvManage.Ins.isspeedstart ? "本地" : "线上"));
							// With a store ID, the limit is applied only when KtvManage's
							// isspeedstart is set; the value is logged either way.
							if (KtvManage.Ins.isspeedstart)
							{
								DownLoadManage.Instance.SetSpeedLimit(speed);
							}
						}
						else
						{
							// Without a store ID, a device limit of 0 falls back to 2048.
							long speed = ClientSettingHelper.Setting.DownSpeed == 0 ? 2048 : ClientSettingHelper.Setting.DownSpeed;
							DownLoadManage.Instance.SetSpeedLimit(speed);
							ClassLoger.DEBUG("CloudEngine", "当前的下载速度为：", ValidHelper.ToStr(speed));
						}
						break;
					}
					else
					{
						isref = true;
					}
				}
			}
			catch (Exception ex)
			{
				ClassLoger.Error("CloudEngine", "SettingCheck:CheckSetting()", ex.Message);
			}
		}

		/// <summary>
		/// 1--下载
		/// 0--停止移动
		/// -1--停止其他
		/// </summary>
		/// <returns></returns>
		public int DownStatus()
		{
			// The result is 1 only when long-time download is on and the store ID is positive,
			// MealType is 0 and Wpayment is non-zero; otherwise 0.
			var isalwaydown = IsAlwayDown ? 1 : 0;
			if (Global.Instance.StoreId <= 0 || Global.Instance.MealType > 0 || Global.Instance.MealType < 0 || Global.Instance.Wpayment == 0)
			{
				isalwaydown = 0;
			}
			return isalwaydown;
		}

		#endregion
		#region 磁盘选择

		/// <summary>
		/// 每天 寻找磁盘控制
		/// </summary>
		/// <param name="obj"></param>
		public void SelectDisk(object obj)
		{
			int day = DateTime.Now.Day;
			// first stays true until ServerDisk has delivered groups, so the lists are built as
			// soon as data arrives and then again whenever the day of the month changes.
			bool first = true;
			while (IsWork)
			{
				Thread.Sleep(1 * 1000);

				if (first || day != DateTime.Now.Day)
				{
					if (Fs_disc != null && Fs_disc.Count > 0)
					{
						dc.clearcache();
						GetMainDisc();
						GetFromDisc();
						first = false;
						day = DateTime.Now.Day;
					}
				}
			}
		}

		//存储
		public string maindisc = "";//本地服务器存储D盘所在盘符
		public string fromdisc = "";
		public int fromid = 1;//外采索引 0本地
		/// <summary>
		/// 10 × 1024³ = 10,737,418,240; the last factor is long, so the product is computed as
		/// long. Only drives whose reported value is strictly greater than this are kept.
		/// </summary>
		private long minlong = 10 * 1024 * 1024 * 1024L;//当磁盘大于10G时下载
		/// <summary>
		/// 本地主服与次服盘符列表
		/// </summary>
		List<string> maindisclist = new List<string>();
		List<string> fromdisclist = new List<string>();

		DiskCheck dc = new DiskCheck();
		/// <summary>
		/// 获取本组硬盘盘符信息
		/// </summary>
		public void GetMainDisc()
		{
			try
			{
				//获取
                var fs_model = Fs_disc[ServerDisk.Ins.MainGroupID];
				foreach (var mains in fs_model)
				{
					// Each server starts a fresh list. The loop returns at the first server with
					// at least one qualifying drive, so the list holds only that server's drives.
					// If no server qualifies, it ends empty.
					maindisclist = new List<string>();
					var list = DiskCheckViewModel.Ins.GetFileServerDisk(mains.ip, "");
					if (list == null || list.Count == 0)
					{
						// A server that reports no drives stops the scan at once and leaves the
						// list empty.
						LoginAPI.Ins.UploadLogAdd(mains.ip + "主服务器未启动", "key_fw" + mains.ip, 2);
						return;
					}
					foreach (var key in list.Keys)
					{
						if (list[key] > minlong)
						{
							maindisclist.Add(key.ToLower());
						}
					}
					if (maindisclist != null && maindisclist.Count > 0)
					{
						LoginAPI.Ins.UploadLogAdd(mains.ip + "服务器空间不足", "key_kj" + mains.ip, 2);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				ClassLoger.Error("CloudIISServices", "SettingCheck:selectdisk", ex.Message);
			}
		}
		/// <summary>
		/// 获取外采硬盘盘符信息
		/// </summary>
		public void GetFromDisc()
		{
			try
			{
				var ids = Fs_disc.Keys.ToList();
				// Groups are tried in ascending ID order, skipping the main group. For example,
				// with groups 1, 3 and 5 and main group 1, group 3 is checked before 5.
				ids.Remove(ServerDisk.Ins.MainGroupID);//排除主组信息
				if (ids.Count <= 0)
				{
					return;
				}
				ids.Sort();
				foreach (var id in ids)
				{
					var furtes = Fs_disc[id];
					bool isexit = false;
					foreach (var furte in furtes)
					{
						// The list is reset for every server. A server with no drive data or no
						// qualifying drive breaks out with an empty list, so a group is chosen
						// only if each server examined qualifies. The list then holds the last
						// server's drives.
						fromdisclist = new List<string>();
						var list = DiskCheckViewModel.Ins.GetFileServerDisk(furte.ip, "");
						if (list == null || list.Count <= 0)
						{
							break;
						}
						foreach (var key in list.Keys)
						{
							if (list[key] > minlong)
							{
								isexit = true;
								fromdisclist.Add(key.ToLower());
							}
						}
						if (!isexit || fromdisclist.Count <= 0)
						{
							break;
						}
					}
					if (fromdisclist != null && fromdisclist.Count > 0)
					{
						// If no group qualifies, fromid keeps its previous value (initially 1) and
						// fromdisclist is empty.
						fromid = id;
						return;
					}
				}
			}
			catch (Exception ex)
			{
				ClassLoger.Error("CloudIISServices", "SettingCheck:selectdisk", ex.Message);
			}
		}

		/// <summary>
		/// 资源入库
		/// </summary>
		/// <param name="FLength">文件大小</param>
        /// <param name="disk">指定目录信息</param>
		/// <param name="res_group">入库所在的组</param>
        /// <param name="fileserver">入库所在的地址</param>
		/// <returns></returns>
		public string InputDisk(long FLength, string disk, out int res_group, out List<FileServer> fileserver)
		{
			string path = "";
			res_group = ServerDisk.Ins.MainGroupID;
			fileserver = new List<FileServer>();
			int flag = 0;
			// The stored ServerModel setting chooses between the main group and the outside
			// groups.
			if (ClientSettingHelper.Setting.ServerModel == "主组")
			{
				while (true)
				{
					if (maindisclist != null && maindisclist.Count > 0)
					{
						// temps is the same list object, so removing d:\ and z:\ also removes them
						// from maindisclist itself.
						var temps = maindisclist;
						temps.Remove("d:\\");
						temps.Remove("z:\\");
						var tempdisc = disk;
						if(ValidHelper.IsNull(disk))
						{
							tempdisc = GetDisk(temps);//比较原入库
						}
						fileserver = Fs_disc[ServerDisk.Ins.MainGroupID];
						path = dc.CheckCanDown(FLength, res_group, false, tempdisc, fileserver);
						// If the chosen disk fails and the caller named no disk, CheckCanDown is
						// called again with an empty disk argument.
						if (ValidHelper.IsNull(path) && ValidHelper.IsNull(disk))
						{
							path = dc.CheckCanDown(FLength, res_group, false, "", fileserver);
						}
						break;
					}
					else
					{
						// An empty list triggers one GetMainDisc refresh; if it is still empty on
						// the second pass, the result is an empty path.
						flag++;
						if (flag == 1)
						{
							GetMainDisc();
						}
						else
						{
							break;
						}
					}
				}
			}
			else
			{
				var fs_ids = Fs_disc.Keys.ToList();
				if (fs_ids == null || fs_ids.Count <= 0)
				{
					return "";
				}
				fs_ids.Remove(ServerDisk.Ins.MainGroupID);
				// The attempt count is bounded by the number of outside groups. With two groups
				// there are at most two rounds, each with up to two CheckCanDown calls and a
				// GetFromDisc refresh after a failed round.
				int count = fs_ids.Count;
				while (true)
				{
					if (fromdisclist != null && fromdisclist.Count > 0)
					{
						if (count <= 0)
						{
							break;
						}
						count--;
						var temps = fromdisclist;
						temps.Remove("d:\\");
						temps.Remove("z:\\");
						var tempdisc = disk;
						if (ValidHelper.IsNull(disk))
						{
							tempdisc = GetDisk(temps);//比较原入库
						}
						fileserver = Fs_disc[fromid];
						res_group = (fromid);
						path = dc.CheckCanDown(FLength, fromid, false, tempdisc, fileserver);
						if (ValidHelper.IsNull(path) && ValidHelper.IsNull(disk))
						{
							path = dc.CheckCanDown(FLength, fromid, false, "", fileserver); 
						}
						if (!ValidHelper.IsNull(path))
						{
							break;
						}
						// flag is raised here too, so if a refresh empties the list, the else
						// branch breaks instead of refreshing again.
						flag++;
						GetFromDisc();
					}
					else
					{
						flag++;
						if (flag == 1)
						{
							GetFromDisc();
						}
						else
						{
							break;
						}
					}
				}
			}
			return path;
		}
		/// <summary>
		/// 资源入库
		/// </summary>
		/// <param name="FLength">文件大小</param>
		/// <param name="ismain">是否主组</param>
        /// <param name="disk">指定目录信息</param>
		/// <param name="groupid">入库所在的组</param>
		/// <returns></returns>
		public string InputDisk(long FLength, bool ismain, string disk, out int groupid)
		{
			// groupid stays 0 only on the early return below. Otherwise it receives the main group
			// ID or fromid at the end.
			groupid = 0;
			string path = "";
			int res_group = ServerDisk.Ins.MainGroupID;
			List<FileServer> fileserver = new List<FileServer>();
			int flag = 0;
			if (ismain)
			{
				while (true)
				{
					// flag is raised before the check, so an empty list gets exactly one
					// GetMainDisc refresh, matching the other overload.
					flag++;
					if (maindisclist != null && maindisclist.Count > 0)
					{
						var temps = maindisclist;
						temps.Remove("d:\\");
						temps.Remove("z:\\");
						var tempdisc = disk;
						if (ValidHelper.IsNull(disk))
						{
							tempdisc = GetDisk(temps);//比较原入库
						}
						fileserver = Fs_disc[ServerDisk.Ins.MainGroupID];
						path = dc.CheckCanDown(FLength, res_group, false, tempdisc, fileserver);
						if (ValidHelper.IsNull(path) && ValidHelper.IsNull(disk))
						{
							path = dc.CheckCanDown(FLength, res_group, false, "", fileserver);
						}
						break;
					}
					else
					{
						if (flag == 1)
						{
							GetMainDisc();//当为空的时候，再进行一次
						}
						else
						{
							break;
						}
					}
				}
			}
			else
			{
				var fs_ids = Fs_disc.Keys.ToList();
				if (fs_ids == null || fs_ids.Count <= 0)
				{
					return "";
				}
				fs_ids.Remove(ServerDisk.Ins.MainGroupID);

				int count = fs_ids.Count;
				while (true)
				{
					if (fromdisclist != null && fromdisclist.Count > 0)
					{
						if (count <= 0)
						{
							break;
						}
						count--;
						var temps = fromdisclist;
						temps.Remove("d:\\");
						temps.Remove("z:\\");
						var tempdisc = disk;
						if (ValidHelper.IsNull(disk))
						{
							tempdisc = GetDisk(temps);//比较原入库
						}
						fileserver = Fs_disc[fromid];
						res_group = (fromid);
						path = dc.CheckCanDown(FLength, fromid, false, tempdisc, fileserver);
						if (ValidHelper.IsNull(path) && ValidHelper.IsNull(disk))
						{
							path = dc.CheckCanDown(FLength, fromid, false, "", fileserver);
						}
						if (!ValidHelper.IsNull(path))
						{
							break;
						}
						flag++;
						GetFromDisc();
					}
					else
					{
						flag++;
						if (flag == 1)
						{
							GetFromDisc();
						}
						else
						{
							break;
						}
					}
				}
			}
			groupid = res_group;
			return path;
		}
		/// <summary>
		/// 获取磁盘(均匀方式)
		/// </summary>
		/// <returns></returns>
		private string GetDisk(List<string> DiskList)
		{
			// The index rotates with the day of the month: with 3 disks on the 14th, 14 % 3 = 2,
			// so the third disk is used. An empty list returns an empty disk name.
			if (DiskList.Count() == 0)
			{
				return "";
			}
			int day = DateTime.Now.Day % DiskList.Count();
			return DiskList[day];
		}
		/// <summary>
		/// 本组存储空间检测
		/// </summary>
		/// <returns>false--正常 true--空间不足</returns>
		public bool CheckMainSpace()
		{
			if (Fs_disc == null || Fs_disc.Count == 0)
			{
				return false;
			}
			var fs_model = Fs_disc[ServerDisk.Ins.MainGroupID];
			foreach (var mains in fs_model)
			{
				// This clears maindisclist as a side effect, so the next InputDisk on the main
				// group has to rebuild it through GetMainDisc.
				maindisclist = new List<string>();
				var list = DiskCheckViewModel.Ins.GetFileServerDisk(mains.ip, "");
				if (list == null || list.Count == 0)
				{
					return false;
				}
				// The allowance is 10 GiB per drive. For drives C, D and E holding 15, 50 and 8
				// GiB, D is excluded: space is 20 GiB and have is 23 GiB, so the result is false.
				long space = 10 * 1024 * 1024 * 1024L * list.Count;//服务器空间限制
				long have = list.Values.Sum();
				//系统盘判断
				if (list.Keys.Contains("D:\\"))
				{
					have -= list["D:\\"];
					space -= 10 * 1024 * 1024 * 1024L;
				}
				if (have < space)
				{
					return true;
				}
				// Only the first server of the main group is measured.
				break;
			}
			return false;

		}

		#endregion
	}
}
