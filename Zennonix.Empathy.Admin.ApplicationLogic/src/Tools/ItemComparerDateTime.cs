/*
 * Compares two ListView rows by the date in one sub-item column, for sorting a ListView. Each
 * cell's text is parsed with the current culture first. If either text fails to parse, DateTime
 * values stored in both cells' Tag are used instead, and rows with no usable date compare as
 * equal. Order picks the direction.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    public class ItemComparerDateTime : IComparer
    {
        /// <summary>
        /// Index into SubItems; both rows must have a sub-item at this index, or the indexer
        /// throws.
        /// </summary>
        public int Column { get; set; }

        public SortOrder Order { get; set; }

        public ItemComparerDateTime(int colIndex)
        {
            Column = colIndex;
        }

        public int Compare(object x, object y)
        {
            var itemX = x as ListViewItem;
            var itemY = y as ListViewItem;

            // Anything that is not a ListViewItem is treated as null. It sorts before real rows
            // when ascending and after them otherwise.
            if (itemX == null && itemY == null)
                return 0;

            if (itemX == null)
                return Order == SortOrder.Ascending ? -1 : 1;

            if (itemY == null)
                return Order == SortOrder.Ascending ? 1 : -1;

            if (itemX == itemY)
                return 0;

            // try DateTime.Parse with current culture
            DateTime timeX, timeY;
            if (!DateTime.TryParse(itemX.SubItems[Column].Text, out timeX) ||
                !DateTime.TryParse(itemY.SubItems[Column].Text, out timeY))
            {
                // try item tags
                if ((itemX.SubItems[Column].Tag is DateTime) &&
                    (itemY.SubItems[Column].Tag is DateTime))
                {
                    timeX = (DateTime) itemX.SubItems[Column].Tag;
                    timeY = (DateTime) itemY.SubItems[Column].Tag;
                }
                else
                {
                    // give up with comparison of times
                    return 0;
                }
            }

            // Any Order other than Ascending, including the default SortOrder.None, sorts
            // descending.
            return Order == SortOrder.Ascending ?
                timeX.CompareTo(timeY) : timeX.CompareTo(timeY) * -1;
        }
    }
}
