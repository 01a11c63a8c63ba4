using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using Reactive.Bindings;
using System.Reactive.Linq;
using ValtaVik.ViewModels.Base;
using Prism.Navigation;
using ValtaVik.Navigation;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities;


namespace ValtaVik.ViewModels
{
    /// <summary>
    /// First launch screen where the user picks a base currency before the dashboard opens.
    /// </summary>
    public class FirstTimeLaunchViewModel : BindableBase
    {
        readonly SettingsModel _settings;
        readonly INavigationService _navigationService;

        readonly NavigationHelper _navigationHelper;

        public FirstTimeLaunchViewModel(SettingsModel settings, INavigationService navigationService, NavigationHelper navigationHelper)
        {
            _settings = settings;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;

            Currency = new ReactiveProperty<string>(settings.Currency);

            // Submit stays disabled while the currency text is null or empty.
            var validity = Observable.Select(Currency, x => !string.IsNullOrEmpty(x));
            
            SubmitCommand = new ReactiveCommand(validity, true);
            SubmitCommand.Subscribe(OnSubmit);
        }
        
        public ReactiveProperty<string> Currency { get; set; }
        public StaticData.CurrencyViewModel SelectedCurrency { get; set; }
        public ReactiveCommand SubmitCommand { get; }

        async void OnSubmit()
        {
            // Reads SelectedCurrency, not the validated Currency text, so the view must bind a
            // selection before Submit runs.
            _settings.Currency.Value = SelectedCurrency.Code;

            // Short pause before navigating, giving the new setting time to take effect.
            await Task.Delay(200);

            await _navigationService.NavigateAsync(_navigationHelper.GetDashboardUri());
        }
    }
}
