/*
 * Shows a splash window that brings up the client in the background. On load it picks a download
 * engine from the "engine" app setting and starts a thread that steps a progress counter from 1 to
 * 100, running start-up work at fixed counter values and publishing the counter to
 * LoadingViewModel. Window work is posted back to the UI thread into AsynInit, which creates
 * MainWindow once the counter passes 81 and, after the loop, shows it and closes this splash. A
 * helper starts a local Windows service and waits up to about a minute for it to run.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Cloud.FileTransmit.DownManage;
using Cloud.CustomerControl;
using Cloud.Foundations;

namespace Cloud.Views
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public partial class Loading : Window
    {
        /// <summary>
        /// Application passed in by the caller; it is handed to AppManager at step 4 of the
        /// start-up loop.
        /// </summary>
        private System.Windows.Application cApp;
        private bool isUpdate;
        private Thread thLoad;
        /// <summary>
        /// Main window, created lazily on the UI thread by AsynInit and shown only when the loop
        /// has finished; it stays null if the user quits before step 82.
        /// </summary>
        MainWindow m;
        public Loading(System.Windows.Application app)
        {
            InitializeComponent();
            appNametb.Text = AppManager.Instance.AppName;
            cApp = app;
            this.DataContext = LoadingViewModel.Instance;
            this.Closed += new EventHandler(Loading_Closed);
            this.Loaded += new RoutedEventHandler(Loading_Loaded);
        }

        void Loading_Loaded(object sender, RoutedEventArgs e)
        {
            // Only "1" selects P2P; "0", any other value or a missing key keeps the default
            // chunked HTTP engine.
            string engine = ConfigurationManager.AppSettings["engine"];
            DownLoadEngine downLoadEngine = DownLoadEngine.FlashDown;
            if (engine == "0")//分块Http
            {
                downLoadEngine = DownLoadEngine.FlashDown;
            }
            else if (engine == "1")//P2P
            {
                downLoadEngine = DownLoadEngine.P2PDwon;
            }
            DownLoadManage.Instance.InitDownEngine(downLoadEngine);
            //init client.
            thLoad = new Thread(new ThreadStart(Init));
            // Start-up runs off the UI thread so the splash stays responsive; IsBackground is left
            // false, so this thread is a foreground thread.
            thLoad.Start();
        }

        void Loading_Closed(object sender, EventArgs e)
        {
        }

        private void Init()
        {
            // Each pass sleeps 60 ms, so a full run takes at least about 6 seconds. Steps 1 to 4
            // read settings, start the local service asynchronously, and start engines and lists.
            // Step 16 fetches the theme, whose "key|value" result lands in helper_Executed. Steps
            // 30, 40 and 60 only touch singletons so they are built early.
            for (int i = 1; i <= 100; i++)
            {
                System.Threading.Thread.Sleep(60);
                if (i == 1)
                {
                    ClientSettingHelper.ReadSetting(0);

                    new AnsyHelper<object>().AsynDo(StartIISService);
                    EmuleDownViewModel.Instance.StartEngine();
                }
                if (i == 2)
                {
                    ManageHelper.Init();
                    ClientSettingHelper.SettingMaxJob();
                }
                if (i == 3)
                {
                    MusicStateList.Ins.StartGetList();
                }
                if (i == 4)
                {
                    AppManager.Instance.Init(cApp);
                    new AnsyHelper<object>().AsynDo(EmuleDownViewModel.Instance.Load);
                }
                if (i == 16)
                {
                    AnsyHelper<object> h = new AnsyHelper<object>();
                    h.Executed += new Cloud.ViewModes.Asynandler<object>(helper_Executed);
                    if (ClientSettingHelper.Setting.DepotType == 2)
                    {
                        CustomStaticSource.Instance["@language"] = "全部,国语,粤语,闽南语,英语,日语,韩语,马来,印尼,俄语,越南语,其它";
                    }
                    h.AsynDo(AppManager.Instance.GetTheme);
                    
                }
                // Posted on every pass from 82 on. The null check in AsynInit ensures only one
                // MainWindow is created. These posts share Normal priority with the final 101 post
                // and are queued ahead of it, so the window exists by the time it is shown.
                if (i > 81)
                {
                    this.Dispatcher.BeginInvoke(new EventHandler(AsynInit), new object[] { 0, null });
                }
                if (i == 30)
                {
                    SingerListViewModel tmp = SingerListViewModel.Instance;
                }
                if (i == 40)
                {
                    SearchBoxViewModel tmp = SearchBoxViewModel.Instance;
                }
                if (i == 60)
                {
                    QueryResultViewModel tmp = QueryResultViewModel.Instance;
                }
                if (i == 70)
                {
                    Cloud.ViewModes.Wcf.WcfService.Ins.Start();
                }
                // Published before the cleanup at 90, so the bar already shows 90 while sibling
                // folders are scanned.
                LoadingViewModel.Instance.Currnet = i;
                if (i == 90)
                {
                    DirectoryInfo parent = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
                    string parentFolder = parent.FullName;
                    string[] dirs = Directory.GetDirectories(parentFolder);
                    foreach (string dir in dirs)
                    {
                        // BaseDirectory ends with a backslash, so one is appended before the
                        // case-insensitive compare. The running folder and the sibling "Source"
                        // are kept; any other sibling that holds this application's executable is
                        // deleted recursively, and any failure is ignored.
                        if ((dir + "\\").ToLower() != AppDomain.CurrentDomain.BaseDirectory.ToLower()
                            &&
                            dir.ToLower() != (Path.Combine(parentFolder, "Source")).ToLower()
                            &&
                            File.Exists(Path.Combine(dir, Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location)))
                            )
                        {
                            try
                            {
                                Directory.Delete(dir, true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The loop counter itself advances once per sibling folder, which moves
                        // the bar but also skips later passes. With 3 siblings, i leaves the block
                        // as 93 and the next pass is 94; with 10 or more, the loop ends right
                        // after.
                        i++;
                        LoadingViewModel.Instance.Currnet = i;
                    }
                }
            }
            // Runs after the loop however it ended, telling AsynInit to show the main window and
            // close the splash.
            this.Dispatcher.BeginInvoke(new EventHandler(AsynInit), new object[] { 101, null });
        }

        private void helper_Executed(object sender, EventArgs e)
        {
            // sender is expected to be a "key|value" string. Empty parts are dropped, so "a||b"
            // still gives key a and value b; at least two non-empty parts are needed.
            string[] vals = (sender as string).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            CustomStaticSource.Instance[vals[0]] = vals[1];
        }

        private void AsynInit(object sender, EventArgs e)
        {
            // The code is the first element of the object array passed to BeginInvoke and arrives
            // as sender, so the int 0 or 101 is matched through its string form.
            switch (sender.ToString())
            {
                case "0":
                    if (this.m == null)
                    {
                        this.m = new MainWindow();
                    }
                    break;
                case "1":
                    CustomBox.Show("程序运行失败！请重新安装软件", "提示", CustomBoxButtons.OK, CustomBoxIcon.Error, this);
                    Close();
                    break;
                case "2":
                    CustomBox.Show("点击确定将自动升级程序!", "发现新版本", CustomBoxButtons.OK, CustomBoxIcon.Warning, this);
                    isUpdate = false;
                    break;
                case "3":
                    Close();
                    break;
                case "4":
                    CustomBox.Show("程序异常，请重新安装!", "错误", CustomBoxButtons.OK, CustomBoxIcon.Error, this);
                    isUpdate = false;
                    break;
                case "101":
                    if (this.m != null)
                    {
                        // Errors from showing or closing are swallowed; if Show throws, the splash
                        // stays open.
                        try
                        {
                            this.m.Show();
                            this.Close();
                        }
                        catch
                        {
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 启动本地IIS服务
        /// </summary>
        private object StartIISService()
        {
            try
            {
                // Removes two per-profile local app-data folders before the start. A failure there
                // is only logged and does not prevent the service start.
                try
                {
                    String pathTempDir = "C:\\Windows\\system32\\config\\systemprofile\\AppData\\Local\\ExampleSoftCompany";
                    if (Directory.Exists(pathTempDir))
                        Directory.Delete(pathTempDir, true);

                    pathTempDir = "C:\\Users\\Administrator\\AppData\\Local\\ExampleSoftCompany";
                    if (Directory.Exists(pathTempDir))
                        Directory.Delete(pathTempDir, true);
                }
                catch (Exception ex)
                {
                    Common.com.ClassLoger.Error("CloudClinet", new string[] { "StartIISService", ex.Message });
                }
                StartService("CloudIISService");
            }
            catch////启动失败可能是已经启动了或者被杀死了
            {
            }
            // Returns null only to match the object-returning signature handed to AsynDo.
            return null;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Confirming stops the music list fetch and closes the main window if it was already
            // built, then closes the splash.
            if (CustomBox.Show("程序正在努力加载数据,是否退出?", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Warning,  this) == System.Windows.MessageBoxResult.OK)
            {
                MusicStateList.Ins.StopGetList();
                if (this.m != null)
                {
                    this.m.Close();
                    this.m = null;
                }
                Close();
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool StartService(string serviceName)
        {
            //判断该服务是否存在
            if (ServiceIsExisted(serviceName))
            {
                ServiceController ct = new ServiceController(serviceName);
                // A service that is already running or starting counts as success without waiting.
                if (ct.Status != ServiceControllerStatus.Running && ct.Status != ServiceControllerStatus.StartPending)
                {
                    ct.Start();//启动
                    // Polls about once per second for up to 60 tries, returning true as soon as
                    // Running is seen and false after the 60th try.
                    for (int i = 0; i < 60; i++)
                    {
                        ct.Refresh();//刷新获取最新状态

                        System.Threading.Thread.Sleep(1000);
                        if (ct.Status == ServiceControllerStatus.Running)
                            return true;
                        else
                        {
                            if (i == 59)
                                return false;
                        }
                    }
                }
                return true;
            }
            // A missing service gives false; StartIISService ignores the result either way.
            return false;
        }

        /// <summary>
        /// 服务是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Exact, case-sensitive match on the service's short name, not its display name.
                if (s.ServiceName == serviceName)
                    return true;
            }
            return false;
        }

    }
}
