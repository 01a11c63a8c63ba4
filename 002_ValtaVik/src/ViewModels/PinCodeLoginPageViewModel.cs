/*
 * Controls the PIN and biometric login page, where a correct PIN or a successful face or
 * fingerprint check navigates to the dashboard. Initialize reads the stored PIN length and probes
 * biometric support asynchronously, while OnNavigatedTo marks the page ready. Whichever of the two
 * finishes last starts the biometric prompt. Once the page is ready, typing as many digits as the
 * stored PIN has submits the entry silently; the Login command submits it and alerts when it is
 * wrong.
 */
using System;
using Prism.Commands;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.ViewModels.Base;
using Prism.Navigation;
using Xamarin.Forms;
using ValtaVik.Navigation;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Acr.UserDialogs;
using ValtaVik.Utilities;

namespace ValtaVik.ViewModels
{
    public class PinCodeLoginPageViewModel : BaseViewModel
    {
        public static PinCodeLoginPageViewModel Instance { get; }

        readonly ISettings _settingsModel;
        /// <summary>
        /// Length of the stored PIN, set in Initialize; the auto-submit check in PinCode compares
        /// against it.
        /// </summary>
        int _pinCodeLength;
        bool _isDataInit;
        bool _isFaceIdEnable;
        bool _isTouchIdEnable;
        bool _isBioAuthEnable;
        bool _isHasPinCodeError;
        string _pinCode;

        public PinCodeLoginPageViewModel(INavigationService navigationService, NavigationHelper navigationHelper,
            ISettings settingsModel) : base(navigationService, navigationHelper, Log)
        {
            _settingsModel = settingsModel;
        }

        /// <summary>
        /// Each read builds a new command. This lambda uses the default showError of true, so a
        /// wrong PIN entered through this command raises an alert.
        /// </summary>
        public DelegateCommand LoginCommand
        {
            get => new DelegateCommand(() => OnLoginCommandTapped());
        }

        /// <summary>
        /// Each read of this property, and of UseTouchIdCommand, returns a new command bound to the
        /// matching prompt.
        /// </summary>
        public DelegateCommand UseFaceIdCommand
        {
            get => new DelegateCommand(OnUseFaceIdCommandTapped);
        }

        public DelegateCommand UseTouchIdCommand
        {
            get => new DelegateCommand(OnUseTouchIdCommandTapped);
        }

        /// <summary>
        /// Set true by OnNavigatedTo. It gates auto-submit in PinCode and tells Initialize whether
        /// it must start biometrics itself.
        /// </summary>
        public bool IsDataInit
        {
            get => _isDataInit;
            set
            {
                _isDataInit = value;
                RaisePropertyChanged();
            }
        }

