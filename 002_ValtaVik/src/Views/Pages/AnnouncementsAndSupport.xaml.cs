/*
 * Code-behind for a two-tab page: when the binding context changes it passes the announcements and
 * support sub-view-models to their controls, and it notifies the support view-model when the
 * second tab is selected.
 */
using System;
using ValtaVik.Controls;
using ValtaVik.ViewModels.Support;
using ValtaVik.Views.Pages;
using ValtaVik.Views.Pages.Controls;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementsAndSupport : CustomContentPage
    {
        public AnnouncementsAndSupport()
            : base(UpdateBottomNavBar.Hide)
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, so the named controls exist before the handler
            // can assign to them.
            BindingContextChanged += AnnouncementsAndSupport_BindingContextChanged;
        }

        /// <summary>
        /// Null when the context is unset or of another type.
        /// </summary>
        private AnnouncementsAndSupportViewModel ViewModel => BindingContext as AnnouncementsAndSupportViewModel;

        private void AnnouncementsAndSupport_BindingContextChanged(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                AnnouncementsControl.BindingContext = ViewModel.AnnouncementsViewModel;
                SupportControl.BindingContext = ViewModel.SupportViewModel;
            }
        }

        private void TabView_OnSelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Index 1 is the second tab, which this code treats as the support tab.
            if (e.Index == 1)
            {
                ViewModel.SupportViewModel.OnBeingShown();
            }
        }
    }
}
