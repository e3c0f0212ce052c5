/*
 * Provides a window's title bar that shows a title, exposes the close button, sets a small icon
 * and lets a left-button press drag the host window. Each press also records its time so that a
 * second press soon after can be told apart. On such a second press the record is cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cloud.CustomerControl
{
    /// <summary>
    /// WindowsHeader.xaml 的交互逻辑
    /// </summary>
    public partial class WindowsHeader:UserControl 
    {
        //记录上次点击的时间
        private long tick = 0;
        public WindowsHeader()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 窗口的标题
        /// </summary>
        public string Title
        {
            get
            {
                return this.TitleInfo.Text;
            }

            set
            {
                this.TitleInfo.Text = value;
            }
        }

        #region 窗口拖动
        private void WinHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns once the button is released, so the timing below is measured after
            // the drag.
            Window.GetWindow(this).DragMove();
            //延续选择>300毫秒不算双击
            TimeSpan ddd = new TimeSpan(DateTime.Now.Ticks - tick);
            // Milliseconds is the span's millisecond component, from 0 to 999. For example, an
            // elapsed 1.2 s gives 200, which counts as within the window.
            if (ddd.Milliseconds > 300)
            {
                tick = 0;
            }

            if (tick == 0)
            {
                tick = DateTime.Now.Ticks;//记录点击时间  
                return;
            }

            // A second press inside the window ends here, and resetting tick makes the next press
            // start a new pair.
            tick = 0;
        }

        #endregion
        /// <summary>
        /// 获取窗口右上角关闭按钮
        /// </summary>
        public ImageButton CloseBtn
        {
            get
            {
                return this.closeBtn;
            }
        }
        /// <summary>
        /// 窗口左上角设置Icon图标
        /// </summary>
        public ImageSource IcoImg
        {
            get { return this.icoBtn.ImageSource; }
            set
            {
                // A null image is ignored. A non-null image also becomes the hover image and sizes
                // the icon button to 16 by 16 with a small margin.
                if (value != null)
                {
                    this.icoBtn.ImageSource = value;
                    this.icoBtn.MouseOverImgSource = value;
                    this.icoBtn.Width = 16;
                    this.icoBtn.Height = 16;
                    this.icoBtn.Margin = new Thickness(2, 0, 4, 0);
                }
            }
        }
    }
}
