/*
 * Holds one portfolio's editable fields and its asset list, and derives the portfolio's total
 * value from its assets. Each asset's value stream is subscribed, so any change re-sums
 * ValuationSum. That sum is combined with the exchange rate from the portfolio currency to the
 * settings currency, and with the exclude flag, into ValuationInHomeCurrency. Assets are added and
 * removed through AssetModificationEvent, filtered by PortfolioId. Save and Delete write to the
 * portfolio database and publish PortfolioModificationEvent for listeners such as the repository.
 * A stored portfolio loads its assets once in InitializeAsync; a new one skips that load.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Reactive.Bindings;
using ValtaVik.Database.Portfolio;
using ValtaVik.Events;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Utilities.Extensions.ReactiveProperty;

namespace ValtaVik.Models
{
    /// <summary>
    /// The debugger line shows the id, the name, the summed valuation and the currency, reading
    /// through each reactive property's Value.
    /// </summary>
    [DebuggerDisplay("{" + nameof(PortfolioId) + "} - {" + nameof(Name) + ".Value" + "} - {" + nameof(ValuationSum) + ".Value" + ".Value" + "} {" + nameof(Currency) + ".Value" + "}")]
    public class PortfolioModel
    {
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly IMarketDataService _marketDataService;
        private readonly ISettings _settings;
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Builds every reactive property and the home-currency pipeline, leaving PortfolioId at 0
        /// and Currency null; a stored portfolio is filled in by the second constructor. isNew
        /// decides whether InitializeAsync loads assets and whether Save publishes Created or
        /// Modified.
        /// </summary>
        internal PortfolioModel(IPortfolioDatabase portfolioDatabase,
            IEventAggregator eventAggregator,
            IPortfolioRepository portfolioRepository, 
            IMarketDataService marketDataService,
            ISettings settings,
            ISessionService sessionService,
            bool isNew,
            int index,
            bool hideFromTotal,
            ShowNameOrTickers showNameOrTickers)
        {
            _portfolioRepository = portfolioRepository;
            _marketDataService = marketDataService;
            _settings = settings;
            _sessionService = sessionService;
            _portfolioDatabase = portfolioDatabase;
            _eventAggregator = eventAggregator;
            _isNew = isNew;
            HistoricalData = new PortfolioChartHistoricalData(this);

            Name = new ReactiveProperty<string>();
            _valuationSubscriptions = new ConcurrentDictionary<AssetModel, IDisposable>();
            _historicalDataSubscriptions = new ConcurrentDictionary<AssetModel, IDisposable>();

            // _assets is the writable list that the handlers below replace wholesale, while Assets
            // is the read-only view handed out to callers.
            _assets = new ReactiveProperty<IReadOnlyList<AssetModel>>(new List<AssetModel>());
            Assets = _assets.ToThreadSafeReadOnlyReactiveProperty(_assets.Value.OrderBy(x => x.Index).ToList(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            Index = new ReactiveProperty<int>(index);
            ExcludeFromTotal = new ReactiveProperty<bool>(hideFromTotal);
            ShowNameOrTickers = new ReactiveProperty<ShowNameOrTickers>(showNameOrTickers, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // Currency and ValuationSum start as null, and DistinctUntilChanged keeps an equal new
            // sum or code from re-triggering the exchange-rate pipeline.
            Currency = new ReactiveProperty<string>(default(string), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            ValuationSum = new ReactiveProperty<double?>(default(double?), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            // Get all exchange rates
            var conversionRate = Observable.CombineLatest(
                    settings.Currency, 
                    Currency.Where(x => !string.IsNullOrEmpty(x)),
                    (homeCurrency, portfolioCurrency) => 
                            marketDataService.GetExchangeRate(portfolioCurrency, homeCurrency))
                    .Switch();

            // conversionRate emits nothing until settings.Currency has emitted and Currency holds
            // a non-empty code. On every change of either one, Switch drops the previous rate
            // stream and follows the new GetExchangeRate stream. CombineLatest also needs a value
            // from all three sources before its first result, so ValuationInHomeCurrency keeps its
            // null start value until then.
            ValuationInHomeCurrency = Observable
                .CombineLatest(conversionRate, ValuationSum, ExcludeFromTotal, (exchangeRate, valuationSum, excludeFromTotal) =>
                {
                    // An excluded portfolio yields 0.0 even when its sum or rate is missing, so it
                    // never reports an unknown value.
                    if (excludeFromTotal)
                        return 0.0;
                    if (!valuationSum.HasValue || exchangeRate == null)
                        return default(double?);

                    // Example: a sum of 1000 in the portfolio currency with a rate Price of 1.1
                    // gives 1100 in the settings currency.
                    return valuationSum.Value * exchangeRate.Price;
                })
                .ToThreadSafeReadOnlyReactiveProperty(default(double?));

            ValuationInHomeCurrency.Subscribe(x => { });

            // Every asset event raised anywhere reaches this model; the handler drops events that
            // belong to other portfolios.
            eventAggregator.GetEvent<AssetModificationEvent>().Subscribe(OnAssetModificationEvent);
        }

        /// <summary>
        /// Rebuilds a stored portfolio: it passes isNew as false to the base constructor, then sets
        /// the id, name, description and currency. Setting Currency here is what starts the
        /// exchange-rate pipeline.
        /// </summary>
        internal PortfolioModel(IPortfolioDatabase portfolioDatabase,
            IEventAggregator eventAggregator,
            IPortfolioRepository portfolioRepository,
            IMarketDataService marketDataService,
            ISettings settingsModel,
            ISessionService sessionService,
            int portfolioId,
            string name,
            string description,
            string currency,
            int index,
            bool hideFromTotal,
            ShowNameOrTickers showNameOrTickers)
            : this(portfolioDatabase, eventAggregator, portfolioRepository, marketDataService, settingsModel, sessionService, false, index, hideFromTotal, showNameOrTickers)
        {
            PortfolioId = portfolioId;
            Name.Value = name;
            Description = description;
            Currency.Value = currency;
        }

        public PortfolioChartHistoricalData HistoricalData { get; }

        public int PortfolioId { get; private set; }

        public ReactiveProperty<bool> ExcludeFromTotal { get; }

        public ReactiveProperty<ShowNameOrTickers> ShowNameOrTickers { get; }

        public ReactiveProperty<string> Name { get; set; }

        public string SimpleName => Name?.Value;

        public string Description { get; set; }

        public ReactiveProperty<double?> ValuationSum { get; set; }

        public IReadOnlyReactiveProperty<double?> ValuationInHomeCurrency { get; set; }

        public ReactiveProperty<string> Currency { get; set; }

        public ReactiveProperty<int> Index { get; set; }

        public IReadOnlyReactiveProperty<IReadOnlyList<AssetModel>> Assets { get; }

        public AssetModel GetAsset(int assetId)
        {
            // Returns null when no asset in the current list has that id.
            return _assets.Value.FirstOrDefault(x => x.AssetId == assetId);
        }

        public async Task InitializeAsync()
        {
            // CompareExchange claims the one-time load, so two concurrent calls cannot both load.
            // The flag is claimed before _isNew is checked, so a call made while the model is
            // still new also sets it, and every later call returns at once.
            if (Interlocked.CompareExchange(ref _initialized, 1, 0) == 1 || _isNew)
                return;

            // Wraps each stored asset row in an AssetModel that points back to this portfolio.
            var assets = (await _portfolioDatabase.GetAssetsAsync(PortfolioId))
                .Select(asset => new AssetModel(_portfolioDatabase, _eventAggregator, _marketDataService, _settings,
                    _sessionService, this, asset)).ToList();


            // The subscriptions are made before the list is published, so a refresh they trigger
            // now still sees the old list. That is why valuation and history are refreshed again
            // after the assignment.
            foreach (var asset in assets)
                SubscribeValuationChanges(asset);

            _assets.Value = assets.ToList();

            RefreshValuation();
            RefreshHistoricalData();
        }

        /// <summary>
        /// Writes the current fields as one row, then copies the entity's Id back into PortfolioId
        /// so an id set by the save becomes this model's. A row count above 0 counts as success.
        /// With fireUpdateNotifications, a successful save publishes Created while _isNew is set
        /// and Modified otherwise, and only then clears _isNew; the repository caches the model on
        /// Created. Any exception returns false.
        /// </summary>
        public async Task<bool> Save(bool fireUpdateNotifications)
        {
            try
            {
                var portfolio = new Database.Portfolio.Portfolio
                {
                    Name = Name.Value,
                    Currency = Currency.Value,
                    Description = Description,
                    Index = Index.Value,
                    Id = PortfolioId,
                    HideFromTotal = ExcludeFromTotal.Value,
                    ShowNameOrTickers = (int)ShowNameOrTickers.Value
                };

                var rowsAffected = await _portfolioDatabase.SavePortfolioAsync(portfolio);
                var success = rowsAffected > 0;
                PortfolioId = portfolio.Id;

                if (success && fireUpdateNotifications)
                {
                    var change = new ModelModification<PortfolioModel>(
                        _isNew ? CollectionModificationType.Created : CollectionModificationType.Modified, this);

                    _eventAggregator.GetEvent<PortfolioModificationEvent>().Publish(change);
                    _isNew = false;
                }

                // Runs after the save so that a portfolio which now has a row loads its assets;
                // for a portfolio already loaded it returns at once.
                await InitializeAsync();

                return success;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Deletes each asset first, skipping any asset whose delete throws, then deletes the
        /// portfolio row. Deleted is published only when that row delete affected a row, and any
        /// other exception returns false.
        /// </summary>
        public async Task<bool> Delete()
        {
            try
            {
                // The loop walks the list captured when it starts. A Deleted asset event handled
                // meanwhile replaces _assets.Value with a new list, so the list being enumerated
                // is never changed.
                foreach (var asset in _assets.Value)
                {
                    try
                    {
                        await asset.Delete();
                    }
                    catch (Exception)
                    {

                    }
                }

                var rowsAffected = await _portfolioDatabase.DeletePortfolioAsync(new Database.Portfolio.Portfolio { Id = PortfolioId });
                var success = rowsAffected > 0;

                if (success)
                    _eventAggregator.GetEvent<PortfolioModificationEvent>().Publish(new ModelModification<PortfolioModel>(CollectionModificationType.Deleted, this));

                return success;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public AssetModel CreateEmptyAsset()
        {
            // The new asset is not added to _assets; it joins the list only when a Created
            // AssetModificationEvent for it arrives.
            return new AssetModel(_portfolioDatabase, _eventAggregator, _marketDataService, _settings, _sessionService, this);
        }

        private void OnAssetModificationEvent(ModelModification<AssetModel> assetModification)
        {
            if (assetModification.Model.Portfolio.PortfolioId != PortfolioId)
                return;

            switch (assetModification.ChangeType)
            {
                case CollectionModificationType.Created:
                    // Each case assigns a new list because the property's distinct check compares
                    // lists by reference; assigning the same instance again would raise no change.
                    _assets.Value = _assets.Value.Concat(new[] { assetModification.Model }).ToList();
                    SubscribeValuationChanges(assetModification.Model);

                    RefreshValuation();
                    RefreshHistoricalData();

                    break;
                case CollectionModificationType.Deleted:
                    // Removal matches by AssetId, so an instance with the same id is removed even
                    // if it is a different object from the event's model.
                    _assets.Value = _assets.Value.Where(x => x.AssetId != assetModification.Model.AssetId).ToList();
                    UnsubscribeValuationChanges(assetModification.Model);

                    RefreshValuation();
                    RefreshHistoricalData();
                    break;
                case CollectionModificationType.Modified:
                    // Modified only re-sorts by Index; value changes reach the sum through the
                    // per-asset subscriptions, not through this case.
                    _assets.Value = _assets.Value.OrderBy(x => x.Index.Value).ToList();
                    break;
            }
        }

        /// <summary>
        /// Keeps one subscription per asset in each dictionary so both can be disposed when the
        /// asset is deleted. Any valuation change re-sums the whole portfolio, while historical
        /// data is rebuilt only when the asset's series is non-empty.
        /// </summary>
        private void SubscribeValuationChanges(AssetModel asset)
        {
            _valuationSubscriptions.TryAdd(asset, asset.ValuationInPortfolioCurrency.Subscribe(x => { RefreshValuation(); }));
            _historicalDataSubscriptions.TryAdd(asset, asset.HistoricalData.AssetValuationInPortfolioCurrency.Subscribe(x =>
            {
                if (x != null && x.Count > 0)
                    RefreshHistoricalData();
            }));
        }

        private void UnsubscribeValuationChanges(AssetModel asset)
        {
            _valuationSubscriptions.TryGetValue(asset, out var valuationSubscription);
            valuationSubscription.Dispose();

            _historicalDataSubscriptions.TryGetValue(asset, out var historicalDataSubscription);
            historicalDataSubscription.Dispose();
        }

        /// <summary>
        /// Sums every asset's value in the portfolio currency, and a single unknown value makes the
        /// whole sum null rather than a partial total. Example: values of 100 and 250 give 350,
        /// while 100 and null give null. An empty list gives 0.
        /// </summary>
        private void RefreshValuation()
        {
            if (_assets.Value == null)
                return;

            double valuationSum = 0;

            foreach (var asset in _assets.Value)
            {
                if (!asset.ValuationInPortfolioCurrency.Value.HasValue)
                {
                    ValuationSum.Value = default(double?);
                    return;
                }
                valuationSum += asset.ValuationInPortfolioCurrency.Value.Value;
            }

            ValuationSum.Value = valuationSum;
        }
        
        private void RefreshHistoricalData()
        {
            HistoricalData.Refresh();
        }

        private static readonly ILog Log = new Log<PortfolioModel>();
        private readonly IReactiveProperty<IReadOnlyList<AssetModel>> _assets;

        private readonly ConcurrentDictionary<AssetModel, IDisposable> _valuationSubscriptions;

        private readonly ConcurrentDictionary<AssetModel, IDisposable> _historicalDataSubscriptions;

        private readonly IPortfolioDatabase _portfolioDatabase;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// 0 until InitializeAsync claims it through Interlocked, and 1 from then on.
        /// </summary>
        private int _initialized;
        /// <summary>
        /// Stays true until a save that publishes notifications succeeds.
        /// </summary>
        private bool _isNew;
        private CompositeDisposable _disposable;
    }
}
