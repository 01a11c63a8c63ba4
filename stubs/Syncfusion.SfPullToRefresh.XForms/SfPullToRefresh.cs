// Stand-in for Syncfusion's SfPullToRefresh (not served here): shows PullableContent; a pull sets
// IsRefreshing and runs RefreshCommand, whose owner sets IsRefreshing back to false when done.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh));

        public static readonly BindableProperty PullableContentProperty =
            BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
                propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        /// <summary>The view that is pulled; it is shown as this view's content.</summary>
        public View PullableContent
        {
            get => (View)GetValue(PullableContentProperty);
            set => SetValue(PullableContentProperty, value);
        }

        /// <summary>
        /// Plays the renderer's part for a pull: unless a refresh is already showing, sets IsRefreshing and
        /// runs RefreshCommand.
        /// </summary>
        public void SendPull()
        {
            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;
            if (RefreshCommand?.CanExecute(null) == true)
            {
                RefreshCommand.Execute(null);
            }
        }
    }
}
