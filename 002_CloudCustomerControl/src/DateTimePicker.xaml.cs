/*
 * Combines a date picker with hour, minute and second text boxes into one date-time value, exposed
 * both as a dependency property and through INotifyPropertyChanged. Assigning CurrentDateTime puts
 * the date into the picker and splits the time into the three Selected properties.
 * SelectedDateTime reads them back by shifting the picked date's time of day. One text box at a
 * time is tracked as current and highlighted pink, and the increase and decrease buttons step
 * whatever integer it holds. Closing the drop-down raises change notices so bindings to the
 * combined value and its string refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cloud.CustomerControl
{
    /// <summary>
    /// DateTimePicker.xaml 的交互逻辑
    /// </summary>
    public partial class DateTimePicker : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// 日期时间依赖属性——用于绑定数据
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty =System.Windows.DependencyProperty.Register("CurrentDateTime", typeof(DateTime), typeof(DateTimePicker), new UIPropertyMetadata(DateTime.Now));
        
        
        /// <summary>
        /// 日期时间选择器
        /// </summary>
        public DateTimePicker()
        {
            InitializeComponent();
            DatePickerObj.SelectedDate = DateTime.Now;
            SendPropertyChanged("SelectedDateTimeString");
            _selectedHour = DateTime.Now.Hour;
            _selectedMinute = DateTime.Now.Minute;
            _selectedSecond = DateTime.Now.Second;
            // The seconds box starts as both old and current, so the first GotFocus handler has a
            // non-null box whose highlight it can clear.
            _oldTextBox = _currentTextBox = TextBox_Seconds;
            _currentTextBox.Background = Brushes.Pink;
        }

        /// <summary>
        /// Copy of the last value assigned through the CLR setter, read only within that setter.
        /// </summary>
        DateTime _CurrentDateTime;

        /// <summary>
        /// 日期时间值，为依赖属性
        /// </summary>
        public DateTime CurrentDateTime
        {
            get { return (DateTime)GetValue(CurrentDateTimeProperty); }
            set
            {
                // When WPF sets CurrentDateTimeProperty directly, as a binding does, this setter
                // is skipped, so the picker and the Selected properties below are not updated.
                SetValue(CurrentDateTimeProperty, value);

                _CurrentDateTime = value;
                this.DatePickerObj.SelectedDate = _CurrentDateTime;
                // Each Selected property raises its own change notice as it is assigned.
                this.SelectedHour = _CurrentDateTime.Hour;
                this.SelectedMinute = _CurrentDateTime.Minute;
                this.SelectedSecond = _CurrentDateTime.Second;

                SendPropertyChanged("CurrentDateTime");
                SendPropertyChanged("SelectedDateTimeString");
            }
        }
        
        /// <summary>
        /// 返回选择后的日期时间值
        /// </summary>
        public DateTime SelectedDateTime
        {
            get
            {
                // With no date chosen, the current moment serves as the base.
                DateTime dt = this.DatePickerObj.SelectedDate ?? DateTime.Now;
                // Shifts the base by the difference between each selected part and its current
                // part. Example: base 10:20:30 with selected 8, 25, 0 gives a span of -2h +5m
                // -30s, landing on 08:25:00 the same day. An hour of 25 from a base hour of 10
                // adds 15 hours and so carries into the next day.
                return dt.Add(new TimeSpan(SelectedHour - dt.Hour, SelectedMinute - dt.Minute, SelectedSecond - dt.Second));
            }
        }
        /// <summary>
        /// 返回选择后的日期时间字符串
        /// </summary>
        public string SelectedDateTimeString
        {
            get
            {
                // Fixed 24-hour pattern with zero-padded parts, for example year-month-day
                // followed by 08:05:09.
                return this.SelectedDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        /// <summary>
        /// 选择的时
        /// </summary>
        private int _selectedHour = DateTime.Now.Hour;
        /// <summary>
        /// 选择的分
        /// </summary>
        private int _selectedMinute = DateTime.Now.Minute;
        /// <summary>
        /// 选择的秒
        /// </summary>
        private int _selectedSecond = DateTime.Now.Second;

        /// <summary>
        /// Box highlighted last; its pink background is cleared when another box gains focus.
        /// </summary>
        TextBox _oldTextBox;
        /// <summary>
        /// Box that the increase and decrease buttons act on.
        /// </summary>
        TextBox _currentTextBox;

        /// <summary>
        /// 小时输入框获得焦点事件
        /// </summary>
        private void TextBox_Hours_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the previous highlight before moving both references to this box; the minute
            // and second handlers repeat these steps for their own boxes.
            _oldTextBox.Background = Brushes.Transparent;
            _oldTextBox = _currentTextBox = this.TextBox_Hours;
            _currentTextBox.Background = Brushes.Pink;
        }
        /// <summary>
        /// 分钟输入框获得焦点事件
        /// </summary>
        private void TextBox_Minutes_GotFocus(object sender, RoutedEventArgs e)
        {
            _oldTextBox.Background = Brushes.Transparent;
            _oldTextBox = _currentTextBox = this.TextBox_Minutes;
            _currentTextBox.Background = Brushes.Pink;
        }

        /// <summary>
        /// 秒输入框获得焦点事件
        /// </summary>
        private void TextBox_Seconds_GotFocus(object sender, RoutedEventArgs e)
        {
            _oldTextBox.Background = Brushes.Transparent;
            _oldTextBox = _currentTextBox = this.TextBox_Seconds;
            _currentTextBox.Background = Brushes.Pink;
        }
        /// <summary>
        /// 下拉日期选择框收起事件
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // SelectedDateTime has no setter to raise its own notice, so both combined values are
            // announced here.
            SendPropertyChanged("SelectedDateTime");
            SendPropertyChanged("SelectedDateTimeString");
        }

        /// <summary>
        /// 调整文本框时间――增大
        /// </summary>
        private void BTN_IncreaseTime_Click(object sender, RoutedEventArgs e)
        {
            int value;
            // Non-numeric text is left unchanged, and the number is not clamped, so 59 steps to
            // 60.
            if (int.TryParse(_currentTextBox.Text, out value))
            {
                value++;
                _currentTextBox.Text = value.ToString();
            }
        }
        /// <summary>
        /// 调整文本框时间――减小
        /// </summary>
        private void BTN_DecrementTime_Click(object sender, RoutedEventArgs e)
        {
            int value;
            // Mirrors the increase handler, so 0 steps to -1.
            if (int.TryParse(_currentTextBox.Text, out value))
            {
                value--;
                _currentTextBox.Text = value.ToString();
            }
        }
        #region PropertyChanged
        /// <summary>
        /// 绑定数据更改事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 发送数据绑定更改
        /// </summary>
        /// <param name="propertyName">属性名</param>
        private void SendPropertyChanged(string propertyName)
        {
            // Raises only when there are subscribers, since invoking a null event throws.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 选择的小时
        /// </summary>
        public int SelectedHour
        {
            get { return _selectedHour; }
            set
            {
                // Stores without an equality check and always raises the notice; SelectedMinute
                // and SelectedSecond work the same way.
                _selectedHour = value;
                SendPropertyChanged("SelectedHour");
            }
        }
        /// <summary>
        /// 选择的分钟
        /// </summary>
        public int SelectedMinute
        {
            get { return _selectedMinute; }
            set
            {
                _selectedMinute = value;
                SendPropertyChanged("SelectedMinute");
            }
        }
        /// <summary>
        /// 选择的秒
        /// </summary>
        public int SelectedSecond
        {
            get { return _selectedSecond; }
            set
            {
                _selectedSecond = value;
                SendPropertyChanged("SelectedSecond");
            }
        }
        #endregion
    }
}
