/*
 * Backs the account and subscription screen: it turns the store service's subscription observables
 * into display texts and button states, and routes the purchase, restore and legal-link actions.
 * The constructor builds the derived properties first, then creates the commands from them, then
 * starts loading product prices. GotSubscriptionData keeps the buy buttons disabled until
 * Initialize has stored the localized prices. IsProcessing is raised around each store call.
 * Navigation parameters only set whether the screen was reached from a locked feature, which feeds
 * the banner text.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Store;
using ValtaVik.Views;
using SolroTor.Shared.Extensions;
using Xamarin.Forms;
using System.Reactive.Disposables;
using Accounts = SolroTor.Shared.DTO.Accounts;

namespace ValtaVik.ViewModels
{
    public class AccountViewModel : BindableBase, INavigationAware
    {
        private static readonly ILog Log = new Log<AccountViewModel>();
        private readonly IStoreService _storeService;
        private readonly IMarketDataService _marketDataService;
        private readonly ISettings _setting;
        /// <summary>
        /// Localized prices read by the buy texts, null until Initialize finds a matching product;
        /// interpolating null gives empty parentheses, as in "Subscribe Monthly ()".
        /// </summary>
        private string _monthlyPrice;
        private string _yearlyPrice;
        /// <summary>
        /// Starts false and is set to true only by Initialize once product info has been read;
        /// every buy text and enabled state is combined with it.
        /// </summary>
        public ReactiveProperty<bool> GotSubscriptionData { get; }
        /// <summary>
        /// True while a purchase or restore call is in flight; it feeds CanBuyOrRestorePurchases,
        /// so the restore command is disabled meanwhile.
        /// </summary>
        public ReactiveProperty<bool> IsProcessing { get; }

        public static AccountViewModel Instance { get; }

        // Commands

        public DelegateCommand OpenPrivacyPolicyCommand { get; }
        public DelegateCommand OpenTermsOfServiceCommand { get; }
        public ReactiveCommand RestorePurchasesCommand { get; }
        public ReactiveCommand PurchaseMonthlyCommand { get; }
        public ReactiveCommand PurchaseYearlyCommand { get; }

        // Properties

        public ReadOnlyReactiveProperty<string> RenewalDate { get; private set; }
        public ReadOnlyReactiveProperty<string> CurrentSubscriptionDetails { get; private set; }
        public ReadOnlyReactiveProperty<string> BuyMonthlyText { get; private set; }
        public ReadOnlyReactiveProperty<string> BuyYearlyText { get; private set; }
        public ReadOnlyReactiveProperty<string> NavigatedFromLockedFeatureText { get; private set; }
        public ReadOnlyReactiveProperty<bool> BuyYearlyEnabled { get; private set; }
        public ReadOnlyReactiveProperty<bool> BuyMonthlyEnabled { get; private set; }
        public ReadOnlyReactiveProperty<bool> CanBuyOrRestorePurchases { get; private set; }
        public ReadOnlyReactiveProperty<bool> ShowRestorePurchases { get; private set; }
        public ReadOnlyReactiveProperty<bool> HasPremium { get; private set; }
        /// <summary>
        /// Set on each navigation to this page by OnNavigatedTo and combined with premium status
        /// for the banner text.
        /// </summary>
        public ReactiveProperty<bool> NavigatedFromLockedFeature { get; }

        /// <summary>
        /// Recomputed on every read, so the store name always comes from the current store service.
        /// </summary>
        public string LegalText => $"Payment will be charged to your account upon purchase confirmation. The subscription will automatically renew unless it is cancelled. You can cancel your subscription at any time on the {_storeService.StoreName} settings. While we make every effort to keep the platform up and running with the best available data, we cannot guarantee the accuracy or availability of any data displayed in the app and cannot be held liable for any losses incurred as a result of wrong prices, omissions or inability to use the app.";
        /// <summary>
        /// Holds the purchase command subscriptions made in the constructor.
        /// </summary>
        private readonly CompositeDisposable _disposable= new CompositeDisposable ();

        public AccountViewModel(IStoreService storeService, IMarketDataService marketDataService, ISettings setting)
        {
            _storeService = storeService;
            _marketDataService = marketDataService;
            _setting = setting;

            GotSubscriptionData = new ReactiveProperty<bool>();
            IsProcessing = new ReactiveProperty<bool>();
            NavigatedFromLockedFeature = new ReactiveProperty<bool>();

            // Must run before the commands below, because ToReactiveCommand is called on
            // BuyMonthlyEnabled, BuyYearlyEnabled and CanBuyOrRestorePurchases, which stay null
            // until this call assigns them.
            SetupReadonlyProperties();

            // Each command's CanExecute follows its source observable, so the buttons enable and
            // disable along with the derived bool properties.
            PurchaseMonthlyCommand = BuyMonthlyEnabled.ToReactiveCommand();
            PurchaseMonthlyCommand.Subscribe(PurchaseMonthly).AddTo(_disposable);
            PurchaseYearlyCommand = BuyYearlyEnabled.ToReactiveCommand();
            PurchaseYearlyCommand.Subscribe(PurchaseYearly).AddTo(_disposable);
            RestorePurchasesCommand = CanBuyOrRestorePurchases.ToReactiveCommand();
            RestorePurchasesCommand.Subscribe(() => RestorePurchases());
            OpenTermsOfServiceCommand = new DelegateCommand(OpenTermsOfService);
            OpenPrivacyPolicyCommand = new DelegateCommand(OpenPrivacyPolicy);

            // Started without being awaited, so the constructor returns before prices load; the
            // buy buttons stay disabled until this sets GotSubscriptionData.
            Initialize();
        }

        void SetupReadonlyProperties()
        {
            CurrentSubscriptionDetails = _storeService.SubscriptionDetails
                .Select(x =>
                {
                    // FreeLifetime is checked before the state switch, so that type always shows
                    // the join text whatever its SubscriptionState is.
                    if (x.SubcriptionType == SubscriptionType.FreeLifetime)
                    {
                        return $"Join SolroTor Premium today to support further development and unlock all functionality.";
                    }

                    switch (x.SubscriptionState)
                    {
                        case Accounts.SubscriptionState.Active:
                            return $"Your subscription renews on {x.ExpiryDate.Date.ToUserDate()}";
                        case Accounts.SubscriptionState.PendingAcknowledgment:
                            return $"There was a problem communicating with the store.";
                        case Accounts.SubscriptionState.PendingServerVerification:
                            return $"There was a problem validating the subscription with the server.";
                        case Accounts.SubscriptionState.Cancelled:
                            return $"Your subscription has been cancelled.";
                        case Accounts.SubscriptionState.Expired:
                            return $"Your subscription expired on {x.ExpiryDate.Date.ToUserDate()}";
                        case Accounts.SubscriptionState.InGracePeriod:
                            return $"Your subscription is in grace period. Please check your methods of payment.";
                        case Accounts.SubscriptionState.Trial:
                            return $"Your trial is ending on {x.ExpiryDate.Date.ToUserDate()}";
                        default:
                            return $"Join SolroTor Premium today to support further development and unlock all functionality.";
                    }
                })
                .ToReadOnlyReactiveProperty();

            // Formats the full ExpiryDate, while CurrentSubscriptionDetails formats only its Date
            // part.
            RenewalDate = _storeService.SubscriptionDetails
                .Select(x => $"{x.ExpiryDate.ToUserDate()}")
                .ToReadOnlyReactiveProperty();

            // Checked in order: an active monthly plan, then an active yearly plan, then whether
            // prices are loaded. For example, an active yearly subscriber sees "Switch to monthly
            // plan" even before prices load, while a cancelled monthly subscriber with prices
            // loaded sees "Subscribe Monthly (price)". The price field is read each time the
            // selector runs, not captured when the property is built.
            BuyMonthlyText = GotSubscriptionData.CombineLatest(_storeService.SubscriptionDetails, (gotSubscriptionData, subscriptionDetails)
                => subscriptionDetails.SubcriptionType == SubscriptionType.PremiumMonthly && subscriptionDetails.SubscriptionState == Accounts.SubscriptionState.Active ? "On monthly plan"
                    : subscriptionDetails.SubcriptionType == SubscriptionType.PremiumYearly && subscriptionDetails.SubscriptionState == Accounts.SubscriptionState.Active ? "Switch to monthly plan"
                        : !gotSubscriptionData ? "Subscribe Monthly" :
                    $"Subscribe Monthly ({_monthlyPrice})")
                .ToReadOnlyReactiveProperty();
            // A plan can be bought unless it is the current plan in the Active state. For example,
            // an active yearly subscriber can still press monthly, which becomes a switch.
            BuyMonthlyEnabled = GotSubscriptionData.CombineLatest(_storeService.SubscriptionDetails, (gotSubscriptionData, details) => gotSubscriptionData &&
                                                                                                                 (details.SubcriptionType != SubscriptionType.PremiumMonthly ||
                                                                                                                  details.SubscriptionState != Accounts.SubscriptionState.Active))
                                              .ToReadOnlyReactiveProperty();

            // Mirrors BuyMonthlyText with the plans swapped, so exactly one button reads "On …
            // plan" while Active.
            BuyYearlyText = GotSubscriptionData.CombineLatest(_storeService.SubscriptionDetails, (gotSubscriptionData, subscriptionDetails)
                => subscriptionDetails.SubcriptionType == SubscriptionType.PremiumYearly && subscriptionDetails.SubscriptionState == Accounts.SubscriptionState.Active ? "On yearly plan" 
                    : subscriptionDetails.SubcriptionType == SubscriptionType.PremiumMonthly && subscriptionDetails.SubscriptionState == Accounts.SubscriptionState.Active ? "Switch to yearly plan"
                : !gotSubscriptionData ? "Subscribe Yearly" :
                    $"Subscribe Yearly ({_yearlyPrice})")
                .ToReadOnlyReactiveProperty();
            // Same rule as BuyMonthlyEnabled for the yearly plan, so a cancelled or expired
            // subscriber gets both buttons enabled once prices have loaded.
            BuyYearlyEnabled = GotSubscriptionData.CombineLatest(_storeService.SubscriptionDetails, (gotSubscriptionData, details) => gotSubscriptionData && (details.SubcriptionType != SubscriptionType.PremiumYearly || details.SubscriptionState != Accounts.SubscriptionState.Active))
                .ToReadOnlyReactiveProperty();

            // Example: a non-subscriber with prices loaded and no store call running gives true;
            // starting a purchase sets IsProcessing and turns it false until the call returns.
            CanBuyOrRestorePurchases = GotSubscriptionData.CombineLatest(_storeService.IsPremiumSubscription, IsProcessing,
                                                                            (gotSubscriptionData, isSubscriber, isProcessing) => !isSubscriber && gotSubscriptionData && !isProcessing)
                                        .ToReadOnlyReactiveProperty();

            // The restore option is shown to anyone without premium, even while prices are still
            // loading.
            ShowRestorePurchases = _storeService.IsPremiumSubscription
                                                .Select(x => !x)
                                                .ToReadOnlyReactiveProperty();

            // Exposes the service's property object itself rather than a derived copy, so it
            // always matches the service's value.
            HasPremium = _storeService.IsPremiumSubscription;

            // Premium takes priority: a premium user sees the thanks text even when arriving from
            // a locked feature, a non-premium user from a locked feature sees the premium notice,
            // and everyone else gets an empty string.
            NavigatedFromLockedFeatureText = _storeService.IsPremiumSubscription
                .CombineLatest(NavigatedFromLockedFeature)
                .Select(x => x.Item1 ? "Thank you for your support!" : x.Item2 ? "This is a premium feature" : "")
                .ToReadOnlyReactiveProperty();

            // The filter passes only when the current value is true and the previous one false,
            // that is when the user becomes premium, and then asks the market data service to
            // refresh all prices with true.
            _storeService.IsPremiumSubscription.PairWithPrevious().Where(x => x.Current && !x.Previous)
                .Subscribe(x =>
                {
                    _marketDataService.RefreshAllPrices(true);
                });
        }

        /// <summary>
        /// Reads the store's products, maps each product id to a subscription type and keeps the
        /// localized prices of the monthly and yearly ones; products of any other type are skipped.
        /// </summary>
        private async Task Initialize()
        {
            try
            {
                var products = await _storeService.GetProductInfo();
                foreach (var product in products)
                {
                    var subscriptionType = _storeService.SubscriptionTypeForProductId(product.ProductId);
                    if (subscriptionType == SubscriptionType.PremiumMonthly)
                    {
                        _monthlyPrice = product.LocalizedPrice;
                    }
                    else if (subscriptionType == SubscriptionType.PremiumYearly)
                    {
                        _yearlyPrice = product.LocalizedPrice;
                    }
                }

                // Set after both price fields are stored, because this change re-runs the text
                // selectors, which read the price fields at that moment.
                GotSubscriptionData.Value = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the configured terms URL in the platform's preferred browser mode; exceptions from
        /// the browser call are caught here.
        /// </summary>
        private async void OpenTermsOfService()
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(Config.TermsOfServiceUrl, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as OpenTermsOfService, but for the privacy policy URL.
        /// </summary>
        private async void OpenPrivacyPolicy()
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(Config.PrivacyPolicyUrl, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Skips the store call when the user already has premium; otherwise it wraps the call in
        /// IsProcessing, which disables the restore command until the call returns.
        /// </summary>
        async Task RestorePurchases()
        {
            if (!_storeService.IsPremiumSubscription.Value)
            {
                IsProcessing.Value = true;
                await _storeService.RestorePurchases();
                IsProcessing.Value = false;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Only the presence of the "fromFeature" key matters and its value is ignored; a later
            // navigation without the key clears the banner.
            NavigatedFromLockedFeature.Value = parameters.ContainsKey("fromFeature");
        }


        /// <summary>
        /// When the store cannot switch plans and the user is a premium yearly subscriber, an alert
        /// on AccountView explains the manual route and no purchase is made. In every other case,
        /// including stores that support switching, it buys "premium_monthly". The alert path needs
        /// AccountView to have been assigned.
        /// </summary>
        async void PurchaseMonthly()
        {
            if (!_storeService.SupportsSubscriptionSwitching)
            {
                if (_storeService.IsPremiumSubscription.Value &&
                    _storeService.SubscriptionDetails.Value.SubcriptionType == SubscriptionType.PremiumYearly)
                {
                    await AccountView.DisplayAlert("Switching to yearly not supported",
                        $"We can't switch your subscription to yearly automatically. To switch to yearly you need to cancel your current subscription on the {_storeService.StoreName}, then subscribe again on yearly after it expires.",
                        "OK");
                    return;
                }
            }
            
            PurchaseId("premium_monthly");
        }

        /// <summary>
        /// Mirror of PurchaseMonthly: it blocks only a premium monthly subscriber on a store
        /// without switching, and otherwise buys "premium_yearly".
        /// </summary>
        async void PurchaseYearly()
        {
            if (!_storeService.SupportsSubscriptionSwitching)
            {
                if (_storeService.IsPremiumSubscription.Value &&
                    _storeService.SubscriptionDetails.Value.SubcriptionType == SubscriptionType.PremiumMonthly)
                {
                    await AccountView.DisplayAlert("Switching to monthly not supported",
                        $"We can't switch your subscription to monthly automatically. To switch to monthly you need to cancel your current subscription on the {_storeService.StoreName}, then subscribe again on monthly after it expires.",
                        "OK");
                    return;
                }
            }

            PurchaseId("premium_yearly");
        }

        /// <summary>
        /// Page used only to show the switching alerts from the purchase handlers; it is assigned
        /// from outside this class.
        /// </summary>
        public ContentPage AccountView { get; set; }

        /// <summary>
        /// Raises IsProcessing for the length of TryMakePurchase, so CanBuyOrRestorePurchases goes
        /// false. The purchase buttons follow BuyMonthlyEnabled and BuyYearlyEnabled, which do not
        /// look at IsProcessing.
        /// </summary>
        private async Task PurchaseId(string productId)
        {
            IsProcessing.Value = true;
            await _storeService.TryMakePurchase(productId);
            IsProcessing.Value = false;
        }
    }
}
