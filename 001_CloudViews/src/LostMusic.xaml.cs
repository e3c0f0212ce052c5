namespace Cloud.Views
{
    /// <summary>
    /// 缺歌单 页 (主窗口按键 "LostMusic.xaml" 打开): 010 里没有它的视图模型, 页面只有标题
    /// </summary>
    public partial class LostMusic : BasePage
    {
        public LostMusic()
        {
            InitializeComponent();
        }
    }
}
