/*
 * Menu page that shows the bottom nav bar, gives its view model a reference back to the page, and
 * clears the list's selection after each pick.
 */
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : CustomContentPage
    {
        public Menu() : base(UpdateBottomNavBar.Show)
        {
            InitializeComponent();

            // Requires the XAML to set a MenuViewModel as BindingContext; otherwise ViewModel is
            // null and this throws.
            ViewModel.View = this;
        }

        private MenuViewModel ViewModel
        {
            get { return BindingContext as MenuViewModel; }
        }

        private void ListViewMenu_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be selected again later.
            ListViewMenu.SelectedItem = null;
        }
    }
}
