// Stand-in for Syncfusion's SfBusyIndicator (not served here): an ActivityIndicator of the view box's
// size that runs and shows while IsBusy; when idle it lets touches through to the views beneath.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false,
                propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Update());

        public static readonly BindableProperty ViewBoxHeightProperty =
            BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 50d,
                propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Update());

        public static readonly BindableProperty ViewBoxWidthProperty =
            BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 50d,
                propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Update());

        readonly ActivityIndicator _indicator;

        public SfBusyIndicator()
        {
            // A platform ActivityIndicator stands in for the drawn animation. Syncfusion's control
            // chooses among several animations by AnimationType and can show a Title, and this
            // stub has neither.
            _indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Content = _indicator;
            Update();
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public double ViewBoxHeight
        {
            get => (double)GetValue(ViewBoxHeightProperty);
            set => SetValue(ViewBoxHeightProperty, value);
        }

        public double ViewBoxWidth
        {
            get => (double)GetValue(ViewBoxWidthProperty);
            set => SetValue(ViewBoxWidthProperty, value);
        }

        void Update()
        {
            _indicator.IsRunning = IsBusy;
            _indicator.IsVisible = IsBusy;
            _indicator.HeightRequest = ViewBoxHeight;
            _indicator.WidthRequest = ViewBoxWidth;
            InputTransparent = !IsBusy;
        }
    }
}
