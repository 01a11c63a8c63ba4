// Stand-in for Rg.Plugins.Popup's PopupPage (not served here): a ContentPage shown over the current
// page by PopupNavigation; a click on its background closes it when CloseWhenBackgroundIsClicked is set.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Plays the renderer's part when the user taps outside the popup's content: the popup is
        /// removed from the popup stack if CloseWhenBackgroundIsClicked is set.
        /// </summary>
        public Task SendBackgroundClick()
        {
            return CloseWhenBackgroundIsClicked
                ? PopupNavigation.Instance.RemovePageAsync(this)
                : Task.CompletedTask;
        }
    }
}
