/*
 * Code-behind for a paged list page bound to the singleton BlackListViewModel. On Loaded, a
 * background thread subscribes to the view model's load and message events and calls ShowPage. It
 * then posts to the dispatcher, which sets the DataContext and calls ShowPage again on the UI
 * thread. Each LoadComplete is marshalled back to configure the pager, and the paging and delete
 * handlers set view-model state before running its commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using Cloud.ViewModes.Client;
using Cloud.ShowModels;

namespace Cloud.Views
{
    /// <summary>
    /// BlackList.xaml 的交互逻辑
    /// </summary>
    public partial class BlackList : BasePage
    {
        BlackListViewModel blvm = null;
        public BlackList()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(BlackList_Loaded);
        }

        void BlackList_Loaded(object sender, RoutedEventArgs e)
        {
            Thread th = new Thread(new ThreadStart(AnsyLoad));
            th.IsBackground = true;
            th.Start();
        }

        private void AnsyLoad()
        {
            blvm = BlackListViewModel.Instance;
            // Removing before adding keeps this page subscribed at most once per handler, since
            // the same singleton instance is reused every time the page loads.
            blvm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(blvm_LoadComplete);
            blvm.LoadComplete += new EventHandler<CustomEventArgs<int>>(blvm_LoadComplete);
            blvm.OnShowMessageBox -= new EventHandler<Foundations.MessageBoxArgs>(OnShowTip);
            blvm.OnShowMessageBox+=new EventHandler<Foundations.MessageBoxArgs>(OnShowTip);
            blvm.ShowPage();
            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }

        private void AnsyLoadDel()
        {
            this.DataContext = blvm;
            blvm.ShowPage();
        }

        private void blvm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            // e.Result is passed as the page count, and the dispatcher runs SetPage on the UI
            // thread, where the pager control can be touched.
            this.Dispatcher.BeginInvoke(new SetPageCountDelegate(SetPage), e.Result, blvm.PageSize);
        }

        private void SetPage(int pageCount, int pageSize)
        {
            this.pager.setPagePara(pageSize, pageCount, blvm.PageIndex);
        }

        private void pager_EventPaging(object sender, Cloud.CustomerControl.EventPagingArg e)
        {
            // Out-of-range requests are ignored, so PageIndex only ever takes values from 1 to the
            // pager's PageCount.
            if (e.NewPageIndex >= 1 && e.NewPageIndex <= pager.pager.PageCount)
            {
                blvm.PageIndex = e.NewPageIndex;
                blvm.QueryCommand.Execute(true);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The link's Tag holds the row index; selecting that row first lets DelCmd run against
            // it.
            this.lv_Music.SelectedIndex = Convert.ToInt32((sender as Hyperlink).Tag);
            blvm.DelCmd.Execute(true);
        }
    }
}
