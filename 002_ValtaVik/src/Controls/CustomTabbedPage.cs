using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// Tabbed page whose tab bar shows or hides as the page on top of the current tab asks
    /// (UpdateBottomNavBar); the renderer reads IsTabBarVisible.
    /// </summary>
    public class CustomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty IsTabBarVisibleProperty =
            BindableProperty.Create(nameof(IsTabBarVisible), typeof(bool), typeof(CustomTabbedPage), true);

        public bool IsTabBarVisible
        {
            get => (bool)GetValue(IsTabBarVisibleProperty);
            set => SetValue(IsTabBarVisibleProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            if (child is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (sender, e) => UpdateTabBar();
                navigationPage.Popped += (sender, e) => UpdateTabBar();
            }
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            UpdateTabBar();
        }

        private void UpdateTabBar()
        {
            var page = CurrentPage is NavigationPage navigationPage ? navigationPage.CurrentPage : CurrentPage;

            // DoNothing keeps the bar as the previous page left it.
            if (page is CustomContentPage contentPage && contentPage.UpdateBottomNavBar != UpdateBottomNavBar.DoNothing)
                IsTabBarVisible = contentPage.UpdateBottomNavBar == UpdateBottomNavBar.Show;
        }
    }
}
