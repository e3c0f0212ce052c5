namespace Cloud.Views
{
    /// <summary>
    /// 意见反馈 页 (主窗口按键 "Feedback.xaml" 打开): 010 里没有它的视图模型, 页面只有标题
    /// </summary>
    public partial class Feedback : BasePage
    {
        public Feedback()
        {
            InitializeComponent();
        }
    }
}
