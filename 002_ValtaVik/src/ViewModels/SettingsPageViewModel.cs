/*
 * Backs the settings page: currency choice, a PIN code toggle with its setup popup, and a label
 * naming the available biometric login. Initialize loads the PIN toggle state from settings
 * without side effects. IsDataInit, set in OnNavigatedTo, gates the popup so that only changes
 * made after the page is shown open it. Switching the toggle on opens the setup popup and saves
 * the flag only if setup succeeds; otherwise the toggle is switched back off. Switching it off is
 * saved at once.
 */
using Prism.Commands;
using Prism.Navigation;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels.Base;
using ValtaVik.Managers.Abstract;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Reactive.Bindings;

namespace ValtaVik.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private static readonly ILog Log = new Log<SettingsPageViewModel>();

        private readonly ISettings _settingsModel;
        private readonly ISessionService _sessionService;
        private readonly IStoreService _storeService;
        private readonly IPopupManager _popupManager;
        private bool _isDataInit;
        private string _bioAuthText;
        private bool _isPinCodeEnable;

        public static SettingsPageViewModel Instance { get; }

        public SettingsPageViewModel(
            INavigationService navigationService, 
            NavigationHelper navigationHelper,
            ISettings settingsModel,
            ISessionService sessionService,
            IStoreService storeService,
            IPopupManager popupManager)
            : base(navigationService, navigationHelper, Log)
        {
            _settingsModel = settingsModel;
            _sessionService = sessionService;
            _storeService = storeService;
            _popupManager = popupManager;
        }

        /// <summary>
        /// A new command instance is created on each read.
        /// </summary>
        public DelegateCommand ChangePinCodeCommand => new DelegateCommand(OnChangePinCodeCommandTapped);

        /// <summary>
        /// Exposes the settings flag itself, so the button follows the saved value rather than the
        /// local toggle.
        /// </summary>
        public ReactiveProperty<bool> IsPinCodeChangeButtonVisible => _settingsModel.IsPinCodeEnable;

        public bool IsDataInit
        {
            get => _isDataInit;
            set
            {
                _isDataInit = value;
                RaisePropertyChanged(nameof(IsDataInit));
            }
        }

        public string BioAuthText
        {
            get => _bioAuthText;
            set
            {
                _bioAuthText = value;
                RaisePropertyChanged(nameof(BioAuthText));
            }
        }

        public CurrencyViewModel SelectedCurrency
        {
            // Null when the stored currency code is not among the available currencies.
            get => Currencies.AvailableCurrenciesDict.TryGetValue(_settingsModel.Currency.Value, out var result) ? result : null;
            set => _settingsModel.Currency.Value = value.Code;
        }

        public bool IsPinCodeEnable
        {
            get => _isPinCodeEnable;
            set
            {
                // Equal values return early, which also stops the reset to false in
                // ShowSetPinCodePopup from looping.
                if (value == _isPinCodeEnable) return;
                _isPinCodeEnable = value;

                RaisePropertyChanged(nameof(IsPinCodeEnable));
                ShowSetPinCodePopup();
            }
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Writes the field directly so that loading the saved value does not open the popup.
            _isPinCodeEnable = _settingsModel.IsPinCodeEnable.Value;
            RaisePropertyChanged(nameof(IsPinCodeEnable));

            /*
             * Bio auth availability
             */            
            if (await CrossFingerprint.Current.IsAvailableAsync(true))
            {
                // Face gives the Face Id text, while fingerprint also needs its availability to be
                // Available. Any other type leaves BioAuthText unchanged.
                var bioAuthType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

                if (bioAuthType == AuthenticationType.Face)
                {
                    BioAuthText = "Log in with Face Id";
                }
                else
                    if (bioAuthType == AuthenticationType.Fingerprint && (await CrossFingerprint.Current.GetAvailabilityAsync(true)) == FingerprintAvailability.Available)
                {
                    BioAuthText = "Log in with Fingerprint";
                }
            }
            else
            {
                // Without biometrics, the PIN code text is shown.
                BioAuthText = "Log in with PIN code";
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            this._sessionService.TrackEvent("Opening settings page");

            // From here on, changes to the toggle open the setup popup.
            IsDataInit = true;
        }

        private async void OnChangePinCodeCommandTapped()
        {
            await _popupManager.OpenSetupPinCodePopup(NavigationService, NavigationHelper, _settingsModel);
        }

        private async void ShowSetPinCodePopup()
        {
            // Switching on before IsDataInit is set opens no popup and saves nothing.
            if (IsPinCodeEnable && IsDataInit)
            {
                if (await _popupManager.OpenSetupPinCodePopup(NavigationService, NavigationHelper, _settingsModel))
                {
                    _settingsModel.IsPinCodeEnable.Value = IsPinCodeEnable;
                }
                else
                {
                    // Setting the property re-enters the setter and this method with false, which
                    // saves false; the check below then writes false again.
                    IsPinCodeEnable = false;
                }
            }

            // Also the path for a plain switch-off, which needs no popup.
            if (!IsPinCodeEnable)
            {
                _settingsModel.IsPinCodeEnable.Value = IsPinCodeEnable;
            }
        }
    }
}