        public bool IsFaceIdEnable
        {
            get => _isFaceIdEnable;
            set
            {
                _isFaceIdEnable = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTouchIdEnable
        {
            get => _isTouchIdEnable;
            set
            {
                _isTouchIdEnable = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBioAuthEnable
        {
            get => _isBioAuthEnable;
            set
            {
                _isBioAuthEnable = value;
                RaisePropertyChanged();
            }
        }

        public bool IsHasPinCodeError
        {
            get => _isHasPinCodeError;
            set
            {
                _isHasPinCodeError = value;
                RaisePropertyChanged();
            }
        }

        public string PinCode
        {
            get => _pinCode;
            set
            {
                _pinCode = value;

                // Auto-submits once the entry reaches the stored length after navigation: with a
                // 4-digit stored PIN, the 4th digit submits. Passing false means a wrong guess is
                // neither alerted nor cleared. The field is assigned first, so the check compares
                // the new value.
                if (value?.Length >= _pinCodeLength && IsDataInit)
                {
                    OnLoginCommandTapped(false);
                }

                RaisePropertyChanged();
            }
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The length must be read from the stored PIN before any await, as navigation can mark
            // the page ready meanwhile; if it were still zero, any input, even empty, would meet
            // the length check and submit.
            _pinCodeLength = _settingsModel.PinCode.Value.Length;

            // Both flags stay false unless the plugin reports authentication as available.
            if (await CrossFingerprint.Current.IsAvailableAsync(true))
            {
                var authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

                // iOS devices only
                if (authenticationType == AuthenticationType.Face)
                {
                    IsFaceIdEnable = true;

                    // IsBioAuthEnable mirrors whichever method was found.
                    IsBioAuthEnable = IsFaceIdEnable;
                }
                // iOS and Android devices
                else if (authenticationType == AuthenticationType.Fingerprint)
                {
                    // A fingerprint type is not enough on its own: any availability other than
                    // Available leaves both flags false.
                    var availability = await CrossFingerprint.Current.GetAvailabilityAsync(true);

                    // iOS and Android devices have or support fingerprint
                    if (availability == FingerprintAvailability.Available)
                    {
                        IsTouchIdEnable = true;

                        IsBioAuthEnable = IsTouchIdEnable;
                    }
                }
            }

            // Navigation may have ended before these checks did, and OnNavigatedTo then started no
            // prompt; it is started here instead.
            if (IsDataInit)
            {
                StartBiometricLogin();
            }

            // Resets the entry through the setter, which raises PropertyChanged so the view clears
            // its field.
            PinCode = string.Empty;
        }

        /// <summary>
        /// Starts biometric login at once when Initialize has finished its async checks first;
        /// otherwise Initialize starts it when they end.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            StartBiometricLogin();

            IsDataInit = true;
        }

        /// <summary>
        /// Initialize sets at most one of the two flags, so at most one prompt starts; with neither
        /// flag set, nothing happens.
        /// </summary>
        void StartBiometricLogin()
        {
            if (IsFaceIdEnable)
            {
                OnUseFaceIdCommandTapped();
            }

            if (IsTouchIdEnable)
            {
                OnUseTouchIdCommandTapped();
            }
        }

        async void OnLoginCommandTapped(bool showError = true)
        {
            // Ordinal string comparison against the stored PIN.
            if (!PinCode.Equals(_settingsModel.PinCode.Value))
            {
                if (showError)
                {
                    // The alert is awaited, so the entry is cleared only after the user dismisses
                    // it.
                    await UserDialogs.Instance.AlertAsync("PIN code is incorrect");
                    PinCode = string.Empty;
                }
                return;
            }

            await NavigationService.NavigateAsync(NavigationHelper.GetDashboardUri());
        }

        async void OnUseFaceIdCommandTapped()
        {
            // A failed or cancelled prompt falls through to the toast, which leaves the user on
            // the page to retry with the PIN or the command.
            var request = new AuthenticationRequestConfiguration("FaceId", "Reason");

            var result = await CrossFingerprint.Current.AuthenticateAsync(request);

            if (result.Authenticated)
            {
                await NavigationService.NavigateAsync(NavigationHelper.GetDashboardUri());

                return;
            }

            UserDialogs.Instance.Toast("Something went wrong. Please try again.", TimeSpan.FromSeconds(AppConstants.ToastExistTime));
        }

        async void OnUseTouchIdCommandTapped()
        {
            // Unlike the face prompt, this one allows alternative authentication.
            var request = new AuthenticationRequestConfiguration("Use fingerprint to open the application.", "Touch the sensor")
            {
                AllowAlternativeAuthentication = true
            };

            var result = await CrossFingerprint.Current.AuthenticateAsync(request);

            if (result.Authenticated)
            {
                await NavigationService.NavigateAsync(NavigationHelper.GetDashboardUri());

                return;
            }

            UserDialogs.Instance.Toast("Something went wrong. Please try again.", TimeSpan.FromSeconds(AppConstants.ToastExistTime));
        }
        
        static readonly ILog Log = new Log<PinCodeLoginPageViewModel>();
    }
}
