/*
 * Hands out one pricing cache per asset code, routes live-price, exchange-rate and history
 * requests through it, and runs asset searches against the price server over HTTP. Caches are
 * created lazily in a concurrent dictionary. Same-currency and GBX-to-GBP pairs get a
 * FixedPricingCache, and every other code gets a PricingCache that is passed AddLatestTime.
 * AddLatestTime keeps the newest fetch time in a shared long and pushes it to a subject that feeds
 * LatestPriceFetchTime. RefreshAllPrices refreshes or retries every cache created so far, then
 * signals RefreshHistoricalValuations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Reactive.Bindings;
using SolroTor.Shared.Extensions;
using ValtaVik.Database.Prices;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Utilities.Extensions;
using ValtaVik.Utilities.Extensions.ReactiveProperty;
using ValtaVik.Utilities.StaticData;
using Xamarin.Forms;
using DateTimeExtensions = SolroTor.Shared.Extensions.DateTimeExtensions;

namespace ValtaVik.Services.MarketDataService
{
    public class MarketDataService : IMarketDataService
    {
        private static readonly ILog Log = new Log<MarketDataService>();

        private readonly ISessionService _sessionService;
        private readonly IPriceDatabase _priceDatabase;
        private readonly IMarketDataWebService _marketDataWebService;
        private readonly IStoreService _storeService;

        /// <summary>
        /// Keyed by asset code, such as FOREX:USDEUR. Entries are only ever added, so each code
        /// keeps the same cache for the life of the service.
        /// </summary>
        private readonly ConcurrentDictionary<string, IPricingCache> _priceCaches;
        /// <summary>
        /// Keyed by the full request URL, and only the top-asset lists from empty searches are
        /// stored here.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<ServerAssetDto>> _assetSearchCache;
        private readonly Subject<DateTime> _latestPriceFetchTimeSubject;
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Its mode omits DistinctUntilChanged, so assigning null again after each refresh still
        /// notifies subscribers. The value itself carries no data.
        /// </summary>
        private readonly Reactive.Bindings.ReactiveProperty<object> _refreshHistoricalValuations = new Reactive.Bindings.ReactiveProperty<object>(CurrentThreadScheduler.Instance, null, ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public IReadOnlyReactiveProperty<object> RefreshHistoricalValuations { get; }

        public MarketDataService(ISessionService sessionService, IPriceDatabase priceDatabase,
            IMarketDataWebService marketDataWebService, IStoreService storeService)
        {
            _sessionService = sessionService;
            _priceDatabase = priceDatabase;
            _marketDataWebService = marketDataWebService;
            _storeService = storeService;

            _priceCaches = new ConcurrentDictionary<string, IPricingCache>();
            _assetSearchCache = new ConcurrentDictionary<string, List<ServerAssetDto>>();
            _latestPriceFetchTimeSubject = new Subject<DateTime>();

            LatestPriceFetchTime = _latestPriceFetchTimeSubject
                .PairWithPrevious()
                .Select(last => last.Previous.NoEarlierThan(last.Current)).ToThreadSafeReadOnlyReactiveProperty();            
            RefreshHistoricalValuations = _refreshHistoricalValuations.ToThreadSafeReadOnlyReactiveProperty(null,
                ReactivePropertyMode.RaiseLatestValueOnSubscribe | ReactivePropertyMode.IgnoreException,
                ThreadPoolScheduler.Instance);
        }
        
        public IReadOnlyReactiveProperty<DateTime> LatestPriceFetchTime { get; }
        
        /// <summary>
        /// Lock-free maximum update. It reads _latestTime and returns if the new time is older.
        /// Otherwise it tries CompareExchange and loops if another thread changed the value in
        /// between. For example, with 100 stored, 120 swaps in and publishes, while a concurrent 90
        /// returns without publishing. An equal time is still published.
        /// </summary>
        private void AddLatestTime(DateTime time)
        {
            long seenTime;
            var timeToSet = time.ToUnixTime();
            // Safe update last value if this time is later - but only if prev time is earlier
            do
            {
                seenTime = _latestTime;

                if (timeToSet < seenTime)
                {
                    return;
                }
            } while (Interlocked.CompareExchange(ref _latestTime, timeToSet, seenTime) != seenTime);

            // The lock keeps OnNext calls from overlapping, because Subject expects serialized
            // notifications. It reads _latestTime again, which another thread may already have
            // raised.
            lock (_latestPriceFetchTimeSubject)
            {
                _latestPriceFetchTimeSubject.OnNext(_latestTime.ToUtcTime());
            }
            
        }
        /// <summary>
        /// Unix time of the newest fetch seen. It starts at 0 and only moves forward through
        /// CompareExchange.
        /// </summary>
        private long _latestTime;
        /// <summary>
        /// Empty search text selects the top-assets endpoint for Stock or Crypto and caches the
        /// result by URL. Any other type with empty text returns an empty list without a request.
        /// Non-empty text is escaped into the path under the lower-cased type name and is fetched
        /// fresh every time.
        /// </summary>
        public async Task<IReadOnlyList<ServerAssetDto>> GetAssets(string searchText, AssetSearchType assetSearchType)
        {
            var keepCache = false;
            string url;

            if (string.IsNullOrEmpty(searchText))
            {
                switch (assetSearchType)
                {
                    case (AssetSearchType.Stock):
                        url = $"{Config.PriceDbServerBaseUrl}assets/us/top?appid={_sessionService.InstallationId}";
                        break;
                    case (AssetSearchType.Crypto):
                        url = $"{Config.PriceDbServerBaseUrl}assets/crypto/top?appid={_sessionService.InstallationId}";
                        break;
                    default:
                        return new List<ServerAssetDto>();
                }

                keepCache = true;
            }
            else
            {
                url =
                    $"{Config.PriceDbServerBaseUrl}assets/{assetSearchType.ToString().ToLower()}/{Uri.EscapeDataString(searchText)}?appid={_sessionService.InstallationId}";
            }

            // Two callers racing before the first response both fetch, and the later write to the
            // cache wins.
            if (keepCache && _assetSearchCache.TryGetValue(url, out var result))
            {
                return result;
            }

            var uri = new Uri(url);
            try
            {
                var stopWatch = Stopwatch.StartNew();
                var resultString = await _httpClient.GetStringAsync(uri);
                stopWatch.Stop();
                var data = JsonConvert.DeserializeObject<List<ServerAssetDto>>(resultString);
                Log.Info(
                    $"REMOTE CALL: Got {data.Count} assets in {stopWatch.ElapsedMilliseconds}ms from {url}", nameof(GetAssets));
                
                if (keepCache)
                {
                    _assetSearchCache[url] = data;
                }

                return data;
            }
            catch (Exception ex)
            {
                // Rethrows after logging, so callers still receive the HTTP or JSON error.
                Log.Error($"REMOTE CALL: Error getting {url}: {ex.Message}", ex, nameof(GetAssets));
                throw;
            }
        }

        /// <summary>
        /// With force set, every cache gets Refresh; otherwise only RetryFailed is called. The
        /// tasks run together, and the first stopwatch measures only how long starting them took.
        /// Enumerating the concurrent dictionary may or may not include caches added during the
        /// loop.
        /// </summary>
        public async Task RefreshAllPrices(bool force)
        {
            Log.Info(
                $"Refreshing all prices force={force}", nameof(RefreshAllPrices));
            var sw = Stopwatch.StartNew();
            var tasks = _priceCaches.Select(x => force ? x.Value.Refresh() : x.Value.RetryFailed()).ToList();
            sw.Stop();
            Log.Info(
                $"Got {tasks.Count} in {sw.ElapsedMilliseconds}ms", nameof(RefreshAllPrices));
            sw.Restart();

            await Task.WhenAll(tasks);
            sw.Stop();
            Log.Info(
                $"Awaited {tasks.Count} to finish, took {sw.ElapsedMilliseconds}ms", nameof(RefreshAllPrices));

            // Runs only after every task succeeds. If any task faults, WhenAll throws and this
            // signal is skipped.
            _refreshHistoricalValuations.Value = null;
        }

        public IObservable<PricePoint> GetLivePrice(string assetCode)
        {
            return GetPricingCache(assetCode).LatestPrice;
        }

        public IObservable<PricePoint> GetExchangeRate(string fromCurrency, string toCurrency)
        {
            var code = ToForexCode(fromCurrency, toCurrency);
            return GetPricingCache(code).LatestPrice;
        }

        public Task<List<PricePoint>> GetExchangeRates(string fromCurrency, string toCurrency, DateTime fromDate,
            DateTime toDate)
        {
            var code = ToForexCode(fromCurrency, toCurrency);
            return GetPricingCache(code).GetPrices(fromDate, toDate);
        }

        public Task<List<PricePoint>> GetPrices(string assetCode, DateTime fromDate, DateTime toDate)
        {
            return GetPricingCache(assetCode).GetPrices(fromDate, toDate);
        }

        /// <summary>
        /// Under contention GetOrAdd may run the factory more than once, but only one cache is
        /// stored and returned for each code.
        /// </summary>
        private IPricingCache GetPricingCache(string asset)
        {
            return _priceCaches.GetOrAdd(asset, x =>
            {
                if (CanDoLocalConversion(asset, out var rate))
                {
                    return new FixedPricingCache(rate);
                }
                else
                {
                    return new PricingCache(_priceDatabase, _marketDataWebService, _storeService,
                        AddLatestTime, asset);
                }
            });
        }

        private bool CanDoLocalConversion(string asset, out double rate)
        {
            // Expects FOREX: followed by two three-letter codes. For example, FOREX:USDUSD gives a
            // rate of 1.0, and FOREX:GBXGBP gives 0.01 because 100 pence make a pound. A code with
            // no colon, or with fewer than six characters after it, throws.
            if (asset.StartsWith("FOREX"))
            {
                var forexCode = asset.Split(':')[1];
                var firstCurrency = forexCode.Substring(0, 3);
                var secondCurrency = forexCode.Substring(3, 3);
                if (firstCurrency == secondCurrency)
                {
                    rate = 1.0;
                    return true;
                }

                if (firstCurrency == CurrencyCode.GBX && secondCurrency == CurrencyCode.GBP)
                {
                    rate = 0.01;
                    return true;
                }
            }

            // Every other pair, including GBPGBX, falls through to a remotely priced cache.
            rate = 0;
            return false;
        }

        /// <summary>
        /// Joins the codes with no separator, so USD and EUR give FOREX:USDEUR, the form
        /// CanDoLocalConversion parses.
        /// </summary>
        private string ToForexCode(string fromCurrency, string toCurrency) => $"FOREX:{fromCurrency}{toCurrency}";
    }
}
