// Stand-in for Syncfusion's SfListView drag-and-drop settings (not served here).
namespace Syncfusion.ListView.XForms
{
    public class DragDropController
    {
        /// <summary>When true, a drop moves the dragged item in the list's ItemsSource (an IList).</summary>
        public bool UpdateSource { get; set; }
    }
}
