/*
 * Holds the display state of one connected client, as strings plus a network endpoint, for binding
 * by a UI. Each setter stores the new value and raises PropertyChanged only when it differs from
 * the old one, so repeating an identical update causes no refresh. The endpoint is kept as an
 * object and shown to bindings as text through a derived read-only property. The endpoint's setter
 * raises that property's change notice.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Cloud.ShowModels
{
    public class ShowModel : INotifyPropertyChanged
    {
        private String _uId;

        private String _uName;

        
        private String _loginTime;

        private String _refTime;

        private String _dogName;
        
        private String _downCount;

        private String _downSpeed;

        private IPEndPoint _ipEndPoint;
        public IPEndPoint EndPoint
        {
            get { return _ipEndPoint; }
            set { 
                // Compares by reference, not by IPEndPoint value equality, so assigning a new
                // endpoint object with the same address and port still notifies. It raises LoginIp
                // rather than EndPoint because LoginIp is the derived text that bindings read; no
                // notice goes out under the name EndPoint.
                if ((object)_ipEndPoint != (object)value)
                {
                    _ipEndPoint = value;
                    OnPropertyChanged("LoginIp");
                }
            }
        }

        public String LoginIp
        {
            get
            {
                // Gives an empty string while no endpoint is set, so bound text shows blank
                // instead of null. Otherwise it gives the address and port in the endpoint's own
                // text form.
                if (_ipEndPoint != null)
                {
                    return _ipEndPoint.ToString();
                }
                return "";
            }
        }

        public String DownCount
        {
            get { return _downCount; }
            set 
            {
                // String inequality compares contents, so setting an equal string held in a
                // different instance raises nothing.
                if (_downCount != value)
                {
                    _downCount = value;
                    OnPropertyChanged("DownCount");
                }
            }
        }

        public String DownSpeed
        {
            get { return _downSpeed; }
            set
            {
                if (_downSpeed != value)
                {
                    _downSpeed = value;
                    OnPropertyChanged("DownSpeed");
                }
            }
        }
        
        public String Uid
        {
            get { return _uId; }
            set { 
                if (_uId != value)
                {
                    _uId = value;
                    OnPropertyChanged("Uid");
                }
            }
        }

        public String Uname
        {
            get { return _uName; }
            set
            {
                if (value != _uName)
                {
                    _uName = value;
                    OnPropertyChanged("Uname");
                }
            }
        }
        

        public String LoginTime
        {
            get { return _loginTime; }
            set {
                if (_loginTime != value)
                {
                    _loginTime = value;
                    OnPropertyChanged("LoginTime");
                }
            }
        }

        public String RefTime
        {
            get { return _refTime; }
            set
            {
                if (_refTime != value)
                {
                    _refTime = value;
                    OnPropertyChanged("RefTime");
                }
            }
        }

        public String DogName
        {
            get { return _dogName; }
            set { 
                if(_dogName != value)
                {
                    _dogName = value;
                    OnPropertyChanged("DogName");
                }
            }
        }
        
        #region  属性变更
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 触发属性变更
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion
    }

}
