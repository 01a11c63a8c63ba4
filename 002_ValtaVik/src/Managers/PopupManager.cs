/*
 * Opens modal popups through Rg.Plugins.Popup and lets the caller await the moment each popup goes
 * away. Each method builds the page and sets its BindingContext. It then hooks the page's
 * Disappearing event to complete a TaskCompletionSource, pushes the page, and awaits that task.
 * The handler is removed in a finally block. The two setup methods return the view model's
 * IsSuccesful flag as read when the page disappears, while the dashboard method only waits for the
 * close.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using ValtaVik.Managers.Abstract;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.ViewModels.Popups;
using ValtaVik.Views.Popups;

namespace ValtaVik.Managers
{
    public class PopupManager : IPopupManager
    {
        public async Task<bool> OpenSetupPinCodePopup(INavigationService navigationServise, NavigationHelper navigationHelper, ISettings settingsModel)
        {
            // The result comes from this source when the page disappears, not when PushAsync
            // finishes, so the caller waits for the user to close the popup.
            var taskCompletion = new TaskCompletionSource<bool>();

            var vm = new SetupPinCodePopupPageViewModel(navigationServise, navigationHelper, settingsModel);

            var popupPage = new SetupPinCodePopupPage
            {
                BindingContext = vm
            };

            // IsSuccesful is read at the moment of disappearing, so the view model must set it
            // before the popup is popped; otherwise the caller gets false.
            EventHandler onDisappearing = (s, e) => taskCompletion.SetResult(vm.IsSuccesful);

            popupPage.Disappearing += onDisappearing;

            // PushAsync completes once the popup is shown; the method then waits on the completion
            // source.
            await PopupNavigation.Instance.PushAsync(popupPage);

            try
            {
                return await taskCompletion.Task;
            }
            finally
            {
                // Detaching the handler means the page no longer holds the delegate, which
                // captures the completion source and the view model.
                popupPage.Disappearing -= onDisappearing;
            }
        }

        public async Task<bool> OpenCreateNewValuationPopup(INavigationService navigationServise, NavigationHelper navigationHelper, AssetModel asset, string amountText, ValuationModel valuation = null)
        {
            var taskCompletion = new TaskCompletionSource<bool>();

            var vm = new CreateNewValuationPopupPageViewModel(navigationServise, navigationHelper, asset, amountText, valuation);

            var popupPage = new CreateNewValuationPopupPage
            {
                BindingContext = vm
            };

            // Same pattern as the pin-code popup: the caller gets the view model's IsSuccesful as
            // it stood when the page went away.
            EventHandler onDisappearing = (s, e) => taskCompletion.SetResult(vm.IsSuccesful);

            popupPage.Disappearing += onDisappearing;

            await PopupNavigation.Instance.PushAsync(popupPage);

            try
            {
                return await taskCompletion.Task;
            }
            finally
            {
                popupPage.Disappearing -= onDisappearing;
            }
        }

        public async Task OpenDashboardSettings(ViewModels.DashboardViewModel dashboardViewModel)
        {
            var taskCompletion = new TaskCompletionSource<bool>();

            var popupPage = new DashboardSettingsPopupPage
            {
                BindingContext = dashboardViewModel
            };

            // No result is reported here; completing the source only marks that the settings popup
            // has closed.
            EventHandler onDisappearing = (s, e) => taskCompletion.SetResult(true);

            popupPage.Disappearing += onDisappearing;

            await PopupNavigation.Instance.PushAsync(popupPage);

            try
            {
                await taskCompletion.Task;
            }
            finally
            {
                popupPage.Disappearing -= onDisappearing;
            }
        }
    }
}
