using System.Windows;
using Cloud.ViewModes;
using Cloud.ViewModes.AppSet;

namespace Cloud.SetApp
{
    /// <summary>
    /// 设置窗口: MainFrame 中的页 (BasePage) 绑定 SetViewModel; 打开时建表与存储过程 (CreateDatabase),
    /// 成功后读取设置与门市 (SetCmd). 出错的提示经 BasePage.OnShowTip 显示后关闭窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppHelper.MainWin = this;
            AppHelper.MainFrame = MainFrame;
            ManageHelper.Init();
            AppHelper.SetVm = SetViewModel.Instance;
            AppHelper.SetVm.OnShowMessageBox += setPage.OnShowTip;

            CreateDatabase create = new CreateDatabase();
            create.OnShowMessageBox += setPage.OnShowTip;
            if (create.Create())
            {
                AppHelper.SetVm.SetCmd.Execute(null);
            }
            setPage.DataContext = AppHelper.SetVm;   // 列表 (门市, 机型) 读完后再绑定: 它们不发变更通知
        }
    }
}
