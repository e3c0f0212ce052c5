using System.Windows;

namespace Cloud.SetApp
{
    /// <summary>
    /// 设置向导的入口. 参数 auto: 不开窗口, 运行 AutoRun (建表与存储过程, 默认下载时段, 相似字替换, 语种) 后退出;
    /// 无参数: 打开设置窗口 MainWindow
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0 && e.Args[0] == "auto")
            {
                new AutoRun().start();
                Shutdown();
                return;
            }
            new MainWindow().Show();
        }
    }
}
