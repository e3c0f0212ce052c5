/*
 * Hosts the main shell of a client for browsing a song library and managing downloads and uploads.
 * The window swaps pages between five frames: mainf for library pages, mainD for downloads, mainU
 * for the user area, mainT for tools, and mainR for search results. It tracks the selected menu
 * item per area and marks it through Tag values "1" and "0". Events raised on other threads by
 * view models and services are marshalled onto the Dispatcher before they touch controls. A native
 * message hook fixes the maximized size of the borderless window. A three-second timer runs
 * periodic work, including starting and stopping downloads inside an hour window read from
 * conf.ini.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using System.Windows.Threading;
using Cloud.ShowModels;
using System.ComponentModel;
using Cloud.CustomerControl;
using Common.com;
using Cloud.ViewModes.Wcf;
using Cloud.Foundations;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;
using Cloud.ViewModes.IISService;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;
using Cloud.FileTransmit.DownManage;
using Cloud.DataAccess;
using System.Threading;
using System.Timers;

namespace Cloud.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region API
        /// <summary>
        /// Returns the handle of a display monitor for a window; WmGetMinMaxInfo uses it to find
        /// the monitor whose work area should bound the maximized window.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);

        /// <summary>
        /// Fills the supplied MONITORINFO with the monitor's full rectangle and its work area (the
        /// monitor minus taskbars and docked bars).
        /// </summary>
        [DllImport("user32")]
        internal static extern Boolean GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// A screen point laid out sequentially so it matches the native POINT used inside
        /// MINMAXINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public Int32 x;
            public Int32 y;

            public POINT(Int32 x, Int32 y) { this.x = x; this.y = y; }
        }
        /// <summary>
        /// Mirrors the native MINMAXINFO passed by pointer with WM_GETMINMAXINFO; the field order
        /// must stay exactly as declared or marshalling reads the wrong values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        /// <summary>
        /// Declared as a class so GetMonitorInfo writes into the same instance the caller later
        /// reads rcWork and rcMonitor from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// The native API requires cbSize to hold the structure's own size, so it is set at
            /// construction from the marshalled layout.
            /// </summary>
            public Int32 cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public Int32 dwFlags;
        }
        /// <summary>
        /// Native rectangle in screen pixels; right and bottom are exclusive edges, so Width and
        /// Height are plain differences.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet = CharSet.Auto)]
        public struct RECT
        {
            /// <summary>
            /// Default-valued instance that ToString compares against to print the short empty
            /// form.
            /// </summary>
            public static readonly RECT Empty;
            public Int32 left;
            public Int32 top;
            public Int32 right;
            public Int32 bottom;

            /// <summary>
            /// Width takes the absolute difference, so swapped left and right still give a positive
            /// width; Height does not, so an inverted rectangle gives a negative height.
            /// </summary>
            public Int32 Width { get { return Math.Abs(right - left); } }
            public Int32 Height { get { return bottom - top; } }

            public RECT(Int32 left, Int32 top, Int32 right, Int32 bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }
            /// <summary>
            /// True for zero-area or inverted rectangles, e.g. left 10 and right 10 gives IsEmpty
            /// true.
            /// </summary>
            public Boolean IsEmpty { get { return left >= right || top >= bottom; } }
            public override String ToString()
            {
                // Uses the field-by-field == operator below, so any rectangle whose four fields
                // all equal Empty's prints as empty.
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }
            public override Boolean Equals(Object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }
            /// <summary>
            /// Sums the four field hashes, so equal rectangles always produce equal hashes, as
            /// Equals requires.
            /// </summary>
            public override Int32 GetHashCode() { return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode(); }
            public static Boolean operator ==(RECT rect1, RECT rect2) { return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom); }
            public static Boolean operator !=(RECT rect1, RECT rect2) { return !(rect1 == rect2); }
        }

        /// <summary>
        /// Used by ResizeWindow to post a system command that starts the native sizing loop.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// WM_SYSCOMMAND; combined with SC_SIZE plus an edge code in ResizeWindow.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;
        #endregion
        /// <summary>
        /// Set in the constructor so dialogs and helpers can use this window as their owner.
        /// </summary>
        public static MainWindow Instance { get; set; }
        /// <summary>
        /// Captured in SourceInitialized; ResizeWindow needs its handle, so resizing only works
        /// after the native window exists.
        /// </summary>
        HwndSource _HwndSource;
        /// <summary>
        /// View model references; most are shared singletons, so state such as search text or page
        /// index persists across page switches.
        /// </summary>
        private Cloud.ViewModes.Client.UploadMusicViewModel umvm;
        private Cloud.ViewModes.NewMusicViewModel nmvm;
        private Cloud.ViewModes.Client.SingerListViewModel slvm;
        private Cloud.ViewModes.Client.QueryResultViewModel qrvm;
        private Cloud.ViewModes.Client.SearchBoxViewModel sbvm;
        private Cloud.ViewModes.Client.BlackListViewModel blvm;
        /// <summary>
        /// Created per window rather than taken from a singleton; drives the logout command in
        /// TextBlock_MouseLeftButtonDown_1.
        /// </summary>
        private Cloud.ViewModes.Client.LoginViewModel lvm;
        /// <summary>
        /// Set only by StartUpdate so MainWindow_Closing skips its exit confirmation when closing
        /// to run the update package.
        /// </summary>
        private bool isUpdate = false;//是否执行升级

        /// <summary>
        /// Currently highlighted items of the singer-type list, the library menu, the download menu
        /// and the user menu; each handler clears the old item's Tag and sets the new one's.
        /// </summary>
        private TextBlock beforeTb = null;
        private StackPanel beforeSp = null;
        private StackPanel beforeDSp = null;
        private StackPanel beforeUSp = null;
        private bool toolisShow = true;
        /// <summary>
        /// Drives _timer_Tick every three seconds on the UI thread.
        /// </summary>
        private DispatcherTimer _timer;
        ViewModes.Client.MainWindowViewModel MainView;
        Dictionary<Image, Frame> frameList = new Dictionary<Image, Frame>();
        OpenAccess _openaccess = new OpenAccess();

        private int timerTickCount = 0;
        private int hellocount = 0;
        private int helloerrcount = 0;
        /// <summary>
        /// Wires views to their view models and starts the periodic timer; control text and
        /// DataContexts are set after InitializeComponent because the named controls exist only
        /// after it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            // Two SourceInitialized handlers run when the native window is created: one installs
            // the message hook, the other stores the HwndSource used for resizing.
            this.SourceInitialized += new EventHandler(win_SourceInitialized);
            SourceInitialized += (sender, e) =>
            {
                _HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            };
            this.appver.Text = AppManager.Instance.AppVersion;
            this.Title = AppManager.Instance.AppName;
            nmvm = NewMusicViewModel.Instance;
            slvm = SingerListViewModel.Instance;
            qrvm = QueryResultViewModel.Instance;
            umvm = UploadMusicViewModel.Instance;
            sbvm = SearchBoxViewModel.Instance;
            blvm = BlackListViewModel.Instance;
            // The login view model is the only one constructed here instead of taken from a shared
            // instance.
            lvm = new LoginViewModel();
            MainView = ViewModes.Client.MainWindowViewModel.Instance;
            // Reading KtvVideoViewModel.Ins makes sure that instance exists before the window is
            // used; the local itself is not read again.
            KtvVideoViewModel kmvm = KtvVideoViewModel.Ins;
             //定时器作用
           _timer = new DispatcherTimer();
            // Three-second period; with the counter in _timer_Tick the heavy work runs about once
            // a minute.
            _timer.Interval = new TimeSpan(0, 0, 3);
           _timer.Tick += new EventHandler(_timer_Tick);
           _timer.Start();

            // The download status strip binds to the download-state view model and the login area
            // binds to the global session object.
            downstausSt.DataContext = MusicDownStateViewModel.Instance;
            LoginStateSp.DataContext = Global.Instance;
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closing += new CancelEventHandler(MainWindow_Closing);
            this.LocationChanged += new EventHandler(MainWindow_LocationChanged);
            // These events come from other components, possibly on worker threads, so each handler
            // below re-enters the UI thread through Dispatcher.Invoke.
            AppManager.Instance.CanUpdated += new EventHandler(Instance_CanUpdated);
            EmuleDownViewModel.Instance.OnNotValidHandler += new NotValidHandler(Instance_OnNotValidHandler);
            MainView.TipMsgsUpdated += new EventHandler(Instance_TipMsgUpdated);
        }

        /// <summary>
        /// Runs ShowTipMsg synchronously on the UI thread, so the raising thread waits until the
        /// ticker text is updated.
        /// </summary>
        void Instance_TipMsgUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new LoadDel(ShowTipMsg));
        }
        /// <summary>
        /// 动态显示
        /// </summary>
        private void ShowTipMsg()
        {
            // Reads the latest tip text from the shared view model, not from the event, then
            // restarts the scrolling animation for it.
            txtRollWord.Text = ViewModes.Client.MainWindowViewModel.Instance.TipMsgs;
            CeaterAnimation(txtRollWord);
        }
        /// <summary>
        /// 动态创建字幕动画
        /// </summary>
        /// <param name="text"></param>
        private void CeaterAnimation(TextBlock text)
        {
            // Each call builds and starts a new storyboard, so text set by ShowTipMsg always
            // scrolls with a width measured for the current string.
            Storyboard sb = new Storyboard();
            // Starting at the canvas width places the text just beyond the right edge, so it
            // slides in from the right.
            double startX = canvaRollWord.Width;//字幕从画布右侧进入
            // Ending at minus the text width moves the whole string past the left edge; e.g.
            // canvas 600 and text 400 wide moves it 1000 units over 30 seconds.
            double finallyX = MeasureTextWidth(text.Text, text.FontSize, text.FontFamily.Source);//结束位置为字幕的长度

            //创建DoubleAnimationUsingKeyFrames动画控件
            DoubleAnimationUsingKeyFrames key = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(key, text);//动画控件拥有的动画对象为字幕 
            // The path resolves RenderTransform as a TransformGroup and animates X of its fourth
            // child, so the text block must carry a TransformGroup whose child at index 3 is a
            // TranslateTransform.
            Storyboard.SetTargetProperty(key, new PropertyPath("(0).(1)[3].(2)", UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, TranslateTransform.XProperty));

            key.KeyFrames.Add(new EasingDoubleKeyFrame(startX, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
            key.KeyFrames.Add(new EasingDoubleKeyFrame(-finallyX, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 30))));//30秒滚动完成

            sb.Children.Add(key);
            // Repeats forever, jumping back to the right edge after each 30-second pass.
            sb.RepeatBehavior = RepeatBehavior.Forever;//字幕永久滚动
            sb.Begin();

        }
        /// <summary>
        /// 获取创建文本的总宽度
        /// </summary>
        /// <param name="text">需要度量的文本</param>
        /// <param name="fontSize">字号</param>
        /// <param name="fontFamily">字体</param>
        /// <returns></returns>
        private double MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            // Measures with invariant culture and left-to-right flow;
            // WidthIncludingTrailingWhitespace counts trailing spaces so padding in the ticker
            // text still scrolls fully off screen.
            FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()), fontSize, Brushes.Black);
            return ft.WidthIncludingTrailingWhitespace;
           
        }
        /// <summary>
        /// Handles account-validity notices from the download view model; the string payload
        /// selects between a forced logout and a low-balance notice.
        /// </summary>
        void Instance_OnNotValidHandler(object sender, string args)
        {
            this.Dispatcher.Invoke(new EventHandler((s, a) =>
            {
                // "NotValid" matches case-sensitively; it logs out through the same path as the
                // logout link before telling the user, so the UI is already logged out when the
                // message appears.
                if (string.Compare(args, "NotValid") == 0)
                {
                    TextBlock_MouseLeftButtonDown_1(tc, null);
                    CustomBox.Show("发现您的帐号登录异常,请重新登录。如有疑问请在右上角设置选项查看帮助，或者联系工作人员！", "登录异常", CustomBoxButtons.OK, CustomBoxIcon.Warning, this);
                }
                // This comparison ignores case, so any casing of "NoMoneyNoHappy" shows the
                // balance notice without logging out.
                if (string.Compare(args, "NoMoneyNoHappy", true) == 0)
                {
                    CustomBox.Show("抱歉，您貌似套餐剩余量不足了!", "Sorry", CustomBoxButtons.OK, CustomBoxIcon.Information, this);
                }
            }), sender, null);
        }

        /// <summary>
        /// Called when data sync completes, possibly off the UI thread; ShowInfo is invoked on the
        /// Dispatcher because it opens a dialog owned by this window.
        /// </summary>
        private void sdvm_SncyDataCompleteHander(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke((HelperShow)ShowInfo);

        }

        private void ShowInfo()
        {
            // Restart happens only on OK: the application is told to shut down and CloudClient.exe
            // is launched from the current working directory, not from the executable's folder.
            if (CustomBox.Show("新歌曲同步完成，是否重新启动程序?", "确认", CustomBoxButtons.OKCancel, CustomBoxIcon.Information, this) == System.Windows.MessageBoxResult.OK)
            {
                App.Current.Shutdown();
                Assembly asmb = Assembly.GetEntryAssembly();
                Process.Start(Directory.GetCurrentDirectory() + "/CloudClient.exe");
            }
        }
        private delegate void HelperShow();
        /// <summary>
        /// Every third-second tick increments the counter; the block runs when it reaches 20, so
        /// the first run is on tick 21 (about 63 s) and later ones every 20 ticks (60 s).
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            if (timerTickCount >= 20)
            {
                timerTickCount = 0;
                try
                {
                    // Forces a garbage collection, then asks the new-music view model to reload
                    // its list.
                    GC.Collect();
                    nmvm.QueryMusicInfoCommand.Execute(true);
                    // The download window is applied only when logged in and the download queue is
                    // not empty.
                    if ((Global.Instance.IsLogin) && (DownLoadManage.Instance.DownList.Count > 0))
                    {
                        IniFile downloadconf = new IniFile("conf.ini");
                        // Hours come from conf.ini section cloudclient; a missing key gives 0, so
                        // with both absent start equals end and the window is not applied.
                        int start = downloadconf.ReadInteger("cloudclient", "start", 0);
                        int end = downloadconf.ReadInteger("cloudclient", "end", 0);
                        if (start != end)
                        {
                            int now = DateTime.Now.Hour;
                            // Handles windows that cross midnight: start 9, end 17 at hour 12
                            // passes the first test; start 22, end 6 at hour 23 or 3 passes the
                            // second because start > end; start 22, end 6 at hour 10 fails both.
                            if (((now >= start) && (now < end)) || ((((now >= start) && (now < 24)) || ((now >= 0) && (now < end))) && (start > end)))
                            {
                                // Inside the window downloads auto-start only if none are active,
                                // so repeated ticks do not restart running transfers.
                                if (DownLoadManage.Instance.ActiveCount <= 0)
                                {

                                    EmuleDownViewModel.Instance.AutoStartDown.Execute(true);
                                }
                            }
                            else
                            {
                                // Outside the window every active download is stopped; exceptions
                                // in this whole block are swallowed so the timer keeps ticking.
                                if (DownLoadManage.Instance.ActiveCount > 0)
                                {
                                    EmuleDownViewModel.Instance.StopAll.Execute(true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ) { }
            }

            timerTickCount++;
            hellocount++;
        }
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation unless an update is in progress, then releases timers and notifies
        /// services before the window goes away.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancel keeps the window open and returns before any cleanup, so timers and services
            // keep running.
            if (!isUpdate)
            {
                if (CustomBox.Show("程序运行,是否退出?", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Information, this) == MessageBoxResult.Cancel)

                {
                    e.Cancel = true;
                    return;
                }
            }
            // The popup auto-hide timer fires on a thread-pool thread, so it is stopped and
            // disposed before the window closes.
            if (_userTermTimer != null)
            {
                _userTermTimer.Stop();
                _userTermTimer.Dispose();
                _userTermTimer = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
            }
            // Sends a "CloudLogin Type:2" message over TCP, then stops the service host and the
            // video component.
            LoginAPI.Ins.SendTCP(string.Format("{0} Type:{1}", "CloudLogin", 2));
            WcfService.Ins.Stop();
            KtvVideoViewModel.Ins.Stop();
            //关闭前先解除资源
            tb.Visibility = System.Windows.Visibility.Collapsed;
            // Flags exit on the download-state view model so its own processing can see that the
            // application is closing.
            ViewModes.Client.MusicDownStateViewModel.Instance.IsExit = true;
        }

        /// <summary>
        /// Sets the default selections and wires the search box once the controls are loaded, then
        /// loads the library start page.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Default highlighted items; the click handlers assume these are non-null when they
            // clear the previous item's Tag.
            beforeSp = newMusic;
            beforeDSp = dowing;
            // Marks the library icon as selected so hover handlers do not swap its image.
            imgSelect = btnMusic;
            sbvm.LoadComplete += new EventHandler<ShowModels.CustomEventArgs<List<ShowSearch>>>(sbvm_LoadComplete);
            // Completion and client-side filtering are off, so suggestions appear exactly as the
            // search view model returns them.
            tbx_key.IsTextCompletionEnabled = false;
            tbx_key.FilterMode = AutoCompleteFilterMode.None;
            // Population flow: Populating sends the text to the view model, LoadComplete returns
            // results on another path, and bind finishes population on the UI thread.
            tbx_key.Populating += new PopulatingEventHandler(tbx_key_Populating);
            mainf.Content = PageSource.Convert("newMusic.xaml");
            ManageHelper.MainWindow = this;
            App.Instance.MainWindow = this;
            this.DataContext = MainView;
            #region 加载串口狗配置
            // DepotType 2 swaps the normal panel for the alternative one.
            if (ClientSettingHelper.Setting.DepotType == 2)
            {
                sp_normal.Visibility = System.Windows.Visibility.Collapsed;
                sp_International.Visibility = System.Windows.Visibility.Visible;
            }
            #endregion
            //检测是否配置枪狗信息
            string dogname = Common.com.Utils.DogName;
            // If no settings exist for the current device name (null or empty result), the
            // settings dialog opens modally before the user continues.
            Dictionary<string, object> dicSetList = _openaccess.settings(dogname, null);
            if (dicSetList == null || dicSetList.Count == 0)
            {
                new SetboxSetting() { Owner = MainWindow.Instance }.ShowDialog();
            }
        }

        /// <summary>
        /// Marshals search suggestions to the UI thread and passes the result list to bind.
        /// </summary>
        void sbvm_LoadComplete(object sender, ShowModels.CustomEventArgs<List<ShowSearch>> e)
        {
            this.Dispatcher.Invoke(new ShowModels.HelperDelegate<List<ShowSearch>>(bind), e.Result);
        }
        void bind(List<ShowSearch> search)
        {
            // PopulateComplete must follow setting ItemsSource, because the AutoCompleteBox waits
            // for it after a Populating event.
            tbx_key.ItemsSource = search;
            tbx_key.PopulateComplete();
        }

        /// <summary>
        /// Copies the box's current search text into the view model and runs its query; results
        /// arrive later through sbvm_LoadComplete.
        /// </summary>
        void tbx_key_Populating(object sender, PopulatingEventArgs e)
        {
            sbvm.SearchText = (sender as AutoCompleteBox).SearchText;
            sbvm.QueryCommand.Execute(true);
        }

        /// <summary>
        /// Dispatches the title-bar buttons by control name in lower case, so XAML names only need
        /// to match ignoring case.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            switch (((System.Windows.Controls.Button)sender).Name.ToLower())
            {
                case "btnclose":
                    // With ExitToTask set, close only hides the window through PublicMethod.Hide
                    // instead of closing it, so MainWindow_Closing does not run.
                    if (ClientSettingHelper.Setting.ExitToTask)
                        PublicMethod.Hide(this, tb);
                    else
                        this.Close();
                    return;
                case "btnset":
                    // Opening the settings popup starts a 3-second auto-hide timer and records
                    // showPanel 2 so SetTermPanelVis knows which popup to hide.
                    if (settingPanel.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        _userTermTimer = new System.Timers.Timer();
                        _userTermTimer.Enabled = true;
                        _userTermTimer.Interval = 3000;
                        showPanel = 2;
                        _userTermTimer.Elapsed += new ElapsedEventHandler(userTermTimer_Elapsed);
                        settingPanel.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        if (_userTermTimer != null)
                        {
                            _userTermTimer.Stop();
                            _userTermTimer.Dispose();
                            _userTermTimer = null;
                        }
                        settingPanel.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    return;
                case "btnmin":
                    // Minimize behaves like close: with MinToTask set the window is hidden rather
                    // than minimized.
                    if (ClientSettingHelper.Setting.MinToTask)
                        PublicMethod.Hide(this, tb);
                    else
                        SystemCommands.MinimizeWindow(Window.GetWindow(this));
                    return;
                case "btnmax":
                    var win = Window.GetWindow(this);
                    if (win.WindowState == WindowState.Maximized)
                        SystemCommands.RestoreWindow(win);
                    else
                        SystemCommands.MaximizeWindow(win);
                    return;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hooks the native window procedure so WM_GETMINMAXINFO can be answered before a
        /// borderless window maximizes.
        /// </summary>
        private void win_SourceInitialized(object sender, EventArgs e)
        {
            //基于 WM_GETMINMAXINFO 消息,处理窗体最大化时遮住任务栏，以及最小尺寸的问题。
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WindowProc);
        }

        /// <summary>
        /// Static hook; only WM_GETMINMAXINFO is handled and marked handled, every other message
        /// falls through to WPF.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:// WM_GETMINMAXINFO
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            return (IntPtr)0;
        }

        /// <summary>
        /// Reads the native MINMAXINFO, changes the maximized position, height and minimum track
        /// size, and writes it back to the same pointer.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            Int32 MONITOR_DEFAULTTONEAREST = 0x00000002;
            // MONITOR_DEFAULTTONEAREST returns the monitor closest to the window, so a window
            // straddling screens still gets a monitor.
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);

                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // Position is the work area's offset from the monitor origin; e.g. a 40-pixel
                // taskbar on the left gives x 40, so the maximized window starts right of it.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                // Only the maximized height is limited to the work area; the width is left as
                // Windows supplied it.
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

                // Minimum drag size is 300 by 200 pixels.
                mmi.ptMinTrackSize.x = 300;
                mmi.ptMinTrackSize.y = 200;
            }

            // Without writing the structure back, Windows would use its unchanged values.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        long tick = 0;
        /// <summary>
        /// Starts a window drag from the header, then tracks the time between clicks in tick to
        /// detect a second press.
        /// </summary>
        private void WinHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            // DragMove returns when the mouse is released; only the Milliseconds component of the
            // span since the last press is compared, and above 300 the previous press is
            // forgotten.
            TimeSpan span = new TimeSpan(DateTime.Now.Ticks - tick);
            if (span.Milliseconds > 300)
                tick = 0;
            // A first press records the current time and stops; a following press within the limit
            // reaches the check below and then resets tick.
            if (tick == 0)
            {
                tick = DateTime.Now.Ticks;
                return;
            }
            span = new TimeSpan(DateTime.Now.Ticks - tick);
            if (span.Milliseconds <= 500)
            {
                double seconds = span.Seconds;
            }
            tick = 0;
        }

        /// <summary>
        /// Loads an image from a relative URI and sets it with Fill stretch; used to swap normal,
        /// hover and selected icons.
        /// </summary>
        void setImgeUri(Image img, string imgSrc)
        {
            BitmapImage bitimg = new BitmapImage();
            bitimg.BeginInit();
            bitimg.UriSource = new Uri(imgSrc, UriKind.Relative);
            bitimg.EndInit();
            img.Stretch = Stretch.Fill;
            img.Source = bitimg;
        }
        /// <summary>
        /// The selected top-level icon; hover handlers leave it unchanged so its selected image
        /// stays.
        /// </summary>
        Image imgSelect;
        /// <summary>
        /// Shows the hover image for an unselected navigation icon; names outside the three icons
        /// are ignored.
        /// </summary>
        private void Music_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            if (imgSelect != null && img.Name == imgSelect.Name)
                return;
            switch (img.Name)
            {
                case "btnMusic":
                    setImgeUri(img, "Resource/Images/网络曲库鼠标经过.png");
                    break;
                case "btnDown":
                    setImgeUri(img, "Resource/Images/下载管理鼠标经过.png");
                    break;
                case "btnTools":
                    setImgeUri(img, "Resource/Images/工具箱鼠标经过.png");
                    break;
                default:
                    break;
            }
        }

        private void Music_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;
            if (imgSelect != null && img.Name == imgSelect.Name)
                return;
            switch (img.Name)
            {
                case "btnMusic":
                    setImgeUri(img, "Resource/Images/网络曲库.png");
                    break;
                case "btnDown":
                    setImgeUri(img, "Resource/Images/下载管理.png");
                    break;
                case "btnTools":
                    setImgeUri(img, "Resource/Images/工具箱.png");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches top-level areas; each case shows one content frame and its side menu, hides the
        /// rest, and sets the three icon images.
        /// </summary>
        private void Music_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = (Image)sender;
            if (imgSelect == img)
                return;
            imgSelect = img;
            if (img.Name == "btnDown")
            {
                // Downloads need a positive StoreId; the login dialog opens first, and because it
                // is modal the second check sees the state after login.
                if (Global.Instance.StoreId <= 0)
                    TextBlock_MouseLeftButtonDown_1(dl, null);
                // Still no store after the dialog: selection is cleared and the icon reverts to
                // its normal image.
                if (Global.Instance.StoreId <= 0)
                {
                    imgSelect = null;
                    Music_MouseLeave(btnDown, null);
                    return;
                }
            }
            // Any visible search result frame is hidden when changing area.
            if (mainR.Visibility == System.Windows.Visibility.Visible)
                mainR.Visibility = System.Windows.Visibility.Collapsed;
            switch (img.Name)
            {
                case "btnMusic":
                    mainD.Visibility = System.Windows.Visibility.Collapsed;
                    mainf.Visibility = System.Windows.Visibility.Visible;
                    mainU.Visibility = System.Windows.Visibility.Collapsed;
                    mainT.Visibility = System.Windows.Visibility.Collapsed;
                    MusicMang.Visibility = System.Windows.Visibility.Visible;
                    downMang.Visibility = System.Windows.Visibility.Collapsed;
                    userMang.Visibility = System.Windows.Visibility.Collapsed;
                    toolsMang.Visibility = System.Windows.Visibility.Collapsed;
                    setImgeUri(img, "Resource/Images/网络曲库选中状态.png");
                    setImgeUri(btnDown, "Resource/Images/下载管理.png");
                    setImgeUri(btnTools, "Resource/Images/工具箱.png");
                    break;
                case "btnDown":
                    // Download and tool pages are loaded the first time the area is opened and
                    // reused after that.
                    if (mainD.Content == null)
                        mainD.Content = PageSource.Convert("DownLoading.xaml");
                    mainU.Visibility = System.Windows.Visibility.Collapsed;
                    mainD.Visibility = System.Windows.Visibility.Visible;
                    mainf.Visibility = System.Windows.Visibility.Collapsed;
                    mainT.Visibility = System.Windows.Visibility.Collapsed;
                    downMang.Visibility = System.Windows.Visibility.Visible;
                    MusicMang.Visibility = System.Windows.Visibility.Collapsed;
                    userMang.Visibility = System.Windows.Visibility.Collapsed;
                    toolsMang.Visibility = System.Windows.Visibility.Collapsed;
                    setImgeUri(btnMusic, "Resource/Images/网络曲库.png");
                    setImgeUri(img, "Resource/Images/下载管理选中状态.png");
                    setImgeUri(btnTools, "Resource/Images/工具箱.png");
                    break;
                case "btnTools":
                    if (mainT.Content == null)
                        mainT.Content = PageSource.Convert("ToolsBox.xaml");
                    mainU.Visibility = System.Windows.Visibility.Collapsed;
                    mainD.Visibility = System.Windows.Visibility.Collapsed;
                    mainf.Visibility = System.Windows.Visibility.Collapsed;
                    mainT.Visibility = System.Windows.Visibility.Visible;
                    toolsMang.Visibility = System.Windows.Visibility.Visible;
                    downMang.Visibility = System.Windows.Visibility.Collapsed;
                    MusicMang.Visibility = System.Windows.Visibility.Collapsed;
                    userMang.Visibility = System.Windows.Visibility.Collapsed;
                    setImgeUri(btnMusic, "Resource/Images/网络曲库.png");
                    setImgeUri(img, "Resource/Images/工具箱选中状态.png");
                    setImgeUri(btnDown, "Resource/Images/下载管理.png");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resize grips are named "Resize" plus an edge name; e.g. "ResizeBottomRight" parses to
        /// BottomRight, and a name that matches no member makes Enum.Parse throw.
        /// </summary>
        private void btnCsize_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.FrameworkElement fe = sender as System.Windows.FrameworkElement;
            ResizeDirection direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), fe.Name.Replace("Resize", ""));
            if (e.LeftButton == MouseButtonState.Pressed)
                ResizeWindow(direction);
        }
        void ResizeWindow(ResizeDirection direction)
        {
            // 61440 is SC_SIZE; adding the edge code picks the side, e.g. BottomRight 8 sends
            // 61448 and starts sizing from that corner.
            SendMessage(this._HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// Values follow the Win32 sizing-edge codes that ResizeWindow adds to SC_SIZE, so they
        /// must not be renumbered.
        /// </summary>
        enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            toolisShow = false;
        }

        /// <summary>
        /// Picks a singer category; closes search results, moves the highlight and reruns the
        /// singer query from page 1 with no query text.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock)
            {
                if (mainR.Visibility == System.Windows.Visibility.Visible)
                {
                    mainR.Visibility = System.Windows.Visibility.Collapsed;
                    mainf.Visibility = System.Windows.Visibility.Visible;
                }
                TextBlock tb = (TextBlock)sender;
                // Clicking the highlighted category does nothing, so the query is not repeated.
                if (beforeTb == tb)
                    return;
                beforeTb.Tag = "0";
                beforeTb = tb;
                tb.Tag = "1";
                slvm.SingerType = tb.Text;
                // One label is sent as an empty SingerType instead of its text.
                if (tb.Text == "全部歌星")
                    slvm.SingerType = "";
                slvm.PageIndex = 1;
                slvm.QueryText = "";
                slvm.QueryCommand.Execute(true);
            }
        }
        /// <summary>
        /// Library side menu; the switch loads the page for the clicked item into mainf.
        /// </summary>
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is StackPanel)
            {
                if (mainR.Visibility == System.Windows.Visibility.Visible)
                {
                    mainR.Visibility = System.Windows.Visibility.Collapsed;
                    mainf.Visibility = System.Windows.Visibility.Visible;
                }
                StackPanel sp = (StackPanel)sender;
                // Clicking the current item again only toggles the singer category list when that
                // item is singerMusic.
                if (beforeSp == sp)
                {
                    if (sp.Name == "singerMusic")
                    {
                        if (singerType.Visibility == System.Windows.Visibility.Visible)
                        {
                            singerType.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            singerType.Visibility = System.Windows.Visibility.Visible;
                        }
                    }

                    return;
                }
                // Leaving the singer item hides its category list.
                if (sp.Name != "singerMusic")
                {
                    singerType.Visibility = System.Windows.Visibility.Collapsed;
                }
                beforeSp.Tag = "0";
                beforeSp = sp;
                sp.Tag = "1";
                switch (sp.Name)
                {
                    case "newMusic":
                        mainf.Content = PageSource.Convert("newMusic.xaml");
                        break;
                    case "CloudMusic":
                        mainf.Content = PageSource.Convert("CloudMusic.xaml");
                        break;
                    case "replceMusic":
                        mainf.Content = PageSource.Convert("ReplaceMusic.xaml");
                        break;
                    case "singerMusic":
                        mainf.Content = PageSource.Convert("SingerList.xaml");
                        singerType.Visibility = System.Windows.Visibility.Visible;
                        // The first visit to the singer page makes the "all" entry the current
                        // category so later clicks have a previous item to clear.
                        if (beforeTb == null)
                            beforeTb = all;
                        break;
                    case "bestMusic":
                        mainf.Content = PageSource.Convert("BestMusic.xaml");
                        break;
                    case "zlDown":
                        mainf.Content = PageSource.Convert("Material.xaml");
                        break;
                    case "blDown":
                        mainf.Content = PageSource.Convert("BlackList.xaml");
                        break;
                    // This item only shows a notice and returns before changing the page, after
                    // its Tag has already been set.
                    case "dyDown":
                        CustomBox.Show("电影下载方式已更换\r\n请登陆雷石邮箱(support@mailbox.example)了解详情!", "提示", CustomBoxButtons.OK, CustomBoxIcon.Information, this);
                        return;
                    case "thunderDown":
                        mainf.Content = PageSource.Convert("ThunderMusic.xaml");
                        break;
                    case "pyMusic":
                        // The priority page is built with the current LoadNumber from the music
                        // state list.
                        mainf.Content = PageSource.Convert("PriorityMusic.xaml",MusicStateList.Ins.LoadNumber);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Download side menu; restores mainD if search results were showing, moves the highlight
        /// and loads the chosen page.
        /// </summary>
        private void StackPane2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mainR.Visibility == System.Windows.Visibility.Visible)
            {
                mainR.Visibility = System.Windows.Visibility.Collapsed;
                mainD.Visibility = System.Windows.Visibility.Visible;
            }
            if (sender is StackPanel)
            {
                StackPanel sp = (StackPanel)sender;
                if (beforeDSp == sp)
                    return;
                beforeDSp.Tag = "0";
                beforeDSp = sp;
                sp.Tag = "1";
                switch (sp.Name)
                {
                    case "dowing":
                        mainD.Content = PageSource.Convert("DownLoading.xaml");
                        break;
                    case "dowed":
                        mainD.Content = PageSource.Convert("DownLoadComplete.xaml");
                        break;
                    case "upload":
                        mainD.Content = PageSource.Convert("UpLoad.xaml");
                        break;
                    case "uploaded":
                        mainD.Content = PageSource.Convert("UpLoadComplete.xaml");
                        break;
                    case "dowrj":
                        mainD.Content = PageSource.Convert("DownHis.xaml");
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// User side menu; same pattern as the download menu but tolerates no previous selection,
        /// which is null until an item is first chosen.
        /// </summary>
        private void StackPane3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mainR.Visibility == System.Windows.Visibility.Visible)
            {
                mainR.Visibility = System.Windows.Visibility.Collapsed;
                mainU.Visibility = System.Windows.Visibility.Visible;
            }
            if (sender is StackPanel)
            {
                StackPanel sp = (StackPanel)sender;
                if (beforeUSp == sp)
                    return;
                if (beforeUSp != null)
                    beforeUSp.Tag = "0";
                beforeUSp = sp;
                sp.Tag = "1";
                switch (sp.Name)
                {
                    case "downhis":
                        mainU.Content = PageSource.Convert("DownHis.xaml");
                        break;
                    case "lostmusic":
                        mainU.Content = PageSource.Convert("LostMusic.xaml");
                        break;
                    case "space":
                        mainU.Content = PageSource.Convert("SpaceRemind.xaml");
                        break;
                    case "feedback":
                        mainU.Content = PageSource.Convert("Feedback.xaml");
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Tool menu items only get the highlight Tag; no page is loaded here.
        /// </summary>
        private void StackPane4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mainR.Visibility == System.Windows.Visibility.Visible)
            {
                mainR.Visibility = System.Windows.Visibility.Collapsed;
                mainT.Visibility = System.Windows.Visibility.Visible;
            }
            if (sender is StackPanel)
            {
                StackPanel sp = (StackPanel)sender;
                sp.Tag = "1";
            }
        }
        /// <summary>
        /// Login and logout entry point keyed on the TextBlock name; other handlers call it with
        /// the named controls tc and dl and no event args.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            switch (((System.Windows.Controls.TextBlock)sender).Name)
            {
                // Logout order: reset the visible login state, run the logout command, stop all
                // downloads, return to the library area, then leave the priority page if it is
                // open.
                case "tc":
                    ChangeLoginShowStaus(false);
                    lvm.LogOutCmd.Execute(true);
                    EmuleDownViewModel.Instance.StopAll.Execute(true);
                    Music_MouseLeftButtonDown(btnMusic, null);
                    LoginOut();
                    break;
                // The login dialog is modal, so the state update runs after it closes; it changes
                // the UI only if a user name was set.
                case "dl":
                    Login loginDialog = new Login() { Owner = MainWindow.Instance };
                    loginDialog.ShowDialog();
                    ChangeLoginShowStaus(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If the library frame shows the page returned for PriorityMusic.xaml, the user is moved
        /// back to the new-music page.
        /// </summary>
        private void LoginOut()
        {
            if (mainf.Content as BasePage == PageSource.Convert("PriorityMusic.xaml"))
                StackPanel_MouseLeftButtonUp(this.newMusic, null);
        }

        /// <summary>
        /// true shows the logged-in panel when a user name exists, otherwise nothing changes; false
        /// clears the session identity and shows the logged-out panel.
        /// </summary>
        public void ChangeLoginShowStaus(bool isloginstate)
        {
            if (isloginstate)
            {
                if (!string.IsNullOrEmpty(Global.Instance.UserName))
                {
                    toolisShow = false;
                    this.txt_Name.Text = Global.Instance.UserName;
                    sp_Logined.Visibility = System.Windows.Visibility.Visible;
                    sp_Login.Visibility = System.Windows.Visibility.Collapsed;
                    txt_Nologin.Visibility = System.Windows.Visibility.Collapsed;
                    sp_Name.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                // Clears name, id and real name on the shared session object that other view
                // models read.
                Global.Instance.UserName = "";
                Global.Instance.UID = 0;
                Global.Instance.TrueName = "";
                sp_Logined.Visibility = System.Windows.Visibility.Collapsed;
                sp_Login.Visibility = System.Windows.Visibility.Visible;
                txt_Nologin.Visibility = System.Windows.Visibility.Visible;
                sp_Name.Visibility = System.Windows.Visibility.Collapsed;
                // Dropping the upload-complete instance makes the next user get a new one rather
                // than the previous user's data.
                UploadCompleteViewModel.Instance = null;
            }
        }

        #region 查询框事件
        /// <summary>
        /// Placeholder handling: Tag "0" means the placeholder text is showing and "1" means real
        /// input; focus clears the placeholder.
        /// </summary>
        private void tbx_key_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbx_key.Text == "请输入歌星、歌名")
            {
                tbx_key.Text = "";
                tbx_key.Tag = "1";
            }
        }

        /// <summary>
        /// An empty box gets its placeholder back and Tag "0", so a search from here sends an empty
        /// keyword.
        /// </summary>
        private void tbx_key_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbx_key.Text))
            {
                tbx_key.Text = "请输入歌星、歌名";
                tbx_key.Tag = "0";
            }
        }
        /// <summary>
        /// Enter runs the same search as the search button.
        /// </summary>
        private void tbx_key_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Search_PreviewMouseLeftButtonDown(this, null);
            }
        }
        #region 回车搜索
        /// <summary>
        /// Shows the search result page in mainR, hides the other frames and runs the query from
        /// page 1.
        /// </summary>
        private void Search_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the suggestion list closes the drop-down before the results page opens.
            tbx_key.ItemsSource = null;
            mainR.Content = PageSource.Convert("QueryResult.xaml");
            mainR.Visibility = System.Windows.Visibility.Visible;
            mainf.Visibility = System.Windows.Visibility.Collapsed;
            mainD.Visibility = System.Windows.Visibility.Collapsed;
            mainU.Visibility = System.Windows.Visibility.Collapsed;
            mainT.Visibility = System.Windows.Visibility.Collapsed;
            // BTime is set to 1970-01-01 and Status to -1 for each new search, alongside the
            // trimmed keyword.
            qrvm.KeyWord = tbx_key.Text.Trim();
            qrvm.BTime = new DateTime(1970, 1, 1);
            // When the placeholder is showing, its text is replaced by an empty keyword.
            if (tbx_key.Tag.ToString() == "0")
                qrvm.KeyWord = "";
            tbx_key.Focus();
            qrvm.PageIndex = 1;
            qrvm.Status = -1;
            qrvm.QueryCommand.Execute(true);
        }
        #endregion
        #endregion

        #region 用户、设置
        /// <summary>
        /// Hovering the user icon acts like clicking it, so hovering also closes the panel if it is
        /// already open.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            Image_MouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Toggles the user popup; opening starts a 3-second auto-hide timer with showPanel 1,
        /// closing stops and disposes the timer.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (termPanel.Visibility == System.Windows.Visibility.Collapsed)
            {
                _userTermTimer = new System.Timers.Timer();
                _userTermTimer.Enabled = true;
                _userTermTimer.Interval = 3000;
                showPanel = 1;
                _userTermTimer.Elapsed += new ElapsedEventHandler(userTermTimer_Elapsed);
                termPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                if (_userTermTimer != null)
                {
                    _userTermTimer.Stop();
                    _userTermTimer.Dispose();
                    _userTermTimer = null;
                }
                termPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Shared by both popups; showPanel tells SetTermPanelVis which one to hide.
        /// </summary>
        private System.Timers.Timer _userTermTimer;
        /// <summary>
        /// 1为termpanel，2为settingpanel
        /// </summary>
        private int showPanel;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so hiding is invoked on the
        /// Dispatcher.
        /// </summary>
        void userTermTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ShowDel show = new ShowDel(SetTermPanelVis);
            this.Dispatcher.Invoke(show);
        }
        private delegate void ShowDel();
        /// <summary>
        /// 隐藏popup
        /// </summary>
        private void SetTermPanelVis()
        {
            // Hides the popup recorded in showPanel, disposes the timer so it does not fire again,
            // and resets showPanel to 0.
            if (showPanel == 1)
                termPanel.Visibility = System.Windows.Visibility.Collapsed;
            if (showPanel == 2)
                settingPanel.Visibility = System.Windows.Visibility.Collapsed;
            if (_userTermTimer != null)
            {
                _userTermTimer.Stop();
                _userTermTimer.Dispose();
                _userTermTimer = null;
            }
            showPanel = 0;
        }

        #endregion
        /// <summary>
        /// Opens the user area from a link; the link's Tag selects the sub-page and becomes the
        /// highlighted user menu item.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            if (beforeUSp != null)
                beforeUSp.Tag = "0";
            mainR.Visibility = System.Windows.Visibility.Collapsed;
            mainf.Visibility = System.Windows.Visibility.Collapsed;
            mainD.Visibility = System.Windows.Visibility.Collapsed;
            mainU.Visibility = System.Windows.Visibility.Visible;
            mainT.Visibility = System.Windows.Visibility.Collapsed;
            downMang.Visibility = System.Windows.Visibility.Collapsed;
            MusicMang.Visibility = System.Windows.Visibility.Collapsed;
            userMang.Visibility = System.Windows.Visibility.Visible;
            toolsMang.Visibility = System.Windows.Visibility.Collapsed;
            setImgeUri(btnDown, "Resource/Images/下载管理.png");
            setImgeUri(btnMusic, "Resource/Images/网络曲库.png");
            setImgeUri(btnTools, "Resource/Images/工具箱.png");
            imgSelect = null;
            // Top-level icons are all reset and imgSelect cleared, because the user area has no
            // icon.
            switch (((FrameworkElement)sender).Tag.ToString())
            {
                case "qgd":
                    beforeUSp = lostmusic;
                    mainU.Content = PageSource.Convert("LostMusic.xaml");
                    break;
                case "kjtx":
                    beforeUSp = space;
                    mainU.Content = PageSource.Convert("SpaceRemind.xaml");
                    break;
                // This tag keeps the current page, and the previous item is highlighted again
                // below.
                case "xzrz":
                    break;
                default:
                    break;
            }
            // Restores the highlight that the first statement removed, or sets it on the newly
            // chosen item.
            if (beforeUSp != null)
                beforeUSp.Tag = "1";
        }

        /// <summary>
        /// Leaving a popup hides it at once without waiting for the timer; the timer itself is left
        /// running.
        /// </summary>
        private void termPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (showPanel == 1)
                termPanel.Visibility = System.Windows.Visibility.Collapsed;
            if (showPanel == 2)
                settingPanel.Visibility = System.Windows.Visibility.Collapsed;
            showPanel = 0;
        }

        /// <summary>
        /// Entering a popup cancels auto-hide so it stays open while the pointer is inside it.
        /// </summary>
        private void termPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_userTermTimer != null)
            {
                _userTermTimer.Stop();
                _userTermTimer.Dispose();
                _userTermTimer = null;
            }
        }

        /// <summary>
        /// Settings menu: tags map to a page number for the settings dialog, and two tags run
        /// actions instead.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            TextBlock d = sender as TextBlock;
            int navId = 0;
            switch (d.Tag.ToString())
            {
                case "cssz":
                    navId = 1;
                    break;
                case "xzsz":
                    navId = 2;
                    break;
                case "jgsz":
                    navId = 3;
                    break;
                case "xgsz":
                    navId = 4;
                    break;
                case "dyxz":
                    navId = 6;
                    break;
                case "jcgx":
                    // Starts the updater executable on a separate thread if it exists, swallows
                    // any error, and returns without opening the settings dialog.
                    Thread dThead = new Thread(() =>
                    {
                        try
                        {
                            string str = MemoryUser.FilePath + "CloudUpDate.exe";
                            if (System.IO.File.Exists(str))
                            {
                                System.Diagnostics.Process.Start(str);
                            }
                        }
                        catch
                        {

                        }

                    });
                    dThead.Start();
                    return;
                case "gywm":
                    navId = 5;
                    break;
                // Opens the help window modally; navId stays 0, so no settings dialog follows.
                case "bzwd":
                    Help h = new Help();
                    h.ShowDialog();
                    break;
                default:
                    break;
            }

            // navId 0 means no settings page was chosen.
            if (navId > 0)
                new CloudSetting(navId) { Owner = this }.ShowDialog();
        }
        #region 升级
        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (CustomBox.Show("您确定要升级吗？", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Information, this) ==
                MessageBoxResult.OK)
            {
                StartUpdate();
            }
        }
        /// <summary>
        /// Launches the update package if the file exists and closes the window whether or not it
        /// started.
        /// </summary>
        private void StartUpdate()
        {
            // Set first so MainWindow_Closing skips the confirmation; its cleanup still runs on
            // close.
            isUpdate = true;
            try
            {
                string szfilename = AppManager.Instance.PackagePath;
                if (System.IO.File.Exists(szfilename))
                {
                    System.Diagnostics.Process.Start(szfilename);
                }
            }
            catch
            {

            }
            // Close is reached even when the package is missing or Process.Start throws, since the
            // catch swallows the error.
            this.Close();
        }
        /// <summary>
        /// Raised by AppManager when a new version is available; marshalled to the UI thread to
        /// show the notice.
        /// </summary>
        private void Instance_CanUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new LoadDel(ShowUpdate));
        }
        /// <summary>
        /// Guards against a second prompt while the first is open; a modal dialog keeps the
        /// dispatcher running, so another CanUpdated could otherwise open it again.
        /// </summary>
        private bool isMsgShow = false;//是否已经弹窗提示过升级了
        private void ShowUpdate()
        {
            this.txt_upload.Visibility = System.Windows.Visibility.Visible;
            this.appver.Text = AppManager.Instance.CloudVerionShow;
            // The update link and new version text are shown on every event; the prompt appears
            // only if none is open.
            if (!isMsgShow)
            {
                isMsgShow = true;
                if (CustomBox.Show("发现新版本是否升级？", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Information, this) ==
                 System.Windows.MessageBoxResult.OK)
                {
                    StartUpdate();
                    return;
                }
                // After Cancel the flag is cleared, so the next CanUpdated event prompts again.
                isMsgShow = false;
            }
        }
        #endregion
        #region 被踢下线提示

        /// <summary>
        /// Marshals a kick-out notice to the UI thread with its arguments.
        /// </summary>
        private void Instance_KickOut(object sender, UserKickOutArgs e)
        {
            this.Dispatcher.Invoke(new DelKickOut(KickOutMethod), e);
        }

        /// <summary>
        /// Logs out through the normal logout path, then offers to log in again.
        /// </summary>
        private void KickOutMethod(UserKickOutArgs e)
        {
            TextBlock_MouseLeftButtonDown_1(tc, null);
            // Only the part of KickIp before the first colon is shown, e.g. "host:port" shows
            // "host".
            if (CustomBox.Show("您的账号在其他(" + e.KickIp.Substring(0, e.KickIp.IndexOf(":")) + ")地方登录,是否重新登录?", "提示", CustomBoxButtons.OKCancel, CustomBoxIcon.Information, this) ==
                MessageBoxResult.OK)
            {
                TextBlock_MouseLeftButtonDown_1(dl, null);
            }
        }

        private delegate void DelKickOut(UserKickOutArgs e);
        #endregion
    }
}
