using System.Windows;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// 帮助文档 (设置菜单 "帮助文档")
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
            this.Title = AppManager.Instance.AppName + " 帮助文档";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
