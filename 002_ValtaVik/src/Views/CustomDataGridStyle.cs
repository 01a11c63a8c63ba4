/*
 * Lets a page style an SfDataGrid through settable properties, each read back by the matching
 * override of a DataGridStyle getter. Only the selection and alternating-row backgrounds are
 * nullable and fall back to the base style when left null. Every other property is returned as
 * stored, so one never assigned yields its type's default value (0 for the width, default(Color)
 * for colors) instead of the base style's choice.
 */
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;

namespace ValtaVik.Views
{
    public class CustomDataGridStyle : DataGridStyle
    {
        public GridLinesVisibility GridLinesVisibility { get; set; }
        /// <summary>
        /// Feeds GetCurrentCellBorderWidth, so it sizes the current cell's border, not every
        /// cell's; left unset it returns 0.
        /// </summary>
        public double CellBorderWidth { get; set; }
        /// <summary>
        /// Also read only by the current-cell border getter, GetCurrentCellBorderColor.
        /// </summary>
        public Color CellBorderColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderForegroundColor { get; set; }
        public Color RecordBackgroundColor { get; set; }
        public Color RecordForegroundColor { get; set; }
        /// <summary>
        /// Nullable so that leaving it null keeps the base style's selection background.
        /// </summary>
        public Color? SelectionBackgroundColor { get; set; }
        public Color SelectionForegroundColor { get; set; }
        public Color CaptionSummaryRowBackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public Color LoadMoreViewBackgroundColor { get; set; }
        public Color LoadMoreViewForegroundColor { get; set; }
        public Color? AlternatingRowBackgroundColor { get; set; }
        public Color RowDragViewIndicatorColor { get; set; }

        public override Color GetRowDragViewIndicatorColor()
        {
            return RowDragViewIndicatorColor;
        }
        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility;
        }

        public override double GetCurrentCellBorderWidth()
        {
            return CellBorderWidth;
        }

        public override Color GetCurrentCellBorderColor()
        {
            return CellBorderColor;
        }

        public override Color GetHeaderBackgroundColor()
        {
            return HeaderBackgroundColor;
        }

        public override Color GetHeaderForegroundColor()
        {
            return HeaderForegroundColor;
        }

        public override Color GetRecordBackgroundColor()
        {
            return RecordBackgroundColor;
        }

        public override Color GetRecordForegroundColor()
        {
            return RecordForegroundColor;
        }

        public override Color GetSelectionBackgroundColor()
        {
            // With the property null the base getter's color is returned; set to Color.Red, Red is
            // returned instead.
            return SelectionBackgroundColor ?? base.GetSelectionBackgroundColor();
        }

        public override Color GetSelectionForegroundColor()
        {
            return SelectionForegroundColor;
        }

        public override Color GetCaptionSummaryRowBackgroundColor()
        {
            return CaptionSummaryRowBackgroundColor;
        }

        public override Color GetBorderColor()
        {
            return BorderColor;
        }

        public override Color GetLoadMoreViewBackgroundColor()
        {
            return LoadMoreViewBackgroundColor;
        }

        public override Color GetLoadMoreViewForegroundColor()
        {
            return LoadMoreViewForegroundColor;
        }

        public override Color GetAlternatingRowBackgroundColor()
        {
            // Same fallback as selection: null keeps the base style's alternating-row color, and
            // any assigned color replaces it.
            return AlternatingRowBackgroundColor ?? base.GetAlternatingRowBackgroundColor();
        }
    }
}
