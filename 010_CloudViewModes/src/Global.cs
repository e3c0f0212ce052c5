/*
 * Holds the logged-in user's identity, store, plan and payment state in one process-wide instance
 * that views bind to. Only IsLogin, UserName, UID and TrueName raise change notifications; the
 * other properties are plain and do not refresh bindings when set. Setting IsLogin to false clears
 * the name and id fields, and Clear resets the account fields through these setters.
 */
using System;
using Cloud.Foundations;
using System.Windows;
using Cloud.ShowModels;

namespace Cloud.ViewModes
{
    public class Global:ViewModelBase
    {
        Global()
        {

        }

        private static Global _ins = null;
        /// <summary>
        /// Created on first access; the private constructor makes this the only way to get an
        /// instance.
        /// </summary>
        public static Global Instance
        {
            get
            {
                if (_ins == null)
                    _ins = new Global();
                return _ins;
            }
        }

        private bool _isLogin = false;
        public bool IsLogin
        {
            get { return _isLogin; }
            set
            {
                _isLogin = value;
                // Logging out clears the identity fields through their setters, so each one also
                // raises its own notification.
                if (!value)
                {
                    UserName = "";
                    TrueName = "";
                    UID = 0;
                }
                // UnLogin, LoginShow and UnLoginShow are computed from _isLogin and have no
                // setters, so their change notices have to be raised here.
                OnPropertyChanged("IsLogin");
                OnPropertyChanged("UnLogin");
                OnPropertyChanged("LoginShow");
                OnPropertyChanged("UnLoginShow"); 
            }
        }

        public bool UnLogin
        {
            get { return !IsLogin; }
        }

        public Visibility LoginShow
        {
            get
            {
                // Visible when logged in and Collapsed otherwise; UnLoginShow returns the reverse.
                if (_isLogin)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility UnLoginShow
        {
            get
            {
                if (_isLogin)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        private string _uname;
        public string UserName
        {
            get { return _uname; }
            set
            {
                _uname = value;
                OnPropertyChanged("UserName");
            }
        }

        private int _uid = 0;
        public int UID
        {
            get { return _uid; }
            set
            {
                _uid = value;
                OnPropertyChanged("UID");
            }
        }

        //用户角色 1：管理员，2：普通用户
        public int Auth { get; set; }

        private string _trueName;
        public string TrueName
        {
            get { return _trueName; }
            set
            {
                _trueName = value;
                OnPropertyChanged("TrueName");
            }
        }

     
        public long MaxSpeed { get; set; }

        public int StoreId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string MealTitile { get; set; }

        public int DownCount { get; set; }


        public int MealType { get; set; }


        private decimal _userMoney;

        /// <summary>
        /// 微信支付返回结果 0  未支付 1 已支付  2 支付失败  99 正在二维码生成
        /// </summary>
        public int Wpayment { get; set; }

        /// <summary>
        /// 微信支付失败爱描述
        /// </summary>
        public string paymentError { get; set; }

        /// <summary>
        /// 清空信息
        /// </summary>
        public void Clear()
        {
            Auth = 0;
            UID = 0;
            UserName = "";
            TrueName = "";
            // Setting IsLogin to false clears UserName, TrueName and UID a second time and
            // notifies the login-dependent properties.
            IsLogin = false;
            MaxSpeed = 0;
            MealTitile = "";
            DownCount = 0;
            // MealType is reset to -1, not 0. Wpayment and paymentError are not reset here.
            MealType = -1;
            StoreId = 0;
        }
    }
}
