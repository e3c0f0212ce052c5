using System.Windows;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// 帮助文档 (设置菜单 "帮助文档"): 客户端各功能的用法
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
            this.Title = AppManager.Instance.AppName + " 帮助文档";
            txt_Help.Text =
                "网络曲库: 新歌、云曲库、雷石曲库、优先曲目、替换歌曲、歌星与排行; 选中歌曲后点\"下载\", 或\"全部下载\"。\r\n" +
                "右键歌曲可屏蔽歌曲或歌手 (黑名单), 在\"黑名单\"页删除即解除。\r\n" +
                "下载管理: 正在下载、下载完成、上传歌曲与上传记录; 下载前须先登录。\r\n" +
                "设置: 参数、下载时段与路径; 检查更新; 工具箱里有环境检测。\r\n" +
                "搜索框可按歌星、歌名查找。";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
