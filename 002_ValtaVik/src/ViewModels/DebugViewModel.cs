/*
 * Backs a diagnostics page whose commands wipe local data, raise test errors, upload the log file,
 * show cache and request statistics, and reset subscription state. The constructor stores its
 * services, binds each command to a private handler and takes one memory reading. Every handler
 * that asks for confirmation or shows results does so through View, so View must be assigned
 * before those commands run; HelpViewModel assigns it when its own View is set. The handlers are
 * async void, so the command that starts one does not wait for its work to finish.
 */
using System;
using ValtaVik.Models;
using Reactive.Bindings;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Slack;
using System.IO;
using ValtaVik.Database.Prices;
using ValtaVik.Services.MarketDataService;
using Xamarin.Forms;
using Prism.Commands;
using ValtaVik.Services.Store;
using ValtaVik.Database.Application;
using Prism.Navigation;
using ValtaVik.Utilities;
using Microsoft.AppCenter.Crashes;

namespace ValtaVik.ViewModels
{
    public class DebugViewModel : BindableObject, INavigationAware
    {
        readonly IPortfolioRepository _portfolioRepository;
        readonly SettingsModel _settingsModel;
        readonly ILogService _logService;
        readonly ISlackService _slackService;
        readonly IPriceDatabase _priceDatabase;
        readonly IMarketDataWebService _marketDataWebService;
        readonly IStoreService _storeService;
        readonly IApplicationDatabase _applicationDatabase;
        readonly IMarketDataService _marketDataService;

        public static DebugViewModel Instance { get; }

        public DebugViewModel(IPortfolioRepository portfolioRepository, 
                              SettingsModel settingsModel, 
                              ILogService logService, 
                              ISlackService slackService, 
                              IPriceDatabase priceDatabase,
                              IMarketDataWebService marketDataWebService,
                              IStoreService storeService,
                              IApplicationDatabase applicationDatabase,
                              IMarketDataService marketDataService)
        {
            _portfolioRepository = portfolioRepository;
            _settingsModel = settingsModel;
            _logService = logService;
            _slackService = slackService;
            _priceDatabase = priceDatabase;
            _marketDataWebService = marketDataWebService;
            _storeService = storeService;
            _applicationDatabase = applicationDatabase;
            _marketDataService = marketDataService;

            DeleteAllCommand = new DelegateCommand(DeleteAllPortfolios);
            CrashCommand = new DelegateCommand(Crash);
            AppCenterExceptionCommand = new DelegateCommand(AppCenterException);
            DeleteSettingsCommand = new DelegateCommand(DeleteSettings);
            SendLogToSlackCommand = new DelegateCommand(SendLog);
            ClearHistoricalPriceDatabaseCommand = new DelegateCommand(ClearHistoricalPriceDatabase);
            ShowHistoricalPriceDatabaseStatsCommand = new DelegateCommand(ShowHistoricalPriceDatabaseStats);
            ShowMarketDataServiceStatsCommand = new DelegateCommand(ShowMarketDataServiceStats);
            LogoutCommand = new DelegateCommand(Logout);

            // GC.GetTotalMemory(true) forces a collection before measuring, and the two integer
            // divisions turn bytes into whole megabytes, rounding down: 5,767,168 bytes gives 5MB.
            // Nothing in this class updates the value afterwards.
            var totalMemory = GC.GetTotalMemory(true) / 1024 / 1024;
            CurrentMemoryUsage = new ReactiveProperty<string>($"{totalMemory}MB");
        }

        /// <summary>
        /// Page that hosts the alerts; it is assigned from outside, and a handler that reaches
        /// DisplayAlert while it is null throws NullReferenceException.
        /// </summary>
        public Page View
        { get;set; }
        
        #region Bindings
        
        public DelegateCommand DeleteAllCommand { get; }
        public DelegateCommand DeleteSettingsCommand { get; }
        public DelegateCommand CrashCommand { get; }
        public DelegateCommand AppCenterExceptionCommand { get; }
        public DelegateCommand SendLogToSlackCommand { get; }
        public DelegateCommand ShowHistoricalPriceDatabaseStatsCommand { get; }
        public DelegateCommand ShowMarketDataServiceStatsCommand { get; }
        public DelegateCommand ClearHistoricalPriceDatabaseCommand { get; }
        public DelegateCommand LogoutCommand { get; }

