using System.Collections;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ItemComparerAlphabetic : IComparer
    {
        public SortOrder Order { get; set; }
        public int Column { get;  set; }

        // Specifies the column to be sorted
        public ItemComparerAlphabetic(int colIndex)
        {
            Column = colIndex;
            // With SortOrder.None, items compare ascending, since only Descending flips the
            // result.
            Order = SortOrder.None;
        }

        /// <summary>
        /// Non-ListViewItem arguments are treated as null.
        /// </summary>
        public int Compare(object x, object y)
        {
            var itemX = x as ListViewItem;
            var itemY = y as ListViewItem;

            if (itemX == null && itemY == null)
            {
                return 0;
            }

            if (itemX == null)
            {
                // Null is before a non-null value
                return Order != SortOrder.Ascending ? 1 : -1;
            }

            if (itemY == null)
            {
                // Non-null is after a null value
                return Order != SortOrder.Ascending ? -1 : 1;
            }

            if (itemX == itemY)
            {
                return 0;
            }

            // Ordinal comparison is case-sensitive, so "Zeta" precedes "alpha"; Column must exist
            // on both items or the indexer throws.
            var compareResult = string.CompareOrdinal(itemX.SubItems[Column].Text, itemY.SubItems[Column].Text);

            if (Order == SortOrder.Descending)
            {
                compareResult *= -1;
            }

            return compareResult;
        }
    }
}
