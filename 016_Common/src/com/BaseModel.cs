using System.ComponentModel;

namespace Common.com
{
    /// <summary>
    /// 绑定模型基类: 属性变更通知与校验
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 需要校验的属性
        /// </summary>
        protected abstract string[] ValidatedProperties();

        /// <summary>
        /// 属性的校验错误, 无错误返回 null
        /// </summary>
        protected abstract string GetValidationError(string propertyName);
    }
}
