/*
 * Builds daily history series for one asset and publishes them through read-only reactive
 * properties. Four sources feed a CombineLatest trigger: the asset currency, the market-data
 * refresh tick, the asset's last valuations and the portfolio currency. Once all four have
 * emitted, every further emission bumps an update counter and runs Reset on the thread pool. Reset
 * loads all valuations and walks each day from the earliest one to today, carrying the quantity
 * forward. A market-priced asset's quantity is multiplied by that day's price, while a manual
 * asset's quantity is used as the value. The series is then converted to the portfolio currency
 * when the currencies differ. Counter checks between steps drop a run as soon as a newer one has
 * started.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;

namespace ValtaVik.Models.HistoricalData
{
    public class AssetHistoricalData
    {
        /// <summary>
        /// Orders by Date alone; List.Sort is not stable, so valuations sharing a date keep no
        /// defined order among themselves.
        /// </summary>
        private class DateComparer : IComparer<ValuationModel>
        {
            public int Compare(ValuationModel x, ValuationModel y)
            {
                return x.Date.CompareTo(y.Date);
            }
        }

        private readonly IMarketDataService _marketDataService;
        private readonly ISettings _settings;
        private readonly AssetModel _asset;

        private static ILog Log = new Log<AssetHistoricalData>();
        /// <summary>
        /// Id of the most recent run; Reset compares its own id against this to abandon work that a
        /// newer trigger has superseded.
        /// </summary>
        private int _updateId;
        private IDisposable _subscription;

        public AssetHistoricalData(IMarketDataService marketDataService, ISettings settings, AssetModel asset)
        {
            _marketDataService = marketDataService;
            _settings = settings;
            _asset = asset;

            // Each property wraps a Subject, so it holds its default (null) until Reset first
            // calls OnNext on that subject.
            AssetValuationInAssetCurrency = new ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>(_valuationInAssetCurrency);
            AssetPrice = new ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>(_assetPrice);
            AssetValuationInPortfolioCurrency = new ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>(_valuationInPortfolioCurrency);
            AssetHolding = new ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>(_assetHolding);

            // The combined value is discarded; the expression only serves as a trigger.
            _subscription = _asset.Currency.CombineLatest(
                _marketDataService.RefreshHistoricalValuations,
                _asset.LastValuations,
                _asset.Portfolio.Currency,
                (assetCurrency, historicalTick, valuations, portfolioCurrency) => true)
                .Subscribe(x =>
                {
                    // Increment returns the new value, which becomes this run's id; any run
                    // holding an older id stops at its next check.
                    var updateId = Interlocked.Increment(ref _updateId);
                    Task.Run(() => Reset(updateId));
                });
        }

        public ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> AssetValuationInAssetCurrency { get; }
        public ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> AssetPrice { get; }
        public ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> AssetValuationInPortfolioCurrency { get; }
        public ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> AssetHolding { get; }

        private readonly Subject<IReadOnlyList<AssetValuation>> _valuationInAssetCurrency = new Subject<IReadOnlyList<AssetValuation>>();
        private readonly Subject<IReadOnlyList<AssetValuation>> _assetPrice = new Subject<IReadOnlyList<AssetValuation>>();
        private readonly Subject<IReadOnlyList<AssetValuation>> _valuationInPortfolioCurrency = new Subject<IReadOnlyList<AssetValuation>>();
        private readonly Subject<IReadOnlyList<AssetValuation>> _assetHolding = new Subject<IReadOnlyList<AssetValuation>>();

        /// <summary>
        /// Everything runs inside try, so a failure is logged and nothing is published for that
        /// run; the properties keep their previous series.
        /// </summary>
        private async void Reset(int updateId)
        {
            try
            {
                var valuationsEnumerable = await _asset.GetAllValuationsAsync();
                var valuations = new List<ValuationModel>(valuationsEnumerable);

                // With no valuations at all the method returns before publishing, leaving earlier
                // series in place.
                if (valuations.Count == 0)
                {
                    return;
                }

                // After sorting, valuations[0] is the earliest entry, which sets both the start
                // date and the opening quantity.
                valuations.Sort(new DateComparer());

                var firstDate = valuations[0].Date;
                var endDate = DateTime.Today;
                var valuationsInAssetCurrency = new List<AssetValuation>();
                var date = firstDate;
                var quantity = valuations[0].Quantity;
                var valuationIndex = 0;

                if (updateId != _updateId)
                    return;

                var isManualAsset = _asset.IsManual.Value;

                Dictionary<DateTime, PricePoint> priceDictionary = null;

                if (!isManualAsset)
                {
                    // Prices cover firstDate through today; ToDictionary below throws on a
                    // repeated price date, which ends in the catch block.
                    var prices = await _marketDataService.GetPrices(_asset.AutoKey.Value, firstDate, DateTime.Today);
                    var assetPrice = new List<AssetValuation>(prices.Select(x => new AssetValuation(x.Date, x.Price)));

                    // The raw price series is published before the daily walk starts.
                    _assetPrice.OnNext(assetPrice);

                    priceDictionary = prices.ToDictionary(x => x.Date);
                }

                if (updateId != _updateId)
                    return;

                while (date <= endDate)
                {
                    // Moves past every valuation whose date equals the current day exactly, so
                    // valuation dates must have no time part to match.
                    while (valuationIndex + 1 < valuations.Count && valuations[valuationIndex + 1].Date == date)
                    {
                        valuationIndex += 1;
                        quantity = valuations[valuationIndex].Quantity;
                    }

                    // For example, suppose quantity is 10 from day 1 and 0 from day 3, and a price
                    // of 5 exists only on day 1. Day 1 then gives 50, day 2 is skipped (no price
                    // and a non-zero quantity), and day 3 gives 0.
                    double? dayValue = null;

                    if (!isManualAsset)
                    {
                        if (priceDictionary.TryGetValue(date, out var pricePoint))
                        {
                            dayValue = quantity * pricePoint.Price;
                        }
                        else if (quantity == 0)
                        {
                            dayValue = 0;
                        }
                    }
                    else
                    {
                        // For a manual asset the quantity itself is the day's value, so every day
                        // in the range gets a point.
                        dayValue = quantity;
                    }

                    if (dayValue.HasValue)
                    {
                        valuationsInAssetCurrency.Add(new AssetValuation(date, dayValue.Value));
                    }

                    date = date.AddDays(1);
                }

                if (updateId != _updateId)
                    return;

                _valuationInAssetCurrency.OnNext(valuationsInAssetCurrency);

                if (updateId != _updateId)
                    return;

                IReadOnlyList<AssetValuation> valuationsInPortfolioCurrency = valuationsInAssetCurrency;

                // When the asset and portfolio currencies are the same, the asset-currency list is
                // published unchanged as the portfolio-currency series.
                if (_asset.Currency.Value != _asset.Portfolio.Currency.Value)
                {
                    // The rates span the same range as the walk, from the earliest valuation to
                    // today.
                    var exchangeRates = await _marketDataService.GetExchangeRates(_asset.Currency.Value, _asset.Portfolio.Currency.Value, firstDate, endDate);
                    if (updateId != _updateId)
                        return;
                    var rateDict = exchangeRates.ToDictionary(x => x.Date);

                    var convertedValuations = new List<AssetValuation>(valuationsInAssetCurrency.Count);

                    for (var x = 0; x < valuationsInAssetCurrency.Count; x++)
                    {
                        // Days without a rate are dropped, so the converted series can be shorter
                        // than the asset-currency one.
                        if (rateDict.TryGetValue(valuationsInAssetCurrency[x].Date, out var rate))
                        {
                            convertedValuations.Add(new AssetValuation(valuationsInAssetCurrency[x].Date, valuationsInAssetCurrency[x].Value * rate.Price));
                        }
                    }

                    valuationsInPortfolioCurrency = convertedValuations;

                    _valuationInPortfolioCurrency.OnNext(valuationsInPortfolioCurrency);
                }
                else
                {
                    // The same list instance is published to both the asset-currency and the
                    // portfolio-currency properties.
                    _valuationInPortfolioCurrency.OnNext(valuationsInAssetCurrency);
                }

                if (updateId != _updateId)
                    return;
            }
            catch (Exception e)
            {
                Log.Error($"Error getting historical data for asset {_asset.Name}", e);
            }
        }
    }

    /// <summary>
    /// One dated point in a series; Value is in whichever currency the producing series uses.
    /// </summary>
    public class AssetValuation
    {
        public AssetValuation(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

        public DateTime Date { get; }
        public double Value { get; }
    }

    /// <summary>
    /// Immutable pairing of a name with a numeric value.
    /// </summary>
    public class AssetAllocation
    {
        public AssetAllocation(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public double Value { get; }
    }
}
