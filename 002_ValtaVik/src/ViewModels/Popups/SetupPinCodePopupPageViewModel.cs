/*
 * Backs a popup for choosing a PIN code. The user enters it twice and AppValidator checks the
 * pair; only a valid pair is written to the settings, after which the popup is marked successful
 * and closed.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using Reactive.Bindings;
using Rg.Plugins.Popup.Services;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities;
using ValtaVik.ViewModels.Base;

namespace ValtaVik.ViewModels.Popups
{
    public class SetupPinCodePopupPageViewModel : BaseViewModel
    {
        private static readonly ILog Log = new Log<SetupPinCodePopupPageViewModel>();

        private readonly ISettings _settingsModel;

        private bool _isSuccesful;

        public SetupPinCodePopupPageViewModel(
            INavigationService navigationService, 
            NavigationHelper navigationHelper, 
            ISettings settingsModel) 
            : base(navigationService, navigationHelper, Log)
        {
            _settingsModel = settingsModel;

            NewPinCode = new ReactiveProperty<string>();
            ConfirmPinCode = new ReactiveProperty<string>();
        }

        public DelegateCommand SaveCommand => new DelegateCommand(OnSaveCommandTapped);

        public bool IsSuccesful 
        {
            get => _isSuccesful;
            set
            {
                _isSuccesful = value;

                RaisePropertyChanged(nameof(IsSuccesful));
            } 
        }

        public ReactiveProperty<string> NewPinCode { get; }
        public ReactiveProperty<string> ConfirmPinCode { get; }

        private async void OnSaveCommandTapped()
        {
            //Validate input
            var isValid = await AppValidator.IsPinCodeValid(NewPinCode.Value, ConfirmPinCode.Value);

            // An invalid pair returns with the popup still open, the stored PIN unchanged and
            // IsSuccesful still false.
            if (!isValid) 
            { 
                return; 
            }

            //Save PinCode
            _settingsModel.PinCode.Value = NewPinCode.Value;

            // Raised only after the new PIN is in the settings, so a caller that reads true knows
            // the stored value has been replaced.
            IsSuccesful = true;

            await PopupNavigation.Instance.PopAsync();
        }
    }
}
