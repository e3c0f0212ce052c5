using System;
using System.ComponentModel;

namespace Cloud.Foundations
{
    /// <summary>
    /// 视图模型基类: 属性变更通知, 并通过 OnShowMessageBox 请求视图弹出消息框
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 视图订阅后负责显示消息框
        /// </summary>
        public event EventHandler<MessageBoxArgs> OnShowMessageBox;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void ShowMessageBox(object sender, MessageBoxArgs e)
        {
            EventHandler<MessageBoxArgs> handler = OnShowMessageBox;
            if (handler != null)
                handler(sender, e);
        }
    }
}
