using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cloud.CustomerControl;
using Cloud.Foundations;
using Cloud.ShowModels;
using Cloud.ViewModes;

namespace Cloud.Views
{
    /// <summary>
    /// 客户端各页 (曲库、黑名单、歌星、上传、工具箱...) 的基类: 视图模型的提示框, 下载前的登录, 列表行的取得
    /// </summary>
    public class BasePage : Page
    {
        /// <summary>
        /// 视图模型的 OnShowMessageBox: 在本页的窗口线程上弹出提示框
        /// </summary>
        public void OnShowTip(object sender, MessageBoxArgs e)
        {
            Dispatcher.Invoke(new ShowTipDel(TipShow), e.Message, e.Title, e.button, e.icon);
        }

        private void TipShow(string Message, string Title, CustomBoxButtons button, CustomBoxIcon icon)
        {
            CustomBox.Show(Message, Title, button, icon, Window.GetWindow(this) ?? MainWindow.Instance);
        }

        /// <summary>
        /// 未登录时打开登录窗口; 返回现在是否已登录
        /// </summary>
        public bool ShowLogin()
        {
            if (Global.Instance.UID <= 0)
            {
                new Login() { Owner = MainWindow.Instance }.ShowDialog();
                if (MainWindow.Instance != null)
                {
                    MainWindow.Instance.ChangeLoginShowStaus(true);
                }
            }
            return Global.Instance.UID > 0;
        }

        /// <summary>
        /// 列表中位于 point (相对列表) 的那一行的数据项; 不在任何行上时为 null
        /// </summary>
        public object GetElementFromPoint(ItemsControl itemsControl, Point point)
        {
            DependencyObject element = itemsControl.InputHitTest(point) as DependencyObject;
            while (element != null && element != itemsControl)
            {
                object item = itemsControl.ItemContainerGenerator.ItemFromContainer(element);
                if (item != DependencyProperty.UnsetValue)
                {
                    return item;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>
        /// 页面内的提示: res 为 true 时是成功提示, 否则是错误提示; 以 owner 所在窗口为父窗口
        /// </summary>
        public void ShowMessage(string msg, bool res, FrameworkElement owner)
        {
            Dispatcher.Invoke(new System.Action(() =>
                CustomBox.Show(msg, "提示", CustomBoxButtons.OK, res ? CustomBoxIcon.Success : CustomBoxIcon.Error, Window.GetWindow(owner) ?? MainWindow.Instance)));
        }
    }
}
