/*
 * Page code-behind that asks its base page to hide the bottom navigation bar, then gives the page
 * to its view model once the XAML has loaded.
 */
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPortfolio : CustomContentPage
    {
        public NewPortfolio():base(UpdateBottomNavBar.Hide)
        {
            // This call runs first because the next line reads BindingContext after the markup
            // loads; if that context is not a NewPortfolioViewModel, the as-cast yields null.
            InitializeComponent();
            (BindingContext as NewPortfolioViewModel).View = this;
        }
    }
}
