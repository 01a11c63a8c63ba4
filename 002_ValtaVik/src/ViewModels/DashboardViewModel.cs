/*
 * Drives the main dashboard screen: the portfolio list, the total net worth and its date, a
 * profit-and-loss figure for a chosen period, the rating and feedback prompt, the premium prompt
 * and the mail icon. Most displayed values are reactive properties built in the constructor from
 * repository, store, rating and message streams, so the view updates as those sources emit. Chart
 * visibility, the selected comparison period and whether it is enabled are written back to the
 * settings model whenever they change. The PnL text is recomputed when the history, the latest
 * valuation, the period or the currency changes. Because updates can overlap, only the newest one
 * is applied, on the main thread.
 */
namespace ValtaVik.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Models;
    using Models.HistoricalData;
    using Models.Settings;
    using Navigation;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Navigation;
    using Prism.Services;
    using Reactive.Bindings;
    using Reactive.Bindings.Extensions;
    using Services.Logging;
    using Services.MarketDataService;
    using Services.Rating;
    using Services.Session;
    using Services.Store;
    using SolroTor.Shared.Extensions;
    using ValtaVik.Events;
    using Utilities;
    using Utilities.StaticData;
    using Utilities.Extensions.ReactiveProperty;
    using ViewModels.Dashboard;
    using Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using BaseViewModel = ViewModels.Base.BaseViewModel;
    using Managers.Abstract;

    public class DashboardViewModel : BaseViewModel, INavigationAware
    {
        private static readonly ILog Log = new Log<DashboardViewModel>();
        /// <summary>
        /// Starts true so the rating control can appear once the rating service agrees. It is only
        /// changed in memory, after a rating is submitted or the feedback form is submitted or
        /// closed.
        /// </summary>
        private readonly ReactiveProperty<bool> _showingRatingPopup = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Set in memory by ClosePremiumNag. This code does not save it to settings.
        /// </summary>
        private readonly ReactiveProperty<bool> _hidePremiumNag = new ReactiveProperty<bool>(false);
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly INavigationService _navitationService;
        private readonly NavigationHelper _navigationHelper;
        private readonly SettingsModel _settingsModel;
        private readonly IMarketDataService _marketDataService;
        private readonly ISessionService _sessionService;
        private readonly IStoreService _storeService;
        private readonly IRatingsService _ratingService;
        private readonly IAnnouncementService _announcementService;
        private readonly IPopupManager _popupManager;
        private readonly ImageSource _mailOpenImageSource = ImageSource.FromFile("MailOpenToolbar.png");
        private readonly ImageSource _mailClosedImageSource = ImageSource.FromFile("MailClosedToolbar.png");
        /// <summary>
        /// Incremented by every UpdatePnL call. A queued main-thread update compares its own id
        /// against this and gives up if a newer call has started.
        /// </summary>
        private int _priceComparisonUpdateId = 0;

        public static DashboardViewModel Instance { get; }

        public DashboardViewModel(IPortfolioRepository portfolioRepository,
            IEventAggregator eventAggregator,
            INavigationService navitationService,
            NavigationHelper navigationHelper,
            SettingsModel settingsModel,
            IMarketDataService marketDataService,
            ISessionService sessionService,
            IStoreService storeService,
            IRatingsService ratingService,
            IAnnouncementService announcementService,
            IMessageService messageService,
            IPopupManager popupManager)
            : base(navitationService, navigationHelper, Log)
        {
            var stopwatch = Stopwatch.StartNew();
            _storeService = storeService;
            _ratingService = ratingService;
            _announcementService = announcementService;
            _popupManager = popupManager;
            _portfolioRepository = portfolioRepository;
            _navitationService = navitationService;
            _navigationHelper = navigationHelper;
            _settingsModel = settingsModel;
            _marketDataService = marketDataService;
            _sessionService = sessionService;
            // Must be assigned before InitializePriceComparisons runs, because that method
            // subscribes to HistoricalData.HistoricalData.
            HistoricalData = _portfolioRepository.NetWorthHistoricalData;

            ShowChart = new ReactiveProperty<bool>(!_settingsModel.DashboardHideChart);
            // The stored setting means "hide", so the visible flag is its inverse. The
            // subscription also writes the current value back straight away, since
            // ReactiveProperty replays its latest value to new subscribers by default.
            ShowChart.Subscribe(x =>
            {
                _settingsModel.DashboardHideChart = !x;
            });
            // Both properties must exist before InitializePriceComparisons, which assigns their
            // saved values and subscribes to them.
            EnablePriceComparison = new ReactiveProperty<bool>();
            SelectedPriceComparison = new ReactiveProperty<PricesComparisonTypeViewModel>();
            InitializePriceComparisons();

            Portfolios = new ObservableCollection<PortfolioItemViewModel>(portfolioRepository.GetPortfolios().Select(x => new PortfolioItemViewModel(x, this)));

            eventAggregator.GetEvent<PortfolioModificationEvent>().Subscribe(OnPortfolioModified);

            PortfolioTapCommand = new ReactiveCommand<object>();
            PortfolioTapCommand.Subscribe(obj => OnPortfolioTapped(obj as Syncfusion.ListView.XForms.ItemTappedEventArgs));

            AddPortfolioCommand = new ReactiveCommand();
            AddPortfolioCommand.Subscribe(CreatePortfolio);

            PullToRefreshCommand = new DelegateCommand(PullToRefresh);

            IsRefreshing = new ReactiveProperty<bool>(false, ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            OpenSettingsCommand = new DelegateCommand(OpenSettings);
            OpenAnnouncementsAndSupportCommand = new DelegateCommand(OpenAnnouncementsPage);

            // StartWith gives the property a value at construction. Otherwise it would stay unset
            // until the collection first changes.
            ShowNoPortfoliosHelp = Portfolios.CollectionChangedAsObservable().Select(x => !Portfolios.Any()).StartWith(!Portfolios.Any()).ToReadOnlyReactiveProperty();

            Feedback = new ReactiveProperty<string>();
            OpenSubscriptionPageCommand = new DelegateCommand(OpenSubscriptionPage);
            // The command's enabled state reads CanSubmitRating when it is queried.
            // CanSubmitRating is assigned a few lines later, and its subscription re-raises
            // CanExecuteChanged whenever a rating of zero becomes positive or back again.
            SubmitRatingCommand = new DelegateCommand(OnSubmitRating, () => CanSubmitRating.Value);
            CloseFeedbackFormCommand = new DelegateCommand(OnSubmitFeedbackForm);
            SubmitFeedbackFormCommand = new DelegateCommand(OnSubmitFeedbackForm);
            ShowFeedbackForm = new ReactiveProperty<bool>();
            // Shown only while the rating service says it is time and this screen has not yet
            // taken a rating or feedback in this session.
            ShowRatingControl = _ratingService.ShowRating
                .CombineLatest(_showingRatingPopup, (timeToShow, localShouldShow) => timeToShow && localShouldShow)
                .ToReadOnlyReactiveProperty();

            RatingValue = new ReactiveProperty<double>();
            CanSubmitRating = RatingValue.Select(x => x > 0).ToReadOnlyReactiveProperty();
            CanSubmitRating.Subscribe(_ => SubmitRatingCommand.RaiseCanExecuteChanged());

            // The nag shows only for non-premium users who have not closed it and whose saved
            // feedback time is earlier than today. The settings part is read only when the premium
            // flag or the hide flag emits, so later changes to the saved feedback do not
            // re-evaluate it alone.
            ShowPremiumNag = _storeService.IsPremiumSubscription.CombineLatest(_hidePremiumNag, (premium, hideNag) => new { Premium = premium, HideNag = hideNag })
                .Select(x => !x.Premium && !x.HideNag && _settingsModel.Feedback != null && _settingsModel.Feedback.FeedbackTime < DateTime.Today)
                .ToReadOnlyReactiveProperty();

            // Shows an empty string when there is no valuation yet, or when currency formatting
            // returns null.
            TotalValuationText = _portfolioRepository.NetWorthHistoricalData.LatestValuation.Select(val =>
            {
                Log.Debug($"Got latest valuation tick {val?.Amount}", ".ctor");
                if (val == null) return "";
                return Currencies.ToUserPresentationText(val.Amount, val.Currency) ?? "";
            }).ToReadOnlyReactiveProperty();

            // A missing valuation or one with the default date shows nothing, rather than a
            // placeholder date.
            AsOfString = _portfolioRepository.NetWorthHistoricalData.LatestValuation.Select(valuation =>
                    valuation == null || valuation.Date == default(DateTime) ? "" : valuation.Date.ToUserDateOrTime())
                .ToReadOnlyReactiveProperty();

            // The closed-envelope image is used when either count of unread announcements or
            // unread messages is above zero. Otherwise the open one is used.
            MailIcon = _announcementService.UnreadAnnouncements.CombineLatest(messageService.UnreadMessages, (unreadAnnouncements, unreadMessages) => unreadAnnouncements > 0 || unreadMessages > 0)
                .Select(x => x ? _mailClosedImageSource : _mailOpenImageSource).ToThreadSafeReadOnlyReactiveProperty();

            ClosePremiumNagCommand = new DelegateCommand(ClosePremiumNag);

            stopwatch.Stop();
            Log.Info($"Created {nameof(DashboardViewModel)} in {stopwatch.ElapsedMilliseconds}ms", ".ctor");
        }

        public Views.Dashboard View { get; set; }

        public IReadOnlyReactiveProperty<ImageSource> MailIcon { get; }

        public ReadOnlyReactiveProperty<bool> ShowPremiumNag { get; }

        public ObservableCollection<PortfolioItemViewModel> Portfolios { get; }

        public ReadOnlyReactiveProperty<bool> ShowNoPortfoliosHelp { get; }

        public INetWorthHistoricalData HistoricalData { get; }

        public ReadOnlyReactiveProperty<string> AsOfString { get; }

        public DelegateCommand OpenSubscriptionPageCommand { get; }

        public ReactiveCommand AddPortfolioCommand { get; }

        public ReactiveCommand<object> PortfolioTapCommand { get; }

        public DelegateCommand PullToRefreshCommand { get; }

        public DelegateCommand OpenAnnouncementsAndSupportCommand { get; }

        public ReadOnlyReactiveProperty<string> TotalValuationText { get; }

        public ReactiveProperty<bool> IsRefreshing { get; }

        public DelegateCommand OpenSettingsCommand { get; }

        /// <summary>
        /// Keeps the list in step with repository events. Created adds a new row at the end.
        /// Deleted removes the first row whose model matches by ==, and does nothing if there is
        /// none. Any other change type is ignored.
        /// </summary>
        private void OnPortfolioModified(ModelModification<PortfolioModel> modelModification)
        {
            switch (modelModification.ChangeType)
            {
                case CollectionModificationType.Created:
                    var item = new PortfolioItemViewModel(modelModification.Model, this);
                    Portfolios.Add(item);
                    break;

                case CollectionModificationType.Deleted:
                    var itemToDelete = Portfolios.FirstOrDefault(x => x.PortfolioModel == modelModification.Model);
                    if (itemToDelete != null)
                        Portfolios.Remove(itemToDelete);
                    break;
            }
        }

        /// <summary>
        /// Taps on anything other than a portfolio row are ignored. The navigation task is started
        /// but not awaited.
        /// </summary>
        private void OnPortfolioTapped(Syncfusion.ListView.XForms.ItemTappedEventArgs args)
        {
            if (args.ItemData is PortfolioItemViewModel viewModel)
            {
                _navitationService.NavigateAsync(_navigationHelper.GetPortfolioUri(viewModel.PortfolioModel.PortfolioId));
            }
        }

        /// <summary>
        /// With no portfolios, the user is sent straight to portfolio creation, since an asset
        /// needs a portfolio to go into. Otherwise an action sheet offers a new portfolio or a new
        /// asset. Cancel or dismissal matches neither choice and does nothing.
        /// </summary>
        private async void CreatePortfolio()
        {
            var portfolios = _portfolioRepository.GetPortfolios().ToList();

            if (portfolios.Count == 0)
            {
                await _navitationService.NavigateAsync(_navigationHelper.GetNewPortfolioUri());
                return;
            }

            const string addPortfolio = "Create new Portfolio";
            const string addAsset = "Create new Asset";
            const string cancel = "Cancel";

            var actionResult = await View.DisplayActionSheet(null, cancel, null, addPortfolio, addAsset);

            if (actionResult == addPortfolio)
            {
                await _navitationService.NavigateAsync(_navigationHelper.GetNewPortfolioUri());
            }
            if (actionResult == addAsset)
            {
                // The chosen portfolio is found by its display name. Cancel or dismissal finds no
                // match and returns. If two portfolios share a name, the first one in the list is
                // used.
                actionResult = await View.DisplayActionSheet("Choose portfolio", cancel, null, portfolios.Select(x => x.SimpleName).ToArray());
                var selected = portfolios.FirstOrDefault(x => x.SimpleName == actionResult);
                if (selected == null) return;

                var newAssetUri = _navigationHelper.GetNewAssetUri(selected.PortfolioId);
                await _navitationService.NavigateAsync(newAssetUri);
            }
        }

        private async void OpenAnnouncementsPage()
        {
            await _navitationService.NavigateAsync(_navigationHelper.GetAnnouncementsAndSupportUrl());
        }

        /// <summary>
        /// Forces a refresh of every price and keeps the spinner up an extra 300 ms. Failures are
        /// only logged. The finally block always clears IsRefreshing, so the spinner cannot stay on
        /// after an error.
        /// </summary>
        private async void PullToRefresh()
        {
            _sessionService.TrackEvent("Dashboard - Pull to refresh");
            var sw = Stopwatch.StartNew();
            IsRefreshing.Value = true;
            try
            {
                await _marketDataService.RefreshAllPrices(force: true);
                await Task.Delay(300);
            }
            catch (Exception e)
            {
                Log.Error("Exception when refreshing all prices " + e.Message, e, nameof(PullToRefresh));
            }
            finally
            {
                sw.Stop();
                Log.Info($"Finished refreshing all prices after {sw.ElapsedMilliseconds}ms", nameof(PullToRefresh));
                IsRefreshing.Value = false;
            }
        }

        private async void OpenSubscriptionPage()
        {
            _sessionService.TrackEvent("Click on nag screen");
            // The argument passed to GetAccountUri is false here.
            await _navitationService.NavigateAsync(_navigationHelper.GetAccountUri(false));
        }

        private async void OpenSettings()
        {
            _sessionService.TrackEvent("Open dashboard settings");
            await _popupManager.OpenDashboardSettings(this);
        }

        public IReadOnlyReactiveProperty<bool> ShowRatingControl { get; }

        public ReactiveProperty<double> RatingValue { get; }

        public ReactiveProperty<bool> ShowFeedbackForm { get; }

        public DelegateCommand ClosePremiumNagCommand { get; }

        public DelegateCommand CloseFeedbackFormCommand { get; }

        public DelegateCommand SubmitFeedbackFormCommand { get; }

        public DelegateCommand SubmitRatingCommand { get; }

        public ReadOnlyReactiveProperty<bool> CanSubmitRating { get; }

        public ReactiveProperty<string> Feedback { get; }

        public void ClosePremiumNag()
        {
            _sessionService.TrackEvent("Close premium nag");
            _hidePremiumNag.Value = true;
        }

        /// <summary>
        /// Saves the rating, then branches on its whole-number part. For example, 3.7 becomes 3, so
        /// the feedback form opens, while 4.2 becomes 4 and asks for a store review instead. Either
        /// way the rating control is hidden for this session.
        /// </summary>
        public async void OnSubmitRating()
        {
            _settingsModel.Feedback = new FeedbackDetails
            {
                FeedbackGiven = (int)RatingValue.Value,
                FeedbackTime = DateTime.UtcNow
            };
            _settingsModel.Save();
            _showingRatingPopup.Value = false;
            if (_settingsModel.Feedback.FeedbackGiven >= 4)
            {
                // High ratings are sent immediately and followed by the platform review request.
                // Lower ratings are tracked normally and lead to the feedback form.
                _sessionService.TrackEvent("Rating", RatingValue.Value.ToString(), sendImmediately: true);
                await _ratingService.RequestReview();
            }
            else
            {
                _sessionService.TrackEvent("Rating", RatingValue.Value.ToString());
                ShowFeedbackForm.Value = true;
            }
        }

        /// <summary>
        /// Used for both closing and submitting the form, so closing also tracks and stores
        /// whatever text was typed. It relies on OnSubmitRating having already set
        /// _settingsModel.Feedback.
        /// </summary>
        private void OnSubmitFeedbackForm()
        {
            _sessionService.TrackEvent("Feedback", Feedback.Value, sendImmediately: true);
            _settingsModel.Feedback.FeedbackComment = Feedback.Value;
            ShowFeedbackForm.Value = false;
            _showingRatingPopup.Value = false;
        }

        public IReadOnlyList<PricesComparisonTypeViewModel> AvailablePriceComparisons { get; private set; }

        public ReactiveProperty<PricesComparisonTypeViewModel> SelectedPriceComparison { get; }

        public ReactiveProperty<bool> ShowChart { get; set; }

        public ReactiveProperty<bool> EnablePriceComparison { get; set; }

        /// <summary>
        /// Builds the nine selectable periods. Only Today is created with false as its third
        /// argument, and it is the first entry, which the code below falls back to.
        /// </summary>
        private void InitializePriceComparisons()
        {
            AvailablePriceComparisons = new List<PricesComparisonTypeViewModel>
            {
                new PricesComparisonTypeViewModel(PricesComparisonType.Today, "Today", false, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.StartOfWeek, "Start of week", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.StartOfMonth, "Start of month", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.StartOfYear, "Start of year", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.Last30Days, "Last 30 days", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.Last90Days, "Last 90 days", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.Last180Days, "Last 180 days", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.Last365Days, "Last 365 days", true, _storeService),
                new PricesComparisonTypeViewModel(PricesComparisonType.Lifetime, "Lifetime", true, _storeService),
            };
            try
            {
                // A saved type that does not parse falls back to Lifetime. A value that parses but
                // has no entry, or any exception here, leaves the selection null, and the next
                // step then picks the first entry.
                EnablePriceComparison.Value = _settingsModel.DashboardEnablePriceComparison;
                if (Enum.TryParse<PricesComparisonType>(_settingsModel.DashboardPnlComparisonType, out var comparisonType)) SelectedPriceComparison.Value = AvailablePriceComparisons.FirstOrDefault(x => x.ComparisonType == comparisonType);
                else SelectedPriceComparison.Value = AvailablePriceComparisons.FirstOrDefault(x => x.ComparisonType == PricesComparisonType.Lifetime);
            }
            catch (Exception) { }
            // Guarantees a non-null selection before the subscriptions below. Their handlers read
            // x.IsPremium and x.IsLocked without null checks.
            if (SelectedPriceComparison.Value == null) SelectedPriceComparison.Value = AvailablePriceComparisons.First();
            SelectedPriceComparison.Subscribe(x =>
            {
                // Choosing a premium comparison without a subscription resets the choice to the
                // first free entry. That nested set runs this handler again and saves the free
                // type, so the premium type it was given is not saved.
                if (!_storeService.IsPremiumSubscription.Value && x.IsPremium) { SelectedPriceComparison.Value = AvailablePriceComparisons.FirstOrDefault(b => !b.IsPremium); return; }
                // Stored as the enum name, such as "StartOfMonth", which is the form Enum.TryParse
                // reads back on the next start.
                _settingsModel.DashboardPnlComparisonType = x.ComparisonType.ToString();
            });
            // Replays the current value at once, so the loaded setting is written back unchanged
            // on construction.
            EnablePriceComparison.Subscribe(x => _settingsModel.DashboardEnablePriceComparison = x);

            // The PnL is recomputed whenever the history, the latest valuation, the selected
            // period or the currency changes. CombineLatest waits until each source has produced a
            // value. A locked period, which the handler above has already reset, is skipped.
            HistoricalData.HistoricalData.CombineLatest(
                _portfolioRepository.NetWorthHistoricalData.LatestValuation,
                SelectedPriceComparison.Where(x => !x.IsLocked),
                _settingsModel.Currency,
                (historicalData, latestValuation, comparison, currency) => new {
                    HistoricalData = historicalData,
                    Sum = latestValuation?.Amount,
                    Comparison = comparison.ComparisonType,
                    Currency = currency
                })
                .Subscribe(x =>
                {
                    UpdatePnL(x.HistoricalData, x.Sum, x.Comparison, x.Currency);
                });
        }

        /// <summary>
        /// Takes the id before the null checks, so even a call that returns early stops any older
        /// update still queued. When the helper finds a comparison PnL and date, the display
        /// properties are set on the main thread.
        /// </summary>
        public void UpdatePnL(IReadOnlyList<AssetValuation> assetValuation, double? sum, PricesComparisonType comparisonType, string currency)
        {
            var updateId = Interlocked.Increment(ref _priceComparisonUpdateId);
            if (assetValuation == null || !sum.HasValue) return;
            if (PriceComparisonHelpers.TryGetComparisonPnl(assetValuation, comparisonType, sum.Value, out var pnl, out var date))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Compared on the main thread against the shared counter. Only the most recent
                    // call's result reaches the properties.
                    if (_priceComparisonUpdateId != updateId) return;//A newer update will be updating the values
                    
                    // Rolling periods such as Last30Days and Lifetime show the comparison date as
                    // a short date. The four calendar periods below replace it with fixed wording.
                    var sinceText = $"Since {date.ToString("d")}";
                    switch (comparisonType)
                    {
                        case PricesComparisonType.Today: sinceText = "Today"; break;
                        case PricesComparisonType.StartOfWeek: sinceText = "This week"; break;
                        case PricesComparisonType.StartOfMonth: sinceText = "This month"; break;
                        case PricesComparisonType.StartOfYear: sinceText = "This year"; break;
                    }

                    // Negative values get their minus sign from number formatting, so only
                    // positives need an explicit plus.
                    var plusMinus = pnl > 0 ? "+" : "";
                    // The value at the comparison date is the current sum minus the change. For
                    // example, sum 1100 and pnl 100 give 1000 and "+10.00%", while sum 950 and pnl
                    // -50 give 1000 and "-5.00%". When that value is zero, no percentage is shown,
                    // which avoids dividing by zero.
                    var preComparisonValue = sum.Value - pnl;
                    this.PnL1DisplayPercent = preComparisonValue != 0 ? plusMinus + ((pnl / preComparisonValue) * 100).ToString("F2") + "%" : "";
                    this.PnL1Display = plusMinus + Currencies.ToUserPresentationText(pnl, currency);
                    this.PnL1Value = pnl;
                    this.PnL1Description = sinceText;
                });
            }
        }

        /// <summary>
        /// These four backing fields use SetProperty, which raises a change notification only when
        /// the new value differs from the old one.
        /// </summary>
        private double _pnl1Value;
        public double PnL1Value
        {
            get { return _pnl1Value; }
            set { SetProperty(ref _pnl1Value, value); }
        }

        private string _pnl1Display;
        public string PnL1Display
        {
            get { return _pnl1Display; }
            set { SetProperty(ref _pnl1Display, value); }
        }

        private string _pnl1DisplayPercent;
        public string PnL1DisplayPercent
        {
            get { return _pnl1DisplayPercent; }
            set { SetProperty(ref _pnl1DisplayPercent, value); }
        }

        private string _pnl1Description;
        public string PnL1Description
        {
            get { return _pnl1Description; }
            set { SetProperty(ref _pnl1Description, value); }
        }
    }
}
