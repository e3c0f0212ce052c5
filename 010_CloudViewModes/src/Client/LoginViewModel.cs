using System;
using System.Windows.Input;
using Cloud.DataAccess;
using Cloud.Foundations;
using Cloud.ShowModels.Json;
using Cloud.ViewModes.IISService;
using Common.com;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 登录与退出 (001 Login 窗口, 主窗口 "退出"): 云平台 userlogin (账号、密码、加密锁号、验证码) 成功后
    /// 由 LoginAPI.Login_Client 填登录状态 (Global), 并把登录信息交给本机云服务 (21452 login);
    /// 退出时通知云平台 (logout) 并清空登录状态
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private OpenAccess _openAccess = new OpenAccess();

        public string UserName { get; set; }

        public string PassWord { get; set; }

        /// <summary>
        /// 验证码 (输入) 与取验证码图片时得到的 key
        /// </summary>
        public string CodeRes { get; set; }

        public string CodeKey { get; set; }

        private string _message;
        /// <summary>
        /// 登录失败时云平台的说明
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        /// <summary>
        /// 取验证码图片 (并记下它的 key)
        /// </summary>
        public System.Drawing.Image GetValidCode()
        {
            string key;
            System.Drawing.Image img = _openAccess.GetValidCode(out key);
            CodeKey = key;
            return img;
        }

        /// <summary>
        /// 登录完成 (Result: 是否成功)
        /// </summary>
        public event EventHandler<Cloud.ShowModels.CustomEventArgs<bool>> LoginComplete;

        private RelayCommand _loginCmd;
        public ICommand LoginCmd
        {
            get
            {
                if (_loginCmd == null)
                {
                    _loginCmd = new RelayCommand(param => Login());
                }
                return _loginCmd;
            }
        }

        private RelayCommand _logOutCmd;
        public ICommand LogOutCmd
        {
            get
            {
                if (_logOutCmd == null)
                {
                    _logOutCmd = new RelayCommand(param => LogOut());
                }
                return _logOutCmd;
            }
        }

        private void Login()
        {
            bool ok = false;
            int code;
            string msg;
            LoginInfo li = _openAccess.UserLogin(UserName, PassWord, Utils.DogName, "", Cloud.Foundations.Common.CurrentVersion, 0, CodeKey ?? "", CodeRes ?? "", out code, out msg);
            if (li != null && li.storeid > 0)
            {
                LoginAPI.Ins.Login_Client(li);
                Global.Instance.IsLogin = true;
                LoginAPI.Ins.Login(li);
                ok = true;
                Message = "";
            }
            else
            {
                Message = string.IsNullOrEmpty(msg) ? "登录失败" : msg;
            }
            if (LoginComplete != null)
            {
                LoginComplete(this, new Cloud.ShowModels.CustomEventArgs<bool>(ok));
            }
        }

        private void LogOut()
        {
            _openAccess.LoginOut(Cloud.Foundations.Common.CurrentVersion, Global.Instance.StoreId);
            Global.Instance.Clear();
        }
    }
}
