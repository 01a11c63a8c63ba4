// Stand-in for Syncfusion's SfListView event arguments and enums (not served here).
using System;

namespace Syncfusion.ListView.XForms
{
    /// <summary>The parameter of SfListView.TapCommand.</summary>
    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public DragAction Action { get; set; }
        public object ItemData { get; set; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
    }

    /// <summary>
    /// Lacks Syncfusion's Dragging value, so a drag here reports only its start and its drop.
    /// </summary>
    public enum DragAction
    {
        Start,
        Drop
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum DragStartMode
    {
        None,
        OnHold
    }

    public enum AutoFitMode
    {
        None,
        DynamicHeight
    }
}
