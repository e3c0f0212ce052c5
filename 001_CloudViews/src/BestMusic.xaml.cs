using System;
using System.Threading;
using System.Windows;
using Cloud.CustomerControl;
using Cloud.ShowModels;
using Cloud.ViewModes;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// BestMusic 页: MusicSortViewModel 的列表与分页 (同 BlackList 页的做法: 后台线程接上事件, 再在窗口线程上绑定并显示)
    /// </summary>
    public partial class BestMusic : BasePage
    {
        MusicSortViewModel vm;

        public BestMusic()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page_Loaded);
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Thread th = new Thread(new ThreadStart(AnsyLoad));
            th.IsBackground = true;
            th.Start();
        }

        private void AnsyLoad()
        {
            vm = MusicSortViewModel.Instance;
            vm.LoadComplete -= new EventHandler<CustomEventArgs<int>>(vm_LoadComplete);
            vm.LoadComplete += new EventHandler<CustomEventArgs<int>>(vm_LoadComplete);
            vm.OnShowMessageBox -= new EventHandler<Cloud.Foundations.MessageBoxArgs>(OnShowTip);
            vm.OnShowMessageBox += new EventHandler<Cloud.Foundations.MessageBoxArgs>(OnShowTip);
            this.Dispatcher.BeginInvoke(new LoadDel(AnsyLoadDel));
        }

        private void AnsyLoadDel()
        {
            this.DataContext = vm;
            vm.ShowPage();
        }

        private void vm_LoadComplete(object sender, CustomEventArgs<int> e)
        {
            this.Dispatcher.BeginInvoke(new SetPageCountDelegate(SetPage), e.Result, vm.PageSize);
        }

        private void SetPage(int pageCount, int pageSize)
        {
            this.pager.setPagePara(pageSize, pageCount, vm.PageIndex);
        }

        private void pager_EventPaging(object sender, EventPagingArg e)
        {
            if (e.NewPageIndex >= 1 && e.NewPageIndex <= pager.pager.PageCount)
            {
                vm.PageIndex = e.NewPageIndex;
                vm.QueryCommand.Execute(true);
            }
        }
    }
}
