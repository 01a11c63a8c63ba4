/*
 * Sets up the app's dependency container, starts its services in a fixed order and opens the first
 * page. RegisterTypes fills the container with singletons, the three SQLite databases and the
 * navigable pages. OnInitialized then resolves the log, portfolio repository, session and store
 * services and starts each one, awaiting the asynchronous ones. After that it picks a start page
 * from the saved settings. Sleep and resume are handed to the session service.
 */
using System;
using System.IO;
using Prism;
using Prism.Ioc;
using Serilog;
using ValtaVik.Database.Application;
using ValtaVik.Database.Portfolio;
using ValtaVik.Database.Prices;
using ValtaVik.Managers;
using ValtaVik.Managers.Abstract;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Backup;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Rating;
using ValtaVik.Services.Session;
using ValtaVik.Services.Slack;
using ValtaVik.Services.Store;
using ValtaVik.Services.Utilities;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ValtaVik
{
    /// <summary>
    /// The Prism application: registers the services and pages, starts the services and opens the
    /// first page. The platform registers its own services (store, log sinks) through IPlatformApp.
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The platform object's RegisterPlatformServices is passed to Prism as a callback, so the
        /// platform's own registrations join the container alongside those of RegisterTypes.
        /// </summary>
        public App(IPlatformApp platformApp) : base(platformApp.RegisterPlatformServices)
        {
        }

        /// <summary>
        /// Runs after RegisterTypes has filled the container. The steps are awaited one after
        /// another, so no page is navigated to until the portfolio repository and the store have
        /// finished initializing.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();
            // The dashboard's profit and loss colours, for the templates that look them up by key.
            Resources.Add("PnlToTextColorConverter", new Dashboard.ProfitLossColorConverter());

            // The log service is initialized first, with a configuration delegate resolved from
            // the container, so it is set up before the other services start.
            Container.Resolve<ILogService>().Initialize(Container.Resolve<Func<LoggerConfiguration, LoggerConfiguration>>());
            await Container.Resolve<IPortfolioRepository>().InitializeAsync();
            Container.Resolve<ISessionService>().Start();
            await Container.Resolve<IStoreService>().InitializeAsync();

            var settings = Container.Resolve<ISettings>();
            var navigationHelper = Container.Resolve<NavigationHelper>();
            // An empty or missing currency marks a first launch. With Currency unset, the
            // first-time page opens even if a PIN is enabled. With a currency set and
            // IsPinCodeEnable true, the PIN login opens; otherwise the normal start page opens.
            if (string.IsNullOrEmpty(settings.Currency.Value))
                await NavigationService.NavigateAsync(navigationHelper.GetFirstTimeLaunchUri());
            else if (settings.IsPinCodeEnable.Value)
                await NavigationService.NavigateAsync(navigationHelper.GetPinCodeLoginUri());
            else
                await NavigationService.NavigateAsync(navigationHelper.GetStartupUri());
        }

        /// <summary>
        /// Services are registered as singletons or as ready-made instances, so every resolve of an
        /// interface returns one shared object.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<SettingsModel>();
            containerRegistry.RegisterSingleton<ISettings, SettingsModel>();
            containerRegistry.RegisterSingleton<NavigationHelper>();
            containerRegistry.RegisterSingleton<ILogService, LogService>();
            containerRegistry.RegisterSingleton<ISlackService, SlackService>();
            containerRegistry.RegisterSingleton<IHttpClientFactory, HttpClientFactory>();
            // The databases are constructed here, while the container is being filled, each with
            // its own file under the local application data folder.
            containerRegistry.RegisterInstance<IPortfolioDatabase>(new PortfolioDatabase(DatabasePath("Portfolios.db3")));
            containerRegistry.RegisterInstance<IPriceDatabase>(new PriceDatabase(DatabasePath("Prices.db3")));
            containerRegistry.RegisterInstance<IApplicationDatabase>(new ApplicationDatabase(DatabasePath("Application.db3")));
            containerRegistry.RegisterSingleton<IPortfolioRepository, PortfolioRepository>();
            containerRegistry.RegisterSingleton<IAnnouncementService, AnnouncementService>();
            containerRegistry.RegisterSingleton<IMessageService, MessageService>();
            containerRegistry.RegisterSingleton<ISessionService, SessionService>();
            containerRegistry.RegisterSingleton<IMarketDataWebService, MarketDataWebService>();
            containerRegistry.RegisterSingleton<IMarketDataService, MarketDataService>();
            containerRegistry.RegisterSingleton<IRatingsService, RatingsService>();
            containerRegistry.RegisterSingleton<IDataPortabilityService, BackupSerializer>();
            containerRegistry.RegisterSingleton<IBackupService, BackupService>();

            containerRegistry.RegisterSingleton<IPopupManager, PopupManager>();

            // Pages registered without a name are navigated to by their type name. The pages given
            // a key below are navigated to by that key, and navigation uris must contain it.
            containerRegistry.RegisterForNavigation<FirstTimeLaunch, FirstTimeLaunchViewModel>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<Backups, BackupsViewModel>();
            containerRegistry.RegisterForNavigation<Account, AccountViewModel>();
            containerRegistry.RegisterForNavigation<Views.Pages.PinCodeLoginPage, PinCodeLoginPageViewModel>("PinCodeLoginPage");
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Pages.AnnouncementsAndSupport, ViewModels.Support.AnnouncementsAndSupportViewModel>("AnnouncementsAndSupport");
            containerRegistry.RegisterForNavigation<Views.Announcement, ViewModels.Support.AnnouncementViewModel>("Announcement");
            containerRegistry.RegisterForNavigation<Help, HelpViewModel>("Help");
            containerRegistry.RegisterForNavigation<Debug, DebugViewModel>("Debug");
            containerRegistry.RegisterForNavigation<About, AboutViewModel>("About");
            containerRegistry.RegisterForNavigation<NewPortfolio, NewPortfolioViewModel>();
            containerRegistry.RegisterForNavigation<Views.Portfolio, PortfolioViewModel>();
            containerRegistry.RegisterForNavigation<NewAsset, NewAssetViewModel>("NewAsset");
            containerRegistry.RegisterForNavigation<EditAssetPage, EditAssetPageViewModel>("EditAssetPage");
            containerRegistry.RegisterForNavigation<HistoricalValuationsPage, HistoricalValuationsPageViewModel>("HistoricalValuationsPage");
        }

        /// <summary>
        /// Going to the background and coming back are passed on to the session service.
        /// </summary>
        protected override void OnSleep()
        {
            Container.Resolve<ISessionService>().OnSleep();
        }

        protected override void OnResume()
        {
            Container.Resolve<ISessionService>().OnWake();
        }

        /// <summary>
        /// For example, "Prices.db3" becomes that file inside the per-user local application data
        /// folder returned by the platform.
        /// </summary>
        private static string DatabasePath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }
    }
}
