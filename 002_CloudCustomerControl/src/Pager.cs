/*
 * Holds paging state (current page, page size and total record count) and derives the page count
 * from the last two; none of the values are checked or clamped.
 */
namespace Cloud.CustomerControl
{
    /// <summary>
    /// 翻页控制器,用来控制当前页码。
    /// </summary>
    public class Pager
    {
        /// <summary>
        /// Pages start at 1 by default.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// 当前所在的页码.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }

        private int pageSize = 20; //20条记录为一页
        /// <summary>
        /// 每页要显示的纪录数 默认PageSize为20
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get
            {
                // Rounds up: 45 records at 20 per page leave a remainder of 5, giving 3 pages; 40
                // records give exactly 2; 0 records give 0. A PageSize of 0 throws
                // DivideByZeroException here.
                if (recorderCount % pageSize > 0)
                    return recorderCount / pageSize + 1;
                else
                    return recorderCount / pageSize;
            }
        }

        private int recorderCount;
        /// <summary>
        /// 记录数
        /// </summary>
        public int RecorderCount
        {
            get { return recorderCount; }
            set { recorderCount = value; }
        }

        public Pager()
        { }

        public Pager(int pageSize)
        {
            this.pageSize = pageSize;
        }
    }
}
