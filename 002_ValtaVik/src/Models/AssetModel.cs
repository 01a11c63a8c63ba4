/*
 * Wraps one stored portfolio asset as reactive properties and keeps derived values current: the
 * display name, the quantity from the newest loaded valuation, and the value in portfolio currency
 * from live prices and exchange rates. Recent valuations are loaded from the portfolio database
 * and reloaded whenever a ValuationModificationEvent names this asset's id. Save, Archive,
 * Unarchive, Delete and MoveToPortfolio write through the database and then publish
 * AssetModificationEvent. The base constructor must create IsManual, AutoKey and Currency before
 * InitializeReactiveProperties combines them; that method also creates Name and Description, which
 * the dto constructor fills afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Reactive.Bindings;
using Serilog.Events;
using ValtaVik.Database.Portfolio;
using ValtaVik.Events;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Utilities;
using ValtaVik.Utilities.Extensions.ReactiveProperty;

namespace ValtaVik.Models
{
    public class AssetModel
    {
        private readonly IMarketDataService _marketDataService;
        private readonly ISettings _settings;
        private readonly ISessionService _sessionService;
        private readonly IPortfolioDatabase _portfolioDatabase;
        private readonly IEventAggregator _eventAggregator;
        
        /// <summary>
        /// Number of most recent valuations that RefreshValuations asks the database for.
        /// </summary>
        private const int ValuationsLoadCount = 10;
        /// <summary>
        /// Stays null for an asset built without a dto until its first successful Save creates it.
        /// </summary>
        private AssetHistoricalData _historicalData;

        internal AssetModel(
            IPortfolioDatabase portfolioDatabase, 
            IEventAggregator eventAggregator,
            IMarketDataService marketDataService,
            ISettings settings, 
            ISessionService sessionService, 
            PortfolioModel portfolio)
        {
            _marketDataService = marketDataService;
            _settings = settings;
            _sessionService = sessionService;
            _portfolioDatabase = portfolioDatabase;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ValuationModificationEvent>().Subscribe(x =>
            {
                // AssetId is read when the event fires, so a model saved after subscribing still
                // matches events for its new id.
                if (x.Asset.AssetId == AssetId) RefreshValuations();
            });
            Portfolio = portfolio;
            _lastValuations = new ReactiveProperty<IReadOnlyList<ValuationModel>>();
            IsArchived = new ReactiveProperty<bool>();
            AutoKey = new ReactiveProperty<string>();
            Currency = new ReactiveProperty<string>(null, ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            IsManual = new ReactiveProperty<bool>();
            // Defaults to the current asset count, so a new asset goes after the existing ones:
            // with 3 assets it gets index 3.
            Index = new ReactiveProperty<int>(portfolio.Assets.Value.Count);
            
            InitializeReactiveProperties();
        }

        internal AssetModel(
            IPortfolioDatabase portfolioDatabase, 
            IEventAggregator eventAggregator,
            IMarketDataService marketDataService,
            ISettings settings,
            ISessionService sessionService,
            PortfolioModel portfolio,
            Asset dto) : this(portfolioDatabase, eventAggregator, marketDataService, settings, sessionService, portfolio)
        {
            AssetId = dto.Id;
            Name.Value = dto.Name;
            IsManual.Value = dto.IsManual;
            Currency.Value = dto.ManualValuationCurrency;
            Index.Value = dto.Index;
            ManualDesiredUpdateDays = dto.ManualDesiredUpdateDays;
            Description.Value = dto.Description;
            AutoKey.Value = dto.AutoKey;
            IsArchived.Value = dto.IsArchived;
            RefreshValuations();

            _historicalData = new AssetHistoricalData(marketDataService, settings, this);
        }

        private void InitializeReactiveProperties()
        {
            Name = new ReactiveProperty<string>();
            Description = new ReactiveProperty<string>();
            
            // Manual assets always show Name. Otherwise the code is the text after the last ':' of
            // AutoKey with "-USD" removed, so "EXCH:ABC-USD" gives "ABC". Crypto shows the code
            // only for the two crypto ticker modes, and other assets only for the two stock ticker
            // modes. When AutoKey is null, a mode that picks the code yields null.
            DisplayName =  Observable.CombineLatest(Portfolio.ShowNameOrTickers, 
                IsManual, Name, AutoKey,
                (showNamesOrTicker, isManual, name, autoKey ) =>
                {
                    if (isManual) return name;
                    var code = autoKey?.Split(':').LastOrDefault();
                    if(code?.EndsWith("-USD") == true) code = code.Replace("-USD", "");
                    // IsCrypto reads IsManual.Value and AutoKey.Value at call time, not the values
                    // passed into this lambda.
                    if (IsCrypto)
                    {
                        if(showNamesOrTicker != ShowNameOrTickers.TickersForCrypto
                           && showNamesOrTicker != ShowNameOrTickers.TickersForStocksAndCrypto)
                            return name;
                        return code;
                    }
                    switch (showNamesOrTicker)
                    {
                        case ShowNameOrTickers.TickersForStocks:
                        case ShowNameOrTickers.TickersForStocksAndCrypto:
                            return code; 
                    }
                    return name;
                }).ToThreadSafeReadOnlyReactiveProperty();

            // The empty list seeds subscribers before the first asynchronous load completes.
            LastValuations = new ReadOnlyReactiveProperty<IReadOnlyList<ValuationModel>>(_lastValuations, new List<ValuationModel>(), ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            // Takes the quantity of the first element of the loaded list, or 0 when none is
            // loaded. It can be set directly, as Archive does, but each reload of LastValuations
            // overwrites it.
            Quantity = LastValuations.Select(x => x?.FirstOrDefault()?.Quantity ?? 0).ToReactiveProperty(0d, ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            
            // Exchange rate from the asset currency to the portfolio currency
            var currencyPrice = Portfolio.Currency
                .CombineLatest(Currency.Where(x => !string.IsNullOrEmpty(x)), 
                    (toCurrency, fromCurrency) =>  _marketDataService.GetExchangeRate(fromCurrency, toCurrency))
                .Switch()
                .ToThreadSafeReadOnlyReactiveProperty(null, ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            // Same pattern as the rate: no price until AutoKey is non-empty, and only the stream
            // for the latest key is followed.
            LastAssetPrice = AutoKey.Where(x => !string.IsNullOrEmpty(x))
                .Select(x => _marketDataService.GetLivePrice(x))
                .Switch()
                .ToThreadSafeReadOnlyReactiveProperty(null, ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            // For a manual asset, quantity is an amount in its own currency, so 10 at rate 1.1
            // gives 11. Otherwise quantity × rate × price, so 5 × 0.9 × 200 gives 900. The result
            // is null while a needed input is missing, and repeated equal values are not
            // re-raised.
            ValuationInPortfolioCurrency = Quantity.CombineLatest(currencyPrice, LastAssetPrice, IsManual,
                (qty, rate, assetPrice, isManual) =>
                {
                    rate?.Price.ToString();
                    assetPrice?.Price.ToString();
                    if (isManual)
                    {
                        var price = rate?.Price;
                        return price.HasValue
                            ? (double?) qty * price.Value
                            : null;
                    }

                    return assetPrice == null || rate == null
                        ? (double?) null
                        : qty * rate.Price * assetPrice.Price;
                }).ToThreadSafeReadOnlyReactiveProperty(null, ReactivePropertyMode.DistinctUntilChanged);

            // Empty text while the valuation is null; otherwise it is formatted in the portfolio's
            // current currency.
            ValuationInPortfolioCurrencyDisplayText = ValuationInPortfolioCurrency
                .CombineLatest(Portfolio.Currency,
                    (valuation, currency) => 
                        valuation.HasValue 
                            ? Utilities.StaticData.Currencies.ToUserPresentationText(valuation.Value, currency)
                            : "")
                .ToThreadSafeReadOnlyReactiveProperty();
        }



        private async void RefreshValuations()
        {
            // Unsaved assets have id 0 and nothing to load.
            if (AssetId == 0) return;
            // The method is async void, so callers cannot await it; the list is replaced as a
            // whole when the query finishes.
            var valuations = await _portfolioDatabase.GetValuationsUntilTodayAsync(AssetId, ValuationsLoadCount);
            _lastValuations.Value = valuations.Select(CreateValuationModel).ToList();
        }

        public async Task<IEnumerable<ValuationModel>> GetAllValuationsAsync()
        {
            // int.MaxValue serves as the count so every stored valuation is requested.
            var valuations = await _portfolioDatabase.GetValuationsAsync(AssetId, int.MaxValue);
            // The Select is deferred, so each enumeration of the result builds new ValuationModel
            // instances.
            return valuations.Select(CreateValuationModel);
        }
        
        public AssetHistoricalData HistoricalData => _historicalData;
        
        public IReadOnlyReactiveProperty<IReadOnlyList<ValuationModel>> LastValuations { get; set; }
        private ReactiveProperty<IReadOnlyList<ValuationModel>> _lastValuations { get; }

        public PortfolioModel Portfolio { get; set; }
        public int AssetId { get; private set; }
        public ReactiveProperty<string> Name { get; private set; }
        public IReadOnlyReactiveProperty<string> DisplayName { get; private set; }
        public ReactiveProperty<bool> IsManual { get; set; }
        public ReactiveProperty<string> Currency { get; }
        public ReactiveProperty<int> Index { get; }
        public ReactiveProperty<bool> IsArchived { get; }

        public IReadOnlyReactiveProperty<PricePoint> LastAssetPrice { get; set; }
        public ReactiveProperty<string> Description { get; set; }
        public int ManualDesiredUpdateDays { get; set; }

        public double InitialLastPrice { get; set; }
        public ReactiveProperty<string> AutoKey { get; set; }

        /// <summary>
        /// True when the exchange part of AutoKey equals the crypto exchange constant; manual
        /// assets always have an empty exchange code and are never crypto.
        /// </summary>
        public bool IsCrypto => TradingExchangeCode == Utilities.StaticData.Currencies.CryptoExchange;
        public ReactiveProperty<double> Quantity { get; private set; }

        /// <summary>
        /// Text before the first ':' of AutoKey, so "EXCH:ABC" gives "EXCH". It is empty for manual
        /// assets or when AutoKey is empty or has no ':'.
        /// </summary>
        public string TradingExchangeCode
        {
            get
            {
                if (IsManual.Value || string.IsNullOrEmpty(AutoKey.Value)
                                   || !AutoKey.Value.Contains(":"))
                    return "";
                return AutoKey.Value.Split(':')[0];
            }
        }

        /// <summary>
        /// Second ':'-separated segment of AutoKey, so "EXCH:ABC:Z" gives "ABC". It uses the same
        /// empty-string rules as TradingExchangeCode.
        /// </summary>
        public string AssetCode
        {
            get
            {
                if (IsManual.Value || string.IsNullOrEmpty(AutoKey.Value)
                                   || !AutoKey.Value.Contains(":"))
                    return "";
                return AutoKey.Value.Split(':')[1];
            }
        }

        public IReadOnlyReactiveProperty<double?> ValuationInPortfolioCurrency { get; private set; }
        public IReadOnlyReactiveProperty<string> ValuationInPortfolioCurrencyDisplayText { get; private set; }

        /// <summary>
        /// Persist de object
        /// </summary>
        /// <param name="updateTodayValuation">It will update today valuation as well</param>
        /// <returns></returns>
        public async Task<bool> Save(bool updateTodayValuation)
        {
            try
            {
                var dto = ToDatabaseAsset();
                // Any non-negative result from the database counts as success.
                var success = await _portfolioDatabase.SaveAssetAsync(dto) >= 0;
                // isNew must be read before AssetId takes the dto's Id, which may have been set
                // during the save.
                var isNew = AssetId == 0;
                AssetId = dto.Id;
                
                if (!success)
                {
                    return false;
                }
                
                if(isNew)
                {
                    _sessionService.TrackEvent("Created new asset", AssetCategory);
                    _historicalData = new AssetHistoricalData(_marketDataService, _settings, this);
                }
                
                if (updateTodayValuation)
                {
                    var todayValuation = await 
                        _portfolioDatabase.GetLastValuationForDayAsync(AssetId, DateTime.Today);
                    // Writes today's valuation only when none exists or its quantity differs from
                    // Quantity, so repeated saves create no duplicate rows for unchanged holdings.
                    if (todayValuation == null || todayValuation.Quantity != Quantity.Value)
                    {
                        var newValuation = new ValuationModel(_eventAggregator, _portfolioDatabase, this)
                        {
                            Date = DateTime.Today,
                            Quantity = Quantity.Value,
                        };
                        newValuation.Quantity = Quantity.Value;
                        await newValuation.Save();
                    }
                }
                
                // Listeners tell creation from edits by this type; Created is only sent on the first
                // successful save.
                var typeChange = isNew ? CollectionModificationType.Created : CollectionModificationType.Modified;
                var notification = new ModelModification<AssetModel>(typeChange, this);
                _eventAggregator.GetEvent<AssetModificationEvent>().Publish(notification);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including one in today's valuation, is logged and reported as
                // false, and no AssetModificationEvent is published.
                Log.Error("Failed to save asset", e);
                return false;
            }
        }

        public async Task<bool> Archive()
        {
            // Quantity is zeroed before saving with updateTodayValuation set, so today's stored
            // quantity becomes 0.
            Quantity.Value = 0;
            IsArchived.Value = true;
            return await Save(true);
        }
        
        public async Task<bool> Unarchive()
        {
            IsArchived.Value = false;
            // No valuation is written; the asset resumes with whatever Quantity it currently
            // holds.
            return await Save(false);
        }

        /// <summary>
        /// Snapshot of the persisted fields; InitialLastPrice is not among them.
        /// </summary>
        private Asset ToDatabaseAsset() =>  new Asset
        {
            Name = Name.Value, 
            Description = Description.Value, 
            Id = AssetId, 
            PortfolioId = Portfolio.PortfolioId, 
            IsManual = IsManual.Value, 
            ManualValuationCurrency = Currency.Value, 
            ManualDesiredUpdateDays = ManualDesiredUpdateDays, 
            AutoKey = AutoKey.Value,
            Index = Index.Value,
            IsArchived = IsArchived.Value
        };
        
        public async Task<bool> Delete()
        {
            try
            {
                // The delete is keyed on Id alone, so the other fields of this Asset object stay
                // unset.
                var affectedRows = await _portfolioDatabase.DeleteAssetAsync(new Asset{Id = AssetId});
                // Deleted is published before the records are removed. Failures of that removal
                // are logged, yet the asset row is already gone.
                if (affectedRows > 0)
                {
                    _eventAggregator.GetEvent<AssetModificationEvent>().Publish(
                        new ModelModification<AssetModel>(CollectionModificationType.Deleted, this));
                    await _portfolioDatabase.DeleteAssetValuationsAsync(AssetId);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to delete asset", e);
            }

            // Reached when no row was affected or an exception was caught.
            return false;
        }

        private ValuationModel CreateValuationModel(Valuation valuation) =>
            new ValuationModel(_eventAggregator, _portfolioDatabase, this, valuation);

        /// <summary>
        /// The valuation is only built here; it is stored when its own Save is called.
        /// </summary>
        public ValuationModel CreateEmptyValuation() => new ValuationModel(_eventAggregator, _portfolioDatabase, this);

        public async Task<AssetModel> MoveToPortfolio(PortfolioModel portfolio)
        {
            // The copy is saved before this asset is deleted, so a failed delete leaves the asset
            // in both portfolios; a failed save of the copy keeps this asset and gives null.
            var newAsset = portfolio.CreateEmptyAsset();
            // Places the moved asset after every asset already in the target portfolio.
            newAsset.Index.Value = portfolio.Assets.Value.Count; // Last one
            
            if (!await DeepCloneToOtherModelAndSave(newAsset))
                return null;
            
            await Delete();
            return newAsset;
        }
        
        private async Task<bool> DeepCloneToOtherModelAndSave(AssetModel model)
        {
            model.Description.Value = Description.Value;
            model.Name.Value = Name.Value;
            model.Currency.Value = Currency.Value;
            model.AutoKey.Value = AutoKey.Value;
            model.IsArchived.Value = IsArchived.Value;
            model.IsManual.Value = IsManual.Value;
            // The target is saved first so it has an AssetId before its valuations are written; a
            // failed save stops the copy.
            if (!await model.Save(false))
                return false;

            // Only Date and Quantity are copied, so each stored valuation becomes a new row under
            // the target asset.
            var allValuations = (await GetAllValuationsAsync()).ToList();
            for (int i = 0; i < allValuations.Count; i++)
            {
                await model.CreateValuationModel(new Valuation
                {
                    Date = allValuations[i].Date,
                    Quantity = allValuations[i].Quantity,
                }).Save();
            }
            return true;
        }
        
        /// <summary>
        /// Shared by all instances for the error paths of Save and Delete.
        /// </summary>
        private static readonly ILog Log = new Log<AssetModel>();

        /// <summary>
        /// Manual wins over crypto, and anything else counts as a stock; Save passes this to
        /// TrackEvent when an asset is created.
        /// </summary>
        public string AssetCategory
        {
            get
            {
                if (IsManual.Value) return "Manual";
                if (IsCrypto) return "Crypto";
                return "Stock";
            }
        }
    }
}
