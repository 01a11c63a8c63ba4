/*
 * Swaps a portfolio view model given to this view for its nested edit view model, so the view's
 * bindings resolve against the editing model.
 */
namespace ValtaVik.Views
{
    using ValtaVik.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPortfolioView : ContentView
    {
        public EditPortfolioView()
        {
            this.InitializeComponent();
            this.BindingContextChanged += this.EditPortfolioView_BindingContextChanged;
        }

        private void EditPortfolioView_BindingContextChanged(object sender, System.EventArgs e)
        {
            if (this.BindingContext is PortfolioViewModel portfolioViewModel)
            {
                // Assigning the context raises this event again; the type check replaces only a
                // PortfolioViewModel and leaves any other context as it is.
                this.BindingContext = portfolioViewModel.EditPortfolioViewModel;
            }
        }
    }
}
