// Stand-in for Syncfusion's SfDataGrid view over its items (not served here): the Filter that
// decides which items get a row.
using System;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridCollectionView
    {
        readonly Action _refresh;

        internal GridCollectionView(Action refresh)
        {
            _refresh = refresh;
        }

        /// <summary>An item gets a row only when this returns true; applied by RefreshFilter and on each change of the items.</summary>
        public Predicate<object> Filter { get; set; }

        /// <summary>
        /// Applies Filter to the items again. The rows are the records here, so they are rebuilt whatever
        /// <paramref name="canRefreshView"/> says.
        /// </summary>
        public void RefreshFilter(bool canRefreshView)
        {
            _refresh();
        }
    }
}
