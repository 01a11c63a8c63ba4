// Stand-in for Syncfusion's SfChart (not served here): a chart that holds its axes, legend and
// series, whose data points are each series' ItemsSource read through XBindingPath and
// YBindingPath; nothing is drawn here.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        ChartAxis _primaryAxis;
        ChartAxis _secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += OnSeriesChanged;
        }

        public ChartAxis PrimaryAxis
        {
            get => _primaryAxis;
            set => _primaryAxis = Adopt(value);
        }

        public ChartAxis SecondaryAxis
        {
            get => _secondaryAxis;
            set => _secondaryAxis = Adopt(value);
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public ChartLegend Legend { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
            {
                SetInheritedBindingContext(series, BindingContext);
            }

            if (_primaryAxis != null)
            {
                SetInheritedBindingContext(_primaryAxis, BindingContext);
            }

            if (_secondaryAxis != null)
            {
                SetInheritedBindingContext(_secondaryAxis, BindingContext);
            }
        }

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartSeries series in e.NewItems)
                {
                    Adopt(series);
                }
            }
        }

        /// <summary>Makes this chart the parent, so bindings and dynamic resources of the part resolve through the page.</summary>
        T Adopt<T>(T part) where T : Element
        {
            if (part != null)
            {
                part.Parent = this;
            }

            return part;
        }
    }
}
