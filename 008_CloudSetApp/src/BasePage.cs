/*
 * Base class for the app's pages. It supplies handlers that drag or close the shared main window,
 * and a tip handler that shows a message box and then shuts the app down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cloud.Foundations;
using Cloud.ShowModels;

namespace Cloud.SetApp
{
    public class BasePage : Page
    {
        protected void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppHelper.MainWin.DragMove();
        }

        protected void Close_Click(object sender, RoutedEventArgs e)
        {
            AppHelper.MainWin.Close();
        }

        /// <summary>
        /// May be raised from a worker thread, so the message is marshalled to the page's UI thread
        /// with a synchronous Dispatcher.Invoke before any window is touched.
        /// </summary>
        public void OnShowTip(object sender, MessageBoxArgs e)
        {
            Dispatcher.Invoke(
                    new ShowTipDel(TipShow),
                    e.Message, e.Title, e.button, e.icon);
        }
        private void TipShow(string Message, string Title, CustomBoxButtons button, CustomBoxIcon icon)
        {
            CustomerControl.CustomBox.Show(Message, Title, button, icon,AppHelper.MainWin);
            // IsInit is cleared before Close so that code checking it knows the window closed
            // because of this tip.
            AppHelper.IsInit = false;
            AppHelper.MainWin.Close();
            
        }
    }
}
