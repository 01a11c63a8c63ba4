/*
 * Defines the app's main tabbed page, whose layout is declared in compiled XAML and whose
 * code-behind loads that layout when the page is constructed.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class MainPage : Controls.CustomTabbedPage
    {
        public MainPage()
        {
            // Builds the tabs and named elements from the XAML markup, so any code that touches
            // them must come after this call.
            InitializeComponent();
        }

        private void Menu_OnPushed(object sender, NavigationEventArgs e)
        {
        }

        private void Dashboard_OnPushed(object sender, NavigationEventArgs e)
        {
        }

        private void Dashboard_OnPopped(object sender, NavigationEventArgs e)
        {
        }

        private void Menu_OnPopped(object sender, NavigationEventArgs e)
        {
        }
    }
}
