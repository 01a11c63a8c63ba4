// Stand-in for Syncfusion's SfChart axes (not served here): the axis types, their title and label
// style. The axes hold their settings; nothing is drawn here.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : Element
    {
        public static readonly BindableProperty LabelStyleProperty =
            BindableProperty.Create(nameof(LabelStyle), typeof(ChartAxisLabelStyle), typeof(ChartAxis));

        ChartAxisTitle _title;

        public ChartAxisLabelStyle LabelStyle
        {
            get => (ChartAxisLabelStyle)GetValue(LabelStyleProperty);
            set => SetValue(LabelStyleProperty, value);
        }

        public ChartAxisTitle Title
        {
            get => _title;
            set
            {
                _title = value;
                if (value != null)
                {
                    value.Parent = this;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_title != null)
            {
                SetInheritedBindingContext(_title, BindingContext);
            }
        }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartAxisTitle : Element
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ChartAxisTitle), Color.Default);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }

    /// <summary>The look of an axis' labels, for an app resource that ChartAxis.LabelStyle takes.</summary>
    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; } = Color.Default;
    }
}
