/*
 * Drives the singer list page. A worker thread fetches the shared SingerListViewModel and
 * QueryResultViewModel instances and hooks LoadComplete. The UI thread then binds the singer view
 * model, highlights the filter TextBlock matching its QueryText and shows a page. The highlighted
 * block is tracked in the static currentTextBlock and marked through Tag values "1" and "0".
 * Clicking a filter block queries from page 1, while clicking a singer name or image switches the
 * main window to the QueryResult page and runs a keyword query there.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cloud.ViewModes;
using Cloud.ShowModels;
using Cloud.CustomerControl;
using Cloud.ViewModes.Client;
namespace Cloud.Views
{
    /// <summary>
    /// SingerList.xaml 的交互逻辑
    /// </summary>
    public partial class SingerList : BasePage
    {
        /// <summary>
        /// Because this field is static, the highlighted block is shared by all SingerList
        /// instances. AnsyLoadDel reassigns it when a page loads with query text set.
        /// </summary>
        public static TextBlock currentTextBlock;

        Cloud.ViewModes.Client.SingerListViewModel slvm;

        Cloud.ViewModes.Client.QueryResultViewModel qrvm;
        public SingerList()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SingerList_Loaded);
        }

        void SingerList_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化
            Thread loadThread = new Thread(new ThreadStart(AnsyLoad));
            loadThread.IsBackground = true;
            loadThread.Start();
        }

        void AnsyLoad()
        {
            slvm = Cloud.ViewModes.Client.SingerListViewModel.Instance;
            slvm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(slvm_LoadComplete);
            // Removing first keeps a single subscription on the shared view model if Loaded runs
            // again.
            slvm.LoadComplete += new EventHandler<CustomEventArgs<int>>(slvm_LoadComplete);

            qrvm = Cloud.ViewModes.Client.QueryResultViewModel.Instance;

            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }
        void AnsyLoadDel()
        {
            this.DataContext = slvm;
            if(!string.IsNullOrEmpty(slvm.QueryText))
            foreach(TextBlock tb in sp_Word.Children)
            {
                // Both sides are lowered, so the match ignores case, and the first matching block
                // wins.
                if(tb.Text.ToLower() == slvm.QueryText.ToLower())
                {
                    currentTextBlock = tb;
                    tb.Tag = "1";
                    break;
                }
            }
            slvm.ShowPage();
        }
        
        
        void slvm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            // The page size given to the pager is fixed at 70 here rather than read from the view
            // model.
            this.Dispatcher.BeginInvoke(new SetPageCountDelegate(SetPage), e.Result, 70);
        }
        /// <summary>
        /// 设置分页样式
        /// </summary>
        /// <param name="count"></param>
        /// <param name="size"></param>
        void SetPage(int count, int size)
        {
            pager.setPagePara(size, count, slvm.PageIndex);
            // When no query text is set, the previous highlight is cleared once the page count
            // arrives.
            if (string.IsNullOrEmpty(slvm.QueryText) && currentTextBlock != null)
            {
                currentTextBlock.Tag = "0";
                currentTextBlock = null;
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            // Clicking the block that is already highlighted does nothing, so the same query is
            // not sent again.
            if(tb == currentTextBlock)
            {
                return;//如果还是前一次选择
            }
            if (currentTextBlock != null) 
                currentTextBlock.Tag = "0";
            tb.Tag = "1";
            slvm.QueryText = tb.Text;
            slvm.PageIndex = 1;
            slvm.QueryCommand.Execute(true);
            currentTextBlock = tb;
        }
        private void pager_EventPaging(object sender, Cloud.CustomerControl.EventPagingArg e)
        {
            // The current QueryText is kept, and only the page changes.
            slvm.PageIndex = e.NewPageIndex;
            slvm.QueryCommand.Execute(true);
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string key = ((TextBlock)sender).Text;
                // Here the page switches to QueryResult before the query runs. The result area
                // replaces the main frame only while it is collapsed.
                MainWindow.Instance.mainR.Content = PageSource.Convert("QueryResult.xaml");
                if (MainWindow.Instance.mainR.Visibility == Visibility.Collapsed)
                {
                    MainWindow.Instance.mainf.Visibility = Visibility.Collapsed;
                    MainWindow.Instance.mainR.Visibility = Visibility.Visible;
                }

                qrvm.PageIndex = 1;
                qrvm.KeyWord = key;
                qrvm.QueryCommand.Execute(true);
            }
            catch
            {
                // If any step throws, the main frame is shown again and the result area is hidden.
                MainWindow.Instance.mainf.Visibility = Visibility.Visible;
                MainWindow.Instance.mainR.Visibility = Visibility.Collapsed;
            }
        }

        private void AnsyImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag supplies the keyword. In this handler the query runs before the
                // QueryResult page is set as content.
                string key = ((Image)sender).Tag.ToString();
                if (MainWindow.Instance.mainR.Visibility == Visibility.Collapsed)
                {
                    MainWindow.Instance.mainf.Visibility = Visibility.Collapsed;
                    MainWindow.Instance.mainR.Visibility = Visibility.Visible;
                }
                qrvm.PageIndex = 1;
                qrvm.KeyWord = key;
                qrvm.QueryCommand.Execute(true);
                MainWindow.Instance.mainR.Content = PageSource.Convert("QueryResult.xaml");
            }
            catch
            {
                MainWindow.Instance.mainf.Visibility = Visibility.Visible;
                MainWindow.Instance.mainR.Visibility = Visibility.Collapsed;
            }
        }
    }
}
