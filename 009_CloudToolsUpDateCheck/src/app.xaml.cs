/*
 * Starts the WPF application from Main through a Single object, shows a new main window when the
 * startup handler runs, and activate() brings MainWindow to the foreground.
 */
using System;
using System.Windows;

namespace Cloud.Tools.UpDateCheck
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 启动主函数: 经 Single 只运行一个实例
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            new Single().Run(args);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Creates and shows a new MainWindow each time this handler runs.
            MainWindow window = new MainWindow();
            window.Show();
        }

        public void activate()
        {
            this.MainWindow.Activate();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
