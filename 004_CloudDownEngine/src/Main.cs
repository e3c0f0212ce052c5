/*
 * A borderless form with no taskbar entry hosts a fixed list of IWork services, started in list
 * order when the form loads and stopped when it closes. On load it picks a download engine and
 * deletes two local data folders. It then initialises download management and settings, and starts
 * the services only if client settings were read. On closing it calls ManageHelper.Dispose before
 * stopping each service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Cloud.DownEngine.op;
using Cloud.FileTransmit.DownManage;
using Cloud.ViewModes;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.DownEngine
{
	public class Main: Form
	{
		/// <summary>
		/// Main_Load starts these in this order and Main_FormClosing stops them in the same order,
		/// so moving an entry changes when it runs relative to the others.
		/// </summary>
		private List<IWork> iw_list = new List<IWork>
		{
			new ComputerSetting(),
			ServerDisk.Ins,
			new SocketService(),
			AlwayDown.Ins,//用来计算周期性任务所需时间并提示客户端服务正忙
			Cloud.DownEngine.op.KtvManage.Ins,
			new HeartBeat(),//心跳，发送本地服务状态给服务器
			Cloud.DownEngine.op.SettingCheck.Ins,//检查程序版本并下载重启程序
			UDPSendServer.Ins,
			Cloud.DownEngine.op.PushMusic.Ins,//左页音乐界面数据更新
			Cloud.DownEngine.op.PushMovie.Instance,//左页轮播视频界面数据更新
			Cloud.DownEngine.op.CloudDown.Ins,//点歌下载器
			Cloud.DownEngine.op.OnlineTask.Int//点歌任务、数据下载
		};
		private IContainer components = null;
		public Main()
		{
			this.InitializeComponent();
			base.Load += new EventHandler(this.Main_Load);
			base.FormClosing += new FormClosingEventHandler(this.Main_FormClosing);
		}
		private void Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			ClassLoger.Info("CloudEngine", new string[]
			                {
			                	"DownEngine.Main()_服务停止"
			                });
			ManageHelper.Dispose(0);
			// Stop is called on every entry, even when Main_Load returned early and never started
			// them.
			foreach (IWork current in this.iw_list)
			{
				current.stop();
			}
		}

		private void Main_Load(object sender, EventArgs e)
		{
			ClassLoger.Info("CloudEngine",new string[]
			                {"DownEngine.Main()+服务启动"});
			DownLoadEngine engine;

			#region  断点续传开关
			//0 :直接下载   1：ftp下载器上执行 (默认)
			string value = "1";
			// With value "1", both tests are false, so FTP is chosen; any other value, such as "0"
			// or "2", selects Thunder.
			if (value == "0" || value != "1")
			{
				engine = DownLoadEngine.Thunder;
			}
			else
			{
				engine = DownLoadEngine.FTP;
			}

			#endregion

			//把之前的数据库解包的存档文件地址,全部删除
			try {
				// A failed delete is only logged, and startup goes on to initialise the engine.
				string filepath_localservice =@"C:\Windows\system32\config\systemprofile\AppData\Local\ExampleVendor";
				if (Directory.Exists(filepath_localservice)){
					Directory.Delete(filepath_localservice,true);
				}
				filepath_localservice =@"C:\Users\Administrator\AppData\Local\ExampleVendor";
				if (Directory.Exists(filepath_localservice)){
					Directory.Delete(filepath_localservice,true);
				}
			} catch (Exception ex) {
				ClassLoger.Error("CloudEngine", new string[]{
					"Main_Load",
					ex.Message,
				});
			}
			DownLoadManage.Instance.InitDownEngine(engine);
			ManageHelper.Init();
			SettingCheck.Ins.ReadSetting(true);
			LoginAPI.Ins.EngineLeft();
			LoginAPI.Ins.CommonDeleteAlway();
			ClientSettingHelper.SettingMaxJob();
			// The engine, helpers and API calls above have already run; only starting the services
			// is skipped.
			if (ClientSettingHelper.Setting == null)
			{
				ClassLoger.Info("CloudEngine",new string[]
				                {
				                	"DownEngine.Main()_读取配置失败！"
				                });
				return;
			}
			IWork current;
			
			using(List<IWork>.Enumerator enumerator = this.iw_list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					current = enumerator.Current;
					current.start();
				}
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The 116 by 0 client size and the missing border keep the form from showing any visible
		/// area.
		/// </summary>
		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(6f, 12f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			base.ClientSize = new Size(116, 0);
			this.ForeColor = Color.Transparent;
			base.FormBorderStyle = FormBorderStyle.None;
			base.Name = "Main";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			base.TransparencyKey = Color.Transparent;
			base.ResumeLayout(false);
		}
	}
}
