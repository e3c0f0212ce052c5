using System.Windows;
using System.Windows.Controls;
using Cloud.CustomerControl;

namespace Cloud.Views.Pager
{
    /// <summary>
    /// 列表页下方的页码: setPagePara 设每页条数、总条数与当前页; 首页/上一页/下一页/末页发出 EventPaging (新页码, 只在 1..PageCount 之内)
    /// </summary>
    public partial class UCPager1 : UserControl
    {
        public Cloud.CustomerControl.Pager pager = new Cloud.CustomerControl.Pager();

        public event EventPagingHandler EventPaging;

        public UCPager1()
        {
            InitializeComponent();
            Show();
        }

        public void setPagePara(int size, int count, int index)
        {
            pager.PageSize = size;
            pager.RecorderCount = count;
            pager.PageIndex = index;
            Show();
        }

        private void Show()
        {
            txtPage.Text = string.Format("第 {0}/{1} 页 共 {2} 条", pager.PageCount == 0 ? 0 : pager.PageIndex, pager.PageCount, pager.RecorderCount);
        }

        private void Page_Click(object sender, RoutedEventArgs e)
        {
            int index = pager.PageIndex;
            switch (((Button)sender).Name)
            {
                case "btnFirst": index = 1; break;
                case "btnPrev": index = pager.PageIndex - 1; break;
                case "btnNext": index = pager.PageIndex + 1; break;
                case "btnLast": index = pager.PageCount; break;
            }
            if (index >= 1 && index <= pager.PageCount)
            {
                pager.PageIndex = index;
                Show();
                if (EventPaging != null)
                {
                    EventPaging(this, new EventPagingArg(index));
                }
            }
        }
    }
}
