/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Syncfusion.XForms.Chat;

using ValtaVik.ViewModels.Support;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Pages.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportControl : ContentView
    {
        public SupportControl()
        {
            // Builds the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
