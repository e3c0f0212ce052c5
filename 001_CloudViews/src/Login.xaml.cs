using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Cloud.ShowModels;
using Cloud.ViewModes.Client;

namespace Cloud.Views
{
    /// <summary>
    /// 登录窗口 (主窗口 "登录", 未登录时下载前): 账号、密码与验证码交给 LoginViewModel.LoginCmd, 成功后关闭
    /// </summary>
    public partial class Login : Window
    {
        private LoginViewModel lvm = new LoginViewModel();

        public Login()
        {
            InitializeComponent();
            this.DataContext = lvm;
            lvm.LoginComplete += new EventHandler<CustomEventArgs<bool>>(lvm_LoginComplete);
            this.Loaded += (s, e) => ShowCode();
        }

        private void ShowCode()
        {
            try
            {
                System.Drawing.Image img = lvm.GetValidCode();
                if (img == null)
                    return;
                MemoryStream ms = new MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
                img_Code.Source = bi;
            }
            catch (Exception ex)
            {
                Common.com.ClassLoger.Error("CloudClient", "Login.ShowCode()" + ex.Message);
            }
        }

        private void img_Code_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowCode();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            lvm.UserName = txt_User.Text.Trim();
            lvm.PassWord = txt_Pwd.Password;
            lvm.CodeRes = txt_Code.Text.Trim();
            btnLogin.IsEnabled = false;
            lvm.LoginCmd.Execute(true);
        }

        void lvm_LoginComplete(object sender, CustomEventArgs<bool> e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnLogin.IsEnabled = true;
                if (e.Result)
                {
                    this.Close();
                }
                else
                {
                    ShowCode();
                }
            }));
        }
    }
}
