using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// A content page that says whether the tab bar of the main page shows while it is on top, and
    /// the name of the tab it belongs to.
    /// </summary>
    public class CustomContentPage : ContentPage
    {
        public static readonly BindableProperty TabNameProperty =
            BindableProperty.Create(nameof(TabName), typeof(string), typeof(CustomContentPage));

        public CustomContentPage() : this(UpdateBottomNavBar.DoNothing)
        {
        }

        public CustomContentPage(UpdateBottomNavBar updateBottomNavBar)
        {
            UpdateBottomNavBar = updateBottomNavBar;
        }

        public UpdateBottomNavBar UpdateBottomNavBar { get; }

        public string TabName
        {
            get => (string)GetValue(TabNameProperty);
            set => SetValue(TabNameProperty, value);
        }
    }
}
