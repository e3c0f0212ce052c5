/*
 * MediaOrder holds one media entry with an order value, and two comparers sort such entries, for
 * example through List.Sort. DescComparer puts higher order first and AscComparer lower order
 * first; both break ties by ascending mediaid.
 */
using System.Collections.Generic;

namespace Cloud.ShowModels.local
{
    public class MediaOrder
    {
        public int mediaid { get; set; }
        public string mediano { get; set; }
        public string name { get; set; }
        public string filepath { get; set; }
        public string savepath { get; set; }
        public int order { get; set; }
        public int type { get; set; }
        public int GroupID { get; set; }
    }

    public class DescComparer : IComparer<MediaOrder>
    {
        /// <summary>
        /// Neither argument may be null, since order is read directly. For example, orders 5 and 3
        /// sort as 5, 3, and equal orders with mediaid 7 and 2 sort as 2, 7.
        /// </summary>
        public int Compare(MediaOrder x, MediaOrder y)
        {
            if (x.order < y.order)
            {
                return 1;
            }
            else if (x.order == y.order)
            {
                if (x.mediaid > y.mediaid)
                {
                    return 1;
                }
                else if (x.mediaid < y.mediaid)
                {
                    return -1;
                }
                else
                {
                    // Returning 0 only when both order and mediaid match keeps the ordering total
                    // for distinct ids.
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }
    }

    public class AscComparer : IComparer<MediaOrder>
    {
        /// <summary>
        /// Sorts by order the other way round from DescComparer: orders 5 and 3 sort as 3, 5, and
        /// ties still go by ascending mediaid.
        /// </summary>
        public int Compare(MediaOrder x, MediaOrder y)
        {
            if (x.order > y.order)
            {
                return 1;
            }
            else if (x.order == y.order)
            {
                if (x.mediaid > y.mediaid)
                {
                    return 1;
                }
                else if (x.mediaid < y.mediaid)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }
    }
}
