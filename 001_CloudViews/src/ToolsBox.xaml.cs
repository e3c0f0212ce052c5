/*
 * Tools page whose buttons bind to DataSource.List. Each button's Tag holds an executable path
 * relative to MemoryUser.FilePath, and that program is started on click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Cloud.Foundations;
using Cloud.CustomerControl;
using System.Diagnostics;

namespace Cloud.Views
{
    /// <summary>
    /// ToolsBox.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsBox : BasePage
    {
        public ToolsBox()
        {
            InitializeComponent();
            this.DataContext = new DataSource();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            var tag = ((ImageButton)sender).Tag.ToString();
            try
            {
                // Any exception from starting the process, such as a missing file, is swallowed,
                // so the click then does nothing.
                Process.Start(MemoryUser.FilePath+ tag);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// One tool button: image paths for the normal and hover states, the relative executable path
    /// in Tag, and the size as strings for binding.
    /// </summary>
    public class ToolsItem
    {
        /// <summary>
        /// 默认按钮
        /// </summary>
        public string Img1 { get; set; }
        /// <summary>
        /// 鼠标悬浮时候的按钮
        /// </summary>
        public string Img2 { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string Tag { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// 按钮高度
        /// </summary>
        public string Height { get; set; }
        /// <summary>
        /// 按钮宽度
        /// </summary>
        public string Width { get; set; }
    }

    public class DataSource
    {

        public List<ToolsItem> List
        {
            get
            {
                // The list is built lazily on the first read while it is empty. Later reads return
                // the same instance, so the one item is not added again.
                if (_temp.Count <= 0)
                {
                    ToolsItem item1 = new ToolsItem()
                    {
                        Img1 = "Resource/Images/环境检测.png",
                        Img2 = "Resource/Images/环境检测-按下.png",
                        Tag = "\\check.exe",
                        Width = "119",
                        Height = "42"
                    };
                    _temp = new List<ToolsItem>();
                    _temp.Add(item1);
                }
                return _temp;
            }
        }

        private List<ToolsItem> _temp = new List<ToolsItem>();
    }
}
