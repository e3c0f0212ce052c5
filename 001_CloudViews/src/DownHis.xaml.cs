namespace Cloud.Views
{
    /// <summary>
    /// 下载日志 页 (主窗口按键 "DownHis.xaml" 打开): 010 里没有它的视图模型, 页面只有标题
    /// </summary>
    public partial class DownHis : BasePage
    {
        public DownHis()
        {
            InitializeComponent();
        }
    }
}
