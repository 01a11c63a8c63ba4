/*
 * Code-behind for a compiled XAML page built on CustomContentPage, passing UpdateBottomNavBar.Hide
 * to the base constructor.
 */
using ValtaVik.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAsset : CustomContentPage
    {
        public NewAsset() : base(UpdateBottomNavBar.Hide)
        {
            // Loads the layout declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
