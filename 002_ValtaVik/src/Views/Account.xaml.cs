/*
 * Code-behind for a page that hides the bottom navigation bar and, whenever its binding context
 * becomes an AccountViewModel, gives that view model a reference back to the page.
 */
using System;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Account : CustomContentPage
    {
        public Account()
            : base(UpdateBottomNavBar.Hide)
        {
            InitializeComponent();
            BindingContextChanged += Account_BindingContextChanged;
        }

        private void Account_BindingContextChanged(object sender, EventArgs e)
        {
            // Any other context, including null, is ignored, so an earlier view model keeps its
            // page reference.
            if (BindingContext is AccountViewModel accountViewModel)
            {
                accountViewModel.AccountView = this;
            }
        }
    }
}
