using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Popups
{
    /// <summary>
    /// The dashboard's settings; its BindingContext is the DashboardViewModel, so each change
    /// applies at once.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardSettingsPopupPage : PopupPage
    {
        public DashboardSettingsPopupPage()
        {
            InitializeComponent();
        }

        private async void Close_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
