using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Cloud.Foundations;

namespace Cloud.CustomerControl
{
    /// <summary>
    /// 模态消息框: 按钮 (确定 / 确定取消 / 是否) 与图标 (成功 / 错误 / 普通提示) 由调用方指定。
    /// </summary>
    public partial class CustomBox : Window
    {
        private MessageBoxResult okResult = MessageBoxResult.OK;
        private MessageBoxResult cancelResult = MessageBoxResult.Cancel;
        // 直接关闭窗口时的结果
        private MessageBoxResult result = MessageBoxResult.Cancel;

        public CustomBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示模态消息框, 返回用户按下的按钮。
        /// </summary>
        public static MessageBoxResult Show(string msg, string title, CustomBoxButtons buttons, CustomBoxIcon icon, Window owner)
        {
            CustomBox box = new CustomBox();
            box.Title = title;
            box.txtMessage.Text = msg;
            box.imgIcon.Source = ToImageSource(IconOf(icon));
            switch (buttons)
            {
                case CustomBoxButtons.OKCancel:
                    break;
                case CustomBoxButtons.YesNo:
                    box.btnOk.Content = "是";
                    box.btnCancel.Content = "否";
                    box.okResult = MessageBoxResult.Yes;
                    box.result = box.cancelResult = MessageBoxResult.No;
                    break;
                default:
                    box.btnCancel.Visibility = Visibility.Collapsed;
                    box.result = MessageBoxResult.OK;
                    break;
            }
            if (owner != null)
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            box.ShowDialog();
            return box.result;
        }

        private static Bitmap IconOf(CustomBoxIcon icon)
        {
            switch (icon)
            {
                case CustomBoxIcon.Success:
                    return Properties.Resources.成功类别提示;
                case CustomBoxIcon.Error:
                    return Properties.Resources.错误类别提示;
                default:
                    return Properties.Resources.普通提示;
            }
        }

        private static BitmapImage ToImageSource(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            result = okResult;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            result = cancelResult;
            Close();
        }
    }
}
