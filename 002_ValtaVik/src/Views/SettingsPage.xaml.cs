/*
 * Page whose whole UI comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : Controls.CustomContentPage
    {
        public SettingsPage()
        {
            // Builds the XAML-defined elements.
            InitializeComponent();
        }
    }
}
