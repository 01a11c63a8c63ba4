/*
 * Lets a first-time user choose a currency, saves it to settings and opens the dashboard. The
 * picker's selection passes through SelectedCurrency into Currency, and SubmitCommand is enabled
 * only while Currency is non-empty. OnSubmit checks that state again, stores the code, pauses
 * briefly and then navigates.
 */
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

            // Valid while the code is neither null nor empty; clearing the picker sets null, which
            // disables Submit.
            var validity = Observable.Select(Currency, x => !string.IsNullOrEmpty(x));
            
            // The second argument makes the command executable before validity emits for the first
            // time.
            SubmitCommand = new ReactiveCommand(validity, true);
            SubmitCommand.Subscribe(OnSubmit);
        }
        
        public ReactiveProperty<string> Currency { get; set; }
        public Utilities.StaticData.CurrencyViewModel SelectedCurrency
        {
            get => _selectedCurrency;
            set
            {
                // The picker sets the selection; Currency carries it to Submit's check.
                _selectedCurrency = value;
                Currency.Value = value?.Code;
            }
        }

        Utilities.StaticData.CurrencyViewModel _selectedCurrency;
        public ReactiveCommand SubmitCommand { get; }

        async void OnSubmit()
        {
            // The view executes the command directly, so its check is made here.
            if (!SubmitCommand.CanExecute())
                return;

            // Saves the chosen code into settings before navigating, so the dashboard starts with
            // it.
            _settings.Currency.Value = Currency.Value;

            await Task.Delay(200);

            await _navigationService.NavigateAsync(_navigationHelper.GetDashboardUri());
        }
    }
}
