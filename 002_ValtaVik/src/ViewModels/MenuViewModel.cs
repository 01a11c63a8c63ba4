/*
 * Drives the side menu. It builds the list of entries, navigates when one is picked, names the app
 * by subscription state, and opens the store listing for a rating. Initialize rebuilds the list
 * from scratch at construction and each time the debug-mode setting emits, so the Debug entry
 * appears and disappears with that setting. Every sixth tap on the version text toggles debug
 * mode, and the toggle triggers that rebuild.
 */
using ValtaVik.Models;
using Prism.Navigation;
using System.Windows.Input;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using ValtaVik.Utilities;
using System.Linq;
using Plugin.StoreReview;
using ValtaVik.Services.Session;
using System;
using System.Reactive.Linq;
using Reactive.Bindings;
using Prism.Events;
using Prism.Mvvm;
using ValtaVik.Navigation;
using Xamarin.Forms;
using ValtaVik.Services.Store;
using ValtaVik.Managers.Abstract;
using Prism.Ioc;

namespace ValtaVik.ViewModels
{
    internal class MenuViewModel : BindableBase
    {
        public static MenuViewModel Instance { get; }

        public MenuViewModel(INavigationService navigationService,
            IPortfolioRepository portfolioRepository, IEventAggregator eventAggregator, NavigationHelper navigationHelper, SettingsModel settings, ISessionService sessionService, IStoreService storeService, IPopupManager popupManager)
        {
            _navigationService = navigationService;
            _portfolioRepository = portfolioRepository;
            _navigationHelper = navigationHelper;
            _settings = settings;
            _sessionService = sessionService;
            _storeService = storeService;
            _popupManager = popupManager;

            MenuItems = new ObservableCollection<MenuItemViewModel>();

            VersionTappedCommand = new Prism.Commands.DelegateCommand(OnVersionTapped);
            RateUsCommand = new Prism.Commands.DelegateCommand(GiveRating);
            AppName = storeService.IsPremiumSubscription
                .Select(x => x ? "SolroTor Premium" : "SolroTor Free")
                .ToReadOnlyReactiveProperty();
            
            // Rebuilds the menu on every emission of the debug-mode setting.
            settings.EnableDebugMode.Subscribe(x =>            
            {
                Initialize();
            });

            Initialize();
        }

        void Initialize()
        {
            // Starting from an empty list means any number of runs yields the same five entries,
            // plus Debug when the mode is on, with no duplicates.
            MenuItems.Clear();

            MenuItems.Add(new MenuItemViewModel("Settings", ImageSource.FromFile("Config.jpg"), _navigationHelper.GetSettingsUri()));
            MenuItems.Add(new MenuItemViewModel("Backup", ImageSource.FromFile("Save_white.jpg"), _navigationHelper.GetBackupsUri()));
            MenuItems.Add(new MenuItemViewModel("Account", ImageSource.FromFile("Diamond.jpg"), _navigationHelper.GetAccountUri(false)));
            MenuItems.Add(new MenuItemViewModel("Help", ImageSource.FromFile("Help.jpg"), _navigationHelper.GetHelpUri()));
            MenuItems.Add(new MenuItemViewModel("About", ImageSource.FromFile("About.jpg"), _navigationHelper.GetAboutUri()));

            // The Debug entry is added last, so it always sits at the bottom of the menu.
            if (_settings.EnableDebugMode.Value)
            {
                MenuItems.Add(new MenuItemViewModel("Debug",
                    ImageSource.FromFile("Bug.jpg"),
                    _navigationHelper.GetDebugUri()));
            }
        }

        public ContentPage View
        {  get;set;
        }

        public ReadOnlyReactiveProperty<string> AppName
        {  get;
        }

        public ObservableCollection<MenuItemViewModel> MenuItems { get; }
        
        public ICommand VersionTappedCommand { get; }
        public ICommand RateUsCommand { get; }

        /// <summary>
        /// True once the session count reaches 5: a count of 4 hides the option and 5 shows it. It
        /// is computed on each read and raises no change notification.
        /// </summary>
        public bool IsRateUsMenuVisible
        {
            get
            {
                return _sessionService.ApplicationLifetimeSessionCount >= NumberOfSessionsBeforeRateUsOption;
            }
        }
        
        /// <summary>
        /// The getter always returns null, so the list never keeps a highlighted entry and the same
        /// entry can be tapped again. The setter raises a change so the view reads null back, then
        /// starts navigation without awaiting it.
        /// </summary>
        public MenuItemViewModel SelectedMenuItem
        {
            get
            {
                return null;
            }
            set
            {
                // The view writes null back after clearing the selection, and that write must not
                // navigate.
                if (value == null)
                {
                    return;
                }

                RaisePropertyChanged(nameof(SelectedMenuItem));
                _navigationService.NavigateAsync(value.TargetUri);
            }        
        }
        
        public string VersionText => $"Version {AppInfo.VersionString}";
        
        /// <summary>
        /// The count is never reset, so every sixth tap flips the mode: taps 6 and 12 turn it on
        /// and off, and tap 18 turns it on again.
        /// </summary>
        public void OnVersionTapped()
        {
            _versionTappedCount++;

            if ((_versionTappedCount % 6) == 0)
            {
                _settings.EnableDebugMode.Value = !_settings.EnableDebugMode.Value;
            }
        }

        public void GiveRating()
        {
            // Opens the store page for the bundle name that the store service reports.
            CrossStoreReview.Current.OpenStoreListing(_storeService.AppBundleName);
        }

        readonly Prism.Navigation.INavigationService _navigationService;
        readonly IPortfolioRepository _portfolioRepository;
        readonly NavigationHelper _navigationHelper;
        readonly SettingsModel _settings;
        readonly ISessionService _sessionService;
        readonly IStoreService _storeService;
        readonly IPopupManager _popupManager;
        
        int _versionTappedCount = 0;
        /// <summary>
        /// Session count at which IsRateUsMenuVisible becomes true.
        /// </summary>
        public const int NumberOfSessionsBeforeRateUsOption = 5;
    }
}
