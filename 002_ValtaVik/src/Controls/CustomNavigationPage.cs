using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// The navigation stack of one tab of the main page.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
