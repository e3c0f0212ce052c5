using System;
using System.Windows;
using System.Windows.Controls;

namespace Cloud.Views
{
    /// <summary>
    /// 曲库页的筛选下拉框 (歌名/语种/日期/主题/热度/状态/新歌): 选项来自 Source, 以 "@" 开头时取 CustomStaticSource 的同名键,
    /// 否则是逗号分隔的文字; 用户换了选项时发出 SelectedChange (选中的序号与文字)
    /// </summary>
    public class CustomPop : ComboBox
    {
        public CustomPop()
        {
            this.Loaded += new RoutedEventHandler(CustomPop_Loaded);
            this.SelectionChanged += new SelectionChangedEventHandler(CustomPop_SelectionChanged);
        }

        public string Source { get; set; }

        public event EventHandler<CustonPopArgs> SelectedChange;

        private bool _filling;

        void CustomPop_Loaded(object sender, RoutedEventArgs e)
        {
            string text = Source ?? "";
            if (text.StartsWith("@"))
            {
                text = CustomStaticSource.Instance[text];
            }
            _filling = true;
            ItemsSource = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
            _filling = false;
        }

        void CustomPop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_filling || SelectedIndex < 0 || SelectedChange == null)
            {
                return;
            }
            SelectedChange(this, new CustonPopArgs() { SelectIndex = SelectedIndex, SelectText = SelectedItem.ToString() });
        }
    }

    public class CustonPopArgs : EventArgs
    {
        public int SelectIndex { get; set; }

        public string SelectText { get; set; }
    }
}
