using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace RalraRex.Controls
{
    /// <summary>
    /// Sorts file list items by the clicked column: 0 name, 1 size ("x KB", compared as a number),
    /// 2 extension, 3 date modified (compared as a date). SortOrder.None leaves the order as it is.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }
        public SortOrder Order { get; set; }

        public FileListViewColumnSorter()
        {
            SortColumn = 0;
            Order = SortOrder.None;
        }

        public int Compare(object x, object y)
        {
            ListViewItem itemX = x as ListViewItem;
            ListViewItem itemY = y as ListViewItem;
            if (Order == SortOrder.None || itemX == null || itemY == null)
            {
                return 0;
            }
            // A missing subitem compares as empty text instead of throwing.
            string textX = SortColumn < itemX.SubItems.Count ? itemX.SubItems[SortColumn].Text : "";
            string textY = SortColumn < itemY.SubItems.Count ? itemY.SubItems[SortColumn].Text : "";
            int result;
            if (SortColumn == 1)
            {
                // A size that cannot be parsed counts as 0, so such rows sort with the smallest.
                result = parseKiloBytes(textX).CompareTo(parseKiloBytes(textY));
            }
            else if (SortColumn == 3)
            {
                // A date that cannot be parsed becomes DateTime.MinValue and sorts first in
                // ascending order.
                result = parseDate(textX).CompareTo(parseDate(textY));
            }
            else
            {
                result = String.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
            }
            // Descending only negates the result, so equal items still compare as 0.
            return Order == SortOrder.Descending ? -result : result;
        }

        private static long parseKiloBytes(string text)
        {
            long kb;
            // NumberStyles.Number with the current culture accepts group separators, so "1,024 KB"
            // reads as 1024 under en-US.
            long.TryParse(text.Replace("KB", "").Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out kb);
            return kb;
        }

        private static DateTime parseDate(string text)
        {
            DateTime date;
            DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
            return date;
        }
    }
}
