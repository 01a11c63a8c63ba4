// Stand-in for Syncfusion's SfDataGrid event arguments and enums (not served here).
using System;
using System.Collections.Generic;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridViewCreatedEventArgs : EventArgs
    {
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems)
        {
            AddedItems = addedItems;
        }

        /// <summary>The items that became selected.</summary>
        public IList<object> AddedItems { get; }
    }

    public class QueryRowDraggingEventArgs : EventArgs
    {
        public QueryRowDraggingEventArgs(QueryRowDraggingReason reason, object currentRowData, int from, int to)
        {
            Reason = reason;
            CurrentRowData = currentRowData;
            From = from;
            To = to;
        }

        public QueryRowDraggingReason Reason { get; }

        /// <summary>The item of the dragged row.</summary>
        public object CurrentRowData { get; }

        /// <summary>The row the drag started on (1-based: row 0 is the header).</summary>
        public int From { get; }

        /// <summary>The row the drag is over, at DragEnded the row it was dropped on (1-based).</summary>
        public int To { get; }
    }

    public enum QueryRowDraggingReason
    {
        DragStarted,
        DragEnded
    }

    public enum SelectionMode
    {
        None,
        Single
    }

    public enum SelectionUnit
    {
        Row
    }

    public enum NavigationMode
    {
        Row
    }

    public enum ColumnSizer
    {
        None,
        Star,
        Auto,
        LastColumnFill
    }

    public enum GridLinesVisibility
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
