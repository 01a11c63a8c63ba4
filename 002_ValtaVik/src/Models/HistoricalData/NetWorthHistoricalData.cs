/*
 * Supplies net-worth chart data and the latest total across all portfolios. It derives from
 * AggregatingHistoricalData and provides a Name plus GetComponents. GetComponents returns one
 * series per portfolio not excluded from the total, converted into the settings currency. Two
 * subscriptions are kept per portfolio in concurrent dictionaries. A change in a portfolio's
 * home-currency valuation reruns RefreshValuation, and a change in its historical data calls the
 * inherited Refresh. Portfolio create and delete events add or remove these subscriptions.
 * Initialize has to run once to subscribe the existing portfolios and compute the first values.
 */
using Prism.Events;
using Reactive.Bindings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SolroTor.Shared.Extensions;
using ValtaVik.Events;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Utilities.Extensions.ReactiveProperty;
using ValtaVik.ViewModels.Charts;

namespace ValtaVik.Models.HistoricalData
{
    public class NetWorthHistoricalData : AggregatingHistoricalData, INetWorthHistoricalData
    {
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly ISettings _settings;
        private readonly IMarketDataService _marketDataService;

        /// <summary>
        /// Keyed by portfolio instance, so a deletion can dispose exactly that portfolio's
        /// subscriptions.
        /// </summary>
        private readonly ConcurrentDictionary<PortfolioModel, IDisposable> _valuationSubscriptions;
        private readonly ConcurrentDictionary<PortfolioModel, IDisposable> _historicalDataSubscriptions;
        private static readonly ILog Log = new Log<NetWorthHistoricalData>();
        /// <summary>
        /// Null means at least one portfolio had no home-currency valuation at the last
        /// RefreshValuation.
        /// </summary>
        private ReactiveProperty<double?> _lastValuation;

        public NetWorthHistoricalData(IEventAggregator eventAggregator, IPortfolioRepository portfolioRepository, ISettings settings, IMarketDataService marketDataService)
        {
            _portfolioRepository = portfolioRepository;
            _settings = settings;
            _marketDataService = marketDataService;

            _valuationSubscriptions = new ConcurrentDictionary<PortfolioModel, IDisposable>();
            _historicalDataSubscriptions = new ConcurrentDictionary<PortfolioModel, IDisposable>();

            eventAggregator.GetEvent<PortfolioModificationEvent>().Subscribe(OnPortfolioModified);

            _lastValuation = new ReactiveProperty<double?>();

            // Recomputed whenever the currency, the running total or the last price fetch time
            // changes; it yields null while the currency is empty or the total is missing.
            LatestValuation = settings.Currency
                .CombineLatest(_lastValuation, _marketDataService.LatestPriceFetchTime,
                    (currency, valuation, time) =>
                    {
                        Log.Debug($"Got Latest valuation tick: {currency}, {valuation}, {time.ToUserDateOrTime()}");

                        if (string.IsNullOrEmpty(currency) || !valuation.HasValue)
                        {
                            return null;
                        }

                        // Packs the time, truncated to 100,000 seconds, together with
                        // floor(log10|value|·1000), adding 90,000 for a negative value; zero adds
                        // nothing. For example, a value of 12,345 adds 4091.
                        settings.LastValuationTime = (DateTime.UtcNow.ToUnixTime() / 100_000 * 100_000) +
                                                     (valuation.Value == 0 ? 0 : (long)Math.Floor(Math.Log10(Math.Abs(valuation.Value)) * 1000)) +
                                                     (valuation.Value < 0 ? 90_000 : 0);

                        return new ValuationDetails(valuation.Value, currency, time);
                    })
                .PairWithPrevious().Select(x => x.Previous != null && x.Current == null ? x.Previous : x.Current)
                .ToThreadSafeReadOnlyReactiveProperty();

            settings.Currency.Skip(1).Subscribe(x => Task.Run(Refresh)); //NOTE: Skip(1) used to avoid initializing the chart twice on app load
        }

        protected override string Name => "Net worth";

        public IReadOnlyReactiveProperty<ValuationDetails> LatestValuation { get; }

        /// <summary>
        /// Subscriptions are created before the first Refresh and RefreshValuation.
        /// </summary>
        public void Initialize()
        {
            foreach (var portfolioModel in _portfolioRepository.GetPortfolios())
            {
                SubscribeValuationChanges(portfolioModel);
            }

            Refresh();
            RefreshValuation();
        }