        public ReactiveProperty<string> CurrentMemoryUsage { get; }
        #endregion
        
        /// <summary>
        /// Runs the settings model's delete directly on the command's thread.
        /// </summary>
        async void DeleteSettings()
        {
            _settingsModel.DeleteSettings();
        }

        /// <summary>
        /// Deletes portfolios one at a time, awaiting each delete before starting the next, so no
        /// two deletes overlap.
        /// </summary>
        async void DeleteAllPortfolios()
        {
            var portfolios = _portfolioRepository.GetPortfolios();
                
            foreach (var portfolio in portfolios)
            {
                await portfolio.Delete();
            }
        }

        /// <summary>
        /// Reports a handled exception through App Center Crashes, which exercises error reporting
        /// without ending the app.
        /// </summary>
        void AppCenterException()
        {
            Crashes.TrackError(new Exception("test"));
        }
        
        /// <summary>
        /// Throws out of the command handler, so the exception goes unhandled.
        /// </summary>
        void Crash()
        {
            throw new Exception("crash");
        }

        /// <summary>
        /// Asks for consent first, and Cancel sends nothing. It posts to the #logs channel, then
        /// uploads the file at LogFileName under its bare name; Path.GetFileName strips the
        /// directory, so logs/app.txt becomes app.txt. Any failure, including one raised by the
        /// alert, is logged here and not thrown.
        /// </summary>
        async void SendLog()
        {
            try
            {
                var result = await View.DisplayAlert("Send logs to developers?", 
                    @"Your logs may contain information about your usage of the app and about your private content. This will only be used by authorized personel to diagnose your issues and then promptly deleted. Are you sure you want to proceed?",
                    "OK", "Cancel");

                if (!result)
                {
                    return;
                }
                
                await _slackService.PostToChannel("#logs", "hello world");
                await _slackService.UploadFilesToChannel("logs", Path.GetFileName(_logService.LogFileName), _logService.LogFileName);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to publish log files to slack service", ex);
            }
        }

        async void ShowHistoricalPriceDatabaseStats()
        {
            // GetStats returns text that is already formatted, and it is shown as it is.
            var text = await _priceDatabase.GetStats();
            await View.DisplayAlert("Price database stats", text, "Close");   
        }

        async void ShowMarketDataServiceStats()
        {
            // Reads each counter from the web service's Stats at this moment and puts one counter
            // on each line, joined by newline characters.
            var text = $"Total requests {_marketDataWebService.Stats.RequestsSent}\n" +
                $"Successful requests {_marketDataWebService.Stats.SuccessfulRequests}\n" + 
                $"Failed requests {_marketDataWebService.Stats.FailedRequests}\n" +
                $"Waiting requests {_marketDataWebService.Stats.Waiting}\n" +
                $"Max waiting requests {_marketDataWebService.Stats.MaxWaitingCount}\n" +
                $"Average successful request ms {_marketDataWebService.Stats.AverageTimeMs}";

            await View.DisplayAlert("Price database stats", text, "Close");
        }

        async void ClearHistoricalPriceDatabase()
        {
            var result = await View.DisplayAlert("Proceed with clearing your market data cache?",
                @"This can be useful if the app received some bad market data which has now been fixed. Are you sure you want to proceed?",
                "OK", "Cancel");

            if (!result)
            {
                return;
            }

            // The clear is awaited before the refresh starts, so the two never overlap.
            await _priceDatabase.ClearAllPrices();

            await _marketDataService.RefreshAllPrices(true);
        }

        public async void Logout()
        {
            var result = await View.DisplayAlert("Proceed with clearing your receipt data",
            @"This can be useful to diagnose issues with your subscription. You will need to go to the account page and click on 'Restore purchases' to resume your subscription. Are you sure you want to proceed?",
            "OK", "Cancel");

            if (!result)
            {
                return;
            }

            // Clears the subscription held in settings and the cached subscription data, and only
            // then runs store initialization.
            _settingsModel.SubscriptionInfo = null;
            await _applicationDatabase.ClearSubscriptionCache();
            await _storeService.InitializeAsync();
        }

        /// <summary>
        /// INavigationAware requires both callbacks; this page does nothing on either of them.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        { }

        /// <summary>
        /// Logger used by SendLog's catch block.
        /// </summary>
        static readonly ILog Log = new Log<DebugViewModel>();
    }
}
