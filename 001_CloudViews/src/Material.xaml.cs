namespace Cloud.Views
{
    /// <summary>
    /// 素材下载 页 (主窗口按键 "Material.xaml" 打开): 010 里没有它的视图模型, 页面只有标题
    /// </summary>
    public partial class Material : BasePage
    {
        public Material()
        {
            InitializeComponent();
        }
    }
}
