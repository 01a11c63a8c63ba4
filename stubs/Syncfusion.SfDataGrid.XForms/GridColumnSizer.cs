// Stand-in for Syncfusion's SfDataGrid column sizer (not served here). Column widths come from a
// measure of the shown text, which needs a layout pass; nothing is laid out here, so these calls
// have nothing to recompute and return at once.
namespace Syncfusion.SfDataGrid.XForms
{
    public class GridColumnSizer
    {
        /// <summary>Drops the measured width of <paramref name="column"/>; there is none here.</summary>
        public void ResetAutoWidth(GridColumn column)
        {
        }

        /// <summary>Measures the columns again; there is nothing to measure here.</summary>
        public void Refresh(bool canRefreshView)
        {
        }
    }
}
