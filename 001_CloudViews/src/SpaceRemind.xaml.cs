namespace Cloud.Views
{
    /// <summary>
    /// 空间提醒 页 (主窗口按键 "SpaceRemind.xaml" 打开): 010 里没有它的视图模型, 页面只有标题
    /// </summary>
    public partial class SpaceRemind : BasePage
    {
        public SpaceRemind()
        {
            InitializeComponent();
        }
    }
}
