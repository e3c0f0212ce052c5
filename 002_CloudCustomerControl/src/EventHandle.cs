/*
 * Declares the paging event delegate and its argument type, which takes the target page index once
 * in the constructor and exposes it read-only through NewPageIndex.
 */
using System;

namespace Cloud.CustomerControl
{
    /// <summary>
    /// 翻页事件的处理委托。
    /// </summary>
    public delegate void EventPagingHandler(object sender, EventPagingArg e);

    /// <summary>
    /// 翻页事件中Event中包含的数据。
    /// 翻页事件中翻到的页码。
    /// </summary>
    public class EventPagingArg : EventArgs
    {
        private int _newPageIndex;
        public EventPagingArg(int newPageIndex)
        {
            _newPageIndex = newPageIndex;
        }

        public int NewPageIndex
        {
            get { return _newPageIndex; }
        }
    }
}