        private void RefreshValuation()
        {
            // The sum covers every portfolio, including those marked ExcludeFromTotal. For
            // example, totals of 100 and 250 give 350, totals of 100 and null give null, and no
            // portfolios at all gives 0.
            var total = 0d;

            foreach (var portfolioModel in _portfolioRepository.GetPortfolios())
            {
                if (portfolioModel.ValuationInHomeCurrency.Value == null)
                {
                    Log.Info($"RefreshValuation invalid because portfolio {portfolioModel.Name.Value} has no ValuationInHomeCurrency");
                    _lastValuation.Value = null;
                    return;
                }

                total = total + portfolioModel.ValuationInHomeCurrency.Value.Value;
            }

            Log.Info($"RefreshValuation for net worth successful, total is {total}");
            _lastValuation.Value = total;
        }

        /// <summary>
        /// Returns null to mean not ready: the first loop checks every portfolio, excluded ones
        /// too, before any conversion is awaited.
        /// </summary>
        protected override async Task<List<AssetValuations>> GetComponents()
        {
            if (_portfolioRepository == null)
            {
                return null;
            }

            var result = new List<AssetValuations>();
            var portfoliosToAggregate = new List<PortfolioModel>();

            foreach (var portfolioModel in _portfolioRepository.GetPortfolios())
            {
                if (portfolioModel.HistoricalData?.HistoricalData?.Value == null)
                {
                    return null;
                }

                if (portfolioModel.ExcludeFromTotal.Value == false)
                {
                    portfoliosToAggregate.Add(portfolioModel);
                }
            }

            foreach (var portfolio in portfoliosToAggregate)
            {
                var portfolioValuation = portfolio.HistoricalData.HistoricalData.Value;

                // The Count check also keeps the index into the first element below from running
                // on an empty series.
                if (_settings.Currency.Value == portfolio.Currency.Value || portfolioValuation.Count == 0)
                {
                    var assetValuation = new AssetValuations(portfolio.Name.Value, portfolioValuation);

                    result.Add(assetValuation);
                }
                else
                {
                    try
                    {
                        // The first and last points set the rate range, so the portfolio series is
                        // taken to be in date order.
                        var exchangeRates = await _marketDataService.GetExchangeRates(portfolio.Currency.Value, _settings.Currency.Value,
                            portfolioValuation[0].Date, portfolioValuation[portfolioValuation.Count - 1].Date);

                        var convertedValuations = new List<AssetValuation>();
                        var dict = exchangeRates.ToDictionary(x => x.Date);

                        for (var x = 0; x < portfolioValuation.Count; x++)
                        {
                            // Points without a rate for their date are left out; for example,
                            // three points with rates on two of the dates give two converted
                            // points.
                            if (dict.TryGetValue(portfolioValuation[x].Date, out var rate))
                            {
                                convertedValuations.Add(new AssetValuation(portfolioValuation[x].Date, rate.Price * portfolioValuation[x].Value));
                            }
                        }

                        var assetValuation = new AssetValuations(portfolio.Name.Value, convertedValuations);

                        result.Add(assetValuation);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to get fx rate", e);
                        return null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only Created and Deleted are handled; any other change type is ignored.
        /// </summary>
        private void OnPortfolioModified(ModelModification<PortfolioModel> modelModification)
        {
            switch (modelModification.ChangeType)
            {
                case CollectionModificationType.Created:
                    SubscribeValuationChanges(modelModification.Model);
                    Refresh();
                    break;
                // A deleted portfolio no longer triggers RefreshValuation on its own, so the total
                // is recomputed here.
                case CollectionModificationType.Deleted:
                    UnsubscribeValuationChanges(modelModification.Model);
                    Refresh();
                    RefreshValuation();
                    break;
            }
        }

        private void SubscribeValuationChanges(PortfolioModel portfolioModel)
        {
            _valuationSubscriptions.TryAdd(portfolioModel, portfolioModel.ValuationInHomeCurrency.Subscribe(x => RefreshValuation()));
            // Both subscriptions use TryAdd, so a portfolio already present in a dictionary keeps
            // its existing entry.
            _historicalDataSubscriptions.TryAdd(portfolioModel, portfolioModel.HistoricalData.HistoricalData.Subscribe(x => Refresh()));
        }

        /// <summary>
        /// The two removals are independent; a missing entry in either dictionary is logged and the
        /// other removal still runs.
        /// </summary>
        private void UnsubscribeValuationChanges(PortfolioModel portfolioModel)
        {
            if (_valuationSubscriptions.TryRemove(portfolioModel, out var subscription))
            {
                subscription.Dispose();
            }
            else
            {
                Log.Error("Portfolio removal but could not find subscription to remove");
            }

            if (_historicalDataSubscriptions.TryRemove(portfolioModel, out subscription))
            {
                subscription.Dispose();
            }
            else
            {
                Log.Error("Portfolio removal but could not find historical data subscription to remove");
            }
        }
    }
}
