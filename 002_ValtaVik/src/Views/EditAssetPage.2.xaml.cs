using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAssetPage : Controls.CustomContentPage
    {
        public EditAssetPage()
        {
            // Builds the compiled XAML tree; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
