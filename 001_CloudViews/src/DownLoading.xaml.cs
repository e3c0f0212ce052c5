using Cloud.FileTransmit.DownManage;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// 正在下载: 客户端下载队列 (DownLoadManage.DownList), 全部开始/暂停经 EmuleDownViewModel
    /// </summary>
    public partial class DownLoading : BasePage
    {
        public DownLoading()
        {
            InitializeComponent();
            this.DataContext = EmuleDownViewModel.Instance;
            lv_Down.ItemsSource = DownLoadManage.Instance.DownList;
        }
    }
}
