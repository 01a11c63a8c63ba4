/*
 * Gives each DebugViewModel that becomes this page's binding context a reference to the page,
 * through its View property.
 */
using System;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Debug : CustomContentPage
    {
        public Debug()
        {
            // Subscribed before InitializeComponent, so a context the XAML assigns is also caught.
            BindingContextChanged += Debug_BindingContextChanged;
            InitializeComponent();
        }

        private void Debug_BindingContextChanged(object sender, EventArgs e)
        {
            // Any other context, including null, is ignored.
            var viewModel = BindingContext as DebugViewModel;
            if (viewModel != null)
            {
                viewModel.View = this;
            }
        }
    }
}
