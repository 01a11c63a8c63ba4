/*
 * Code-behind for a XAML-compiled content view; its constructor only loads the markup-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Pages.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosticsControl : ContentView
    {
        public DiagnosticsControl()
        {
            // Named elements from the XAML are unset until this call builds them.
            InitializeComponent();
        }
    }
}
