// Stand-in for Syncfusion's SfChart series (not served here): a series holds its data (ItemsSource,
// read through XBindingPath and YBindingPath) and its settings; nothing is drawn here.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);

        /// <summary>The data points: one object per point.</summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>The property of a data point that gives its x value.</summary>
        public string XBindingPath { get; set; }

        /// <summary>The property of a data point that gives its y value.</summary>
        public string YBindingPath { get; set; }

        public bool IsVisibleOnLegend { get; set; }

        public bool EnableDataPointSelection { get; set; }

        public bool EnableTooltip { get; set; }

        public ChartDataMarker DataMarker { get; set; }

        /// <summary>
        /// The points a renderer would plot: each item's values at XBindingPath and YBindingPath. An
        /// item that lacks either value is not plotted, so without both paths there are none.
        /// </summary>
        public IList<(object X, object Y)> GetPoints() =>
            (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Select(item => (X: Read(item, XBindingPath), Y: Read(item, YBindingPath)))
                .Where(point => point.X != null && point.Y != null)
                .ToList();

        static object Read(object item, string path) =>
            path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
    }

    public class LineSeries : ChartSeries
    {
    }

    public class PieSeries : ChartSeries
    {
        public double CircularCoefficient { get; set; }

        public bool ExplodeOnTouch { get; set; }

        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
    }
}
