// Stand-in for Syncfusion's SfChart legend and data-marker settings and their enums (not served
// here): held only, nothing is drawn here.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartLegend
    {
        public bool IsVisible { get; set; }

        public LegendPlacement DockPosition { get; set; }

        public ChartLegendOverflowMode OverflowMode { get; set; }

        public Thickness Margin { get; set; }
    }

    public class ChartDataMarker
    {
        public bool ShowMarker { get; set; }

        public LabelContent LabelContent { get; set; }

        public DataMarkerLabelStyle LabelStyle { get; set; }
    }

    public class DataMarkerLabelStyle
    {
        public DataMarkerLabelPosition LabelPosition { get; set; }

        public Thickness Margin { get; set; }

        public string LabelFormat { get; set; }
    }

    /// <summary>
    /// Only Bottom is defined here; Syncfusion's LegendPlacement also has Top, Left and Right.
    /// </summary>
    public enum LegendPlacement
    {
        Bottom
    }

    public enum ChartLegendOverflowMode
    {
        Scroll
    }

    public enum CircularSeriesDataMarkerPosition
    {
        Outside
    }

    public enum LabelContent
    {
        Percentage
    }

    public enum DataMarkerLabelPosition
    {
        Center
    }
}
