/*
 * Code-behind for a popup page that only builds its XAML-defined layout on construction.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPinCodePopupPage : PopupPage
    {
        public SetupPinCodePopupPage()
        {
            // Loads the XAML content; without this call the popup shows nothing.
            InitializeComponent();
        }
    }
}
