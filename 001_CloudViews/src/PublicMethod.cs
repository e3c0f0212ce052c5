using System.Windows;
using H.NotifyIcon;

namespace Cloud.Views
{
    /// <summary>
    /// 窗口收到托盘: 隐藏窗口并显示托盘图标; 双击托盘图标时窗口回来, 图标收起
    /// </summary>
    public static class PublicMethod
    {
        public static void Hide(Window win, TaskbarIcon tb)
        {
            if (tb.Tag == null)
            {
                tb.Tag = win;
                tb.TrayMouseDoubleClick += (s, e) =>
                {
                    win.Show();
                    win.WindowState = WindowState.Normal;
                    win.Activate();
                    tb.Visibility = Visibility.Collapsed;
                };
            }
            if (string.IsNullOrEmpty(tb.ToolTipText))
            {
                tb.ToolTipText = win.Title;
            }
            tb.Visibility = Visibility.Visible;
            win.Hide();
        }
    }
}
