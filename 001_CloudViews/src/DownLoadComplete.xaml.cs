using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// 下载完成: 下载记录里已完成的 (EmuleCompleteViewModel.CompleteList), 可刷新、全选、删除
    /// </summary>
    public partial class DownLoadComplete : BasePage
    {
        public DownLoadComplete()
        {
            InitializeComponent();
            this.DataContext = EmuleCompleteViewModel.Instance;
        }
    }
}
