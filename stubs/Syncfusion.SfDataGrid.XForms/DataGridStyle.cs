// Stand-in for Syncfusion's SfDataGrid style (not served here): the colours the grid asks for. The
// grid paints its header, rows and selected row with them; the other members are the ones an app
// style overrides, held for a look that is not drawn here.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() => Color.Default;

        public virtual Color GetHeaderForegroundColor() => Color.Default;

        public virtual Color GetRecordBackgroundColor() => Color.Default;

        public virtual Color GetRecordForegroundColor() => Color.Default;

        public virtual Color GetSelectionBackgroundColor() => Color.LightGray;

        public virtual Color GetSelectionForegroundColor() => Color.Default;

        public virtual Color GetAlternatingRowBackgroundColor() => Color.Default;

        public virtual Color GetCaptionSummaryRowBackgroundColor() => Color.Default;

        public virtual Color GetBorderColor() => Color.Default;

        public virtual Color GetLoadMoreViewBackgroundColor() => Color.Default;

        public virtual Color GetLoadMoreViewForegroundColor() => Color.Default;

        public virtual Color GetRowDragViewIndicatorColor() => Color.Default;

        public virtual Color GetCurrentCellBorderColor() => Color.Default;

        public virtual double GetCurrentCellBorderWidth() => 0;

        public virtual GridLinesVisibility GetGridLinesVisibility() => GridLinesVisibility.Horizontal;
    }
}
