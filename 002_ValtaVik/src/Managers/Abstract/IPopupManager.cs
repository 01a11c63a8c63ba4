/*
 * Popup operations: the two Task<bool> popups take Prism's navigation service and the app's
 * navigation helper, and the valuation popup's trailing valuation argument is optional, defaulting
 * to null.
 */
using System.Threading.Tasks;
using Prism.Navigation;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.ViewModels;

namespace ValtaVik.Managers.Abstract
{
    public interface IPopupManager
    {
        Task<bool> OpenSetupPinCodePopup(INavigationService navigationServise, NavigationHelper navigationHelper,
            ISettings settingsModel);

        Task<bool> OpenCreateNewValuationPopup(INavigationService navigationServise, NavigationHelper navigationHelper,
            AssetModel asset, string amountText, ValuationModel valuation = null);

        Task OpenDashboardSettings(DashboardViewModel dashboardViewModel);
    }
}
