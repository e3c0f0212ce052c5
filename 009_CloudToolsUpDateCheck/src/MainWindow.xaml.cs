using System;
using System.Windows;

namespace Cloud.Tools.UpDateCheck
{
    /// <summary>
    /// 更新窗口: 绑定 MainWindowViewModel (检查版本, 下载, 安装, 打开更新目录); 安装完成后关闭, 关闭时停止其线程
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();
            _vm = new MainWindowViewModel();
            _vm.OnInstallComplete += Vm_OnInstallComplete;
            DataContext = _vm;
        }

        // 安装线程上触发
        private void Vm_OnInstallComplete(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(Close));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _vm.Dispose();
        }
    }
}
