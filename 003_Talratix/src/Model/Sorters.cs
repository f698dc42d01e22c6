/*
 * Two comparers that order ISortable items by SortOrder, one ascending and one descending, both
 * returning 0 for equal orders.
 */
using System.Collections.Generic;

namespace Talratix.Model
{
    internal class AscendingSorter : IComparer<ISortable>
    {
        public int Compare(ISortable x, ISortable y)
        {
            if (x.SortOrder == y.SortOrder)
            {
                return 0;
            }
            else if (x.SortOrder > y.SortOrder)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    internal class DescendingSorter : IComparer<ISortable>
    {
        /// <summary>
        /// Mirror of AscendingSorter: the larger SortOrder sorts first, so 5 comes before 2.
        /// </summary>
        public int Compare(ISortable x, ISortable y)
        {
            if (x.SortOrder == y.SortOrder)
            {
                return 0;
            }
            else if (x.SortOrder < y.SortOrder)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
