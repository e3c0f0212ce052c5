/*
 * Hands the command-line arguments to a Single object's Run to start the application, keeps the
 * constructed App in a static field, shows a Loading window on startup, and on exit stops the
 * music list retrieval and disposes the shared managers.
 */
using System;
using System.Windows;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;
using Common.com;
using System.Windows.Threading;

namespace Cloud.Views
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static App Instance;

        /// <summary>
        /// 启动主函数
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Single single = new Single();
            single.Run(args);
        }

        /// <summary>
        /// 构造新的应用程序实例
        /// </summary>
        public App()
        {   
            this.Exit += App_Exit;
            // Lets other code reach the running App through App.Instance; it stays null until the
            // constructor has run.
            Instance = this;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Loading main = new Loading(this);
            main.Show();
        }

        public void activate()
        {
            // Brings whichever window the application has as MainWindow to the foreground.
            MainWindow.Activate();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        #region App应用程序的事件
        /// <summary>App退出事件</summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            MusicStateList.Ins.StopGetList();
            AppManager.Instance.Dispose();
            ManageHelper.Dispose(0);
        }
 
       #endregion
    }
}
