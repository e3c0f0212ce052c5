// 替身 (stand-in): WPF Toolkit 的 System.Windows.Controls.AutoCompleteBox (System.Windows.Controls.Input.Toolkit.dll,
// NuGet 上没有). 只有 001 MainWindow 用到的成员: 一个可编辑的 ComboBox; 每次输入文字时把输入记入 SearchText
// 并发出 Populating, 调用方填好 ItemsSource 后调 PopulateComplete() 打开下拉列表.
// FilterMode 只有 None (原样显示 ItemsSource); IsTextCompletionEnabled 为输入时是否自动补全 (ComboBox 的 IsTextSearchEnabled).
// 下拉项显示的文字由 ComboBox 的 DisplayMemberPath 指定.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode
    {
        None = 0
    }

    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    public class AutoCompleteBox : ComboBox
    {
        public AutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        public string SearchText { get; private set; }

        public bool IsTextCompletionEnabled
        {
            get { return IsTextSearchEnabled; }
            set { IsTextSearchEnabled = value; }
        }

        public AutoCompleteFilterMode FilterMode { get; set; }

        public event PopulatingEventHandler Populating;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // 选中下拉项时 Text 也会变, 此时不再查询
            if (SelectedItem != null && Text == GetItemText(SelectedItem))
                return;
            SearchText = Text;
            if (Populating != null && !string.IsNullOrEmpty(SearchText))
                Populating(this, new PopulatingEventArgs(SearchText));
        }

        private string GetItemText(object item)
        {
            if (item == null)
                return "";
            // 同 ComboBox 选中时写入 Text 的文字: 设了 DisplayMemberPath 时取该属性
            return string.IsNullOrEmpty(DisplayMemberPath) ? item.ToString() : Convert.ToString(item.GetType().GetProperty(DisplayMemberPath).GetValue(item, null));
        }

        /// <summary>
        /// ItemsSource 已换成新的结果: 有结果时打开下拉列表
        /// </summary>
        public void PopulateComplete()
        {
            IsDropDownOpen = HasItems && IsKeyboardFocusWithin;
        }
    }
}
