/*
 * Keeps the prices for one asset: a per-day dictionary of historical points filled from the local
 * price database and then from the web service, plus a latest price published as a reactive
 * property. The constructor starts Initialize, which loads stored points and then sets the event
 * that GetPricePointsFromDb waits on, before fetching the latest price. GetPrices answers from the
 * cache for the run of consecutive days that starts at fromDate and asks the server for the rest.
 * It saves finished past days back to the database and the cache. Every candidate latest price
 * goes through _latestPriceGateKeeper, whose projection keeps a point only if it is newer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Reactive.Bindings;
using SolroTor.Shared.Extensions;
using ValtaVik.Database.Prices;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Store;
using ValtaVik.Utilities.Extensions.ReactiveProperty;

namespace ValtaVik.Services.MarketDataService
{
    public class PricingCache : IPricingCache
    {
        private readonly IPriceDatabase _priceDatabase;
        private readonly IMarketDataWebService _marketDataWebService;
        private readonly IStoreService _storeService;
        private readonly Action<DateTime> _updateLatestPriceTime;
        private readonly string _assetCode;

        /// <summary>
        /// DateTime keys are compared exactly, so a lookup hits only when the caller's value has
        /// the same time of day as the stored Date.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, PricePoint> _cachedHistoricalPrices =
            new ConcurrentDictionary<DateTime, PricePoint>();

        private readonly ReactiveProperty<PricePoint> _latestPriceGateKeeper = new ReactiveProperty<PricePoint>();

        private PricePoint _latestPricePoint; // Lock with _latestPriceGateKeeper
        private static readonly ILog Log = new Log<PricingCache>();

        /// <summary>
        /// GetPricePointsFromDb blocks on this event. It is set once Initialize ends, whether or
        /// not the database load succeeded.
        /// </summary>
        private ManualResetEventSlim _initializedFromDatabase = new ManualResetEventSlim(false);

        public PricingCache(IPriceDatabase priceDatabase, IMarketDataWebService marketDataWebService,
            IStoreService storeService, Action<DateTime> updateLatestPriceTime, string assetCode)
        {
            _priceDatabase = priceDatabase;
            _marketDataWebService = marketDataWebService;
            _storeService = storeService;
            _updateLatestPriceTime = updateLatestPriceTime;
            _assetCode = assetCode;
            // The projection accepts a point if its Date or its PriceDate is later than the
            // current point's, and only then reports its PriceDate through updateLatestPriceTime.
            // Suppose the current point has PriceDate 15:00 on the 3rd. An incoming point with the
            // same Date and PriceDate 17:00 on the 3rd is accepted. One with 14:00 on the 3rd is
            // ignored, and the current point is returned again. A null value passes through as
            // null.
            LatestPrice = _latestPriceGateKeeper.Select(x =>
            {
                if (x == null)
                {
                    return null;
                }
                lock (_latestPriceGateKeeper)
                {
                    if (_latestPricePoint == null || x.Date > _latestPricePoint.Date ||
                        x.PriceDate > _latestPricePoint.PriceDate)
                    {
                        _latestPricePoint = x;
                        updateLatestPriceTime(x.PriceDate);
                        return x;
                    }
                }

                return _latestPricePoint;
            }).ToThreadSafeReadOnlyReactiveProperty();

            // ContinueWith runs whether or not Initialize faulted, so the event is always set and
            // the latest price is still fetched.
            Initialize().ContinueWith(x =>
            {
                _initializedFromDatabase.Set();
                return UpdatePrice();
            });
        }

        public IReadOnlyReactiveProperty<PricePoint> LatestPrice { get; }

        private async Task Initialize()
        {
            // Loads from a fixed start of 1 January 2020 through today.
            var dbPricePoints = await _priceDatabase.GetPrices(_assetCode, new DateTime(2020, 1, 1), DateTime.Today);
            PricePoint lastPricePoint = null;
            foreach (var dbPricePoint in dbPricePoints)
            {
                var pricePoint = new PricePoint(dbPricePoint.Price, dbPricePoint.Date,
                    dbPricePoint.AsOfDate);
                // TryAdd keeps the first point for a date if the database returns the same date
                // twice.
                _cachedHistoricalPrices.TryAdd(dbPricePoint.Date, pricePoint);
                lastPricePoint = pricePoint;

            }

            // The last point in the database's enumeration order becomes the latest candidate. If
            // there were no points it stays null.
            _latestPriceGateKeeper.Value = lastPricePoint;
        }

        /// <summary>
        /// For example, if the cache holds the 1st–3rd and the request is the 1st–5th, the server
        /// is asked for the 4th–5th. If fromDate is after toDate the result is empty.
        /// </summary>
        public async Task<List<PricePoint>> GetPrices(DateTime fromDate, DateTime toDate)
        {
            if (fromDate > toDate)
            {
                return new List<PricePoint>();
            }
            var result = GetPricePointsFromDb(fromDate, toDate);
            // When the cached run already reaches toDate, no server call is made.
            if (result.Count > 0 && result[result.Count - 1].Date == toDate)
            {
                return result;
            }

            var serverFromDate = result.Count > 0 ? result[result.Count - 1].Date.AddDays(1) : fromDate;
            try
            {
                Log.Info($"We will get remaining days for {_assetCode} from server ({serverFromDate.ToUserDate()}-{toDate.ToUserDate()}", nameof(GetPrices));
                var serverPrices = await _marketDataWebService.GetPrices(_assetCode, serverFromDate, toDate);
                // The server prices reach the result through the cache. Today and live points are
                // not cached, so today can only come from the LatestPrice fallback below.
                await PersistServerPrices(serverPrices);
                for (; serverFromDate <= toDate; serverFromDate = serverFromDate.AddDays(1))
                {
                    if (_cachedHistoricalPrices.TryGetValue(serverFromDate, out var point))
                    {
                        result.Add(point);
                    }
                    else
                    {
                        // Uses the latest price for today if it is dated today or yesterday,
                        // returning it with Date set to today.
                        if (serverFromDate == DateTime.Today && LatestPrice.Value != null)
                        {
                            if (LatestPrice.Value.Date.Date == DateTime.Today || LatestPrice.Value.Date.Date == DateTime.Today.AddDays(-1))
                            {
                                result.Add(new PricePoint(LatestPrice.Value.Price, serverFromDate, LatestPrice.Value.PriceDate));
                                continue;
                            }
                        }
                        
                        Log.Error($"We didn't get historical prices for {_assetCode} for {serverFromDate.ToUserDate()}", nameof(GetPrices));
                        // Stops at the first day without data, so the result is always a run of
                        // consecutive days that starts at fromDate.
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // On a server failure the caller still gets the days that were already cached.
                Log.Error($"Failed to get historical prices from server for {_assetCode}({serverFromDate.ToUserDate()}-{toDate.ToUserDate()}: {e.Message}", e, nameof(GetPrices));
            }

            return result;
        }

        /// <summary>
        /// Keeps only past, non-live points. AddOrUpdate keeps an existing cache entry rather than
        /// replacing it. The database save is started on the thread pool and not awaited, so
        /// GetPrices continues without waiting for it.
        /// </summary>
        private async Task PersistServerPrices(List<PricePoint> serverPrices)
        {
            var dbPoints = new List<Database.Prices.PricePoint>();
            foreach (var pricePoint in serverPrices)
            {
                if (!pricePoint.IsLive && pricePoint.Date < DateTime.Today)
                {
                    dbPoints.Add(new Database.Prices.PricePoint(_assetCode, pricePoint.Date, pricePoint.Price,
                        pricePoint.PriceDate));
                    var newPoint = new PricePoint(pricePoint.Price, pricePoint.Date, pricePoint.PriceDate);
                    _cachedHistoricalPrices.AddOrUpdate(pricePoint.Date, newPoint, (x, oldPoint) => oldPoint);
                }
            }

            if (dbPoints.Count > 0)
            {
                Task.Run(() => _priceDatabase.SavePricePoints(dbPoints));
            }
        }

        private List<PricePoint> GetPricePointsFromDb(DateTime fromDate, DateTime toDate)
        {
            // Blocks the calling thread, not just the async flow, until Initialize has finished.
            _initializedFromDatabase.Wait();
            var result = new List<PricePoint>();
            var currentDate = fromDate;
            while (currentDate <= toDate)
            {
                if (!_cachedHistoricalPrices.TryGetValue(currentDate, out var pricePoint))
                {
                    break;
                }

                result.Add(pricePoint);
                currentDate = currentDate.AddDays(1);
            }

            // True when the walk stopped exactly at a missing today that is also toDate. For
            // example, with the 1st through yesterday cached, a request for the 1st to today gets
            // the latest price appended as today, and GetPrices then returns without a server
            // call.
            if (currentDate == toDate && currentDate == DateTime.Today)
            {
                if (LatestPrice.Value != null)
                {
                    if (LatestPrice.Value.Date.Date == DateTime.Today || LatestPrice.Value.Date.Date == DateTime.Today.AddDays(-1))
                    {
                        result.Add(new PricePoint(LatestPrice.Value.Price, currentDate,
                            LatestPrice.Value.PriceDate));
                    }
                }
            }
            
            return result;
        }

        public async Task Refresh()
        {
            await UpdatePrice();
        }

        public async Task RetryFailed()
        {
            // Only refetches when no latest price has ever been published.
            if (LatestPrice.Value == null)
            {
                await Refresh();
            }
        }

        /// <summary>
        /// If yesterday is cached it is published directly; otherwise yesterday is requested from
        /// the server. Premium users also get a live request for non-FOREX assets. Whichever
        /// request finishes first is applied first, and the gatekeeper still keeps only the newer
        /// point.
        /// </summary>
        private async Task UpdatePrice()
        {
            try
            {
                var tasks = new List<Task<List<PricePoint>>>();
                if (_cachedHistoricalPrices.TryGetValue(DateTimeExtensions.Yesterday, out var yesterdayPrice))
                {
                    _latestPriceGateKeeper.Value = yesterdayPrice;
                }
                else
                {
                    tasks.Add(_marketDataWebService.GetPrices(_assetCode,
                        DateTimeExtensions.Yesterday, DateTimeExtensions.Yesterday));
                }
                if (_storeService.IsPremiumSubscription.Value && !_assetCode.StartsWith("FOREX"))
                {
                    tasks.Add(_marketDataWebService.GetLivePrice(_assetCode));
                }

                if (tasks.Any())
                {
                    // WhenAny also returns a faulted task. Its failure is logged inside
                    // ApplyLatestPrices when Result throws.
                    var first = await Task.WhenAny(tasks);
                    ApplyLatestPrices(first);
                    if (tasks.Count > 1)
                    {
                        // Only exists when both tasks were added: the one that did not finish
                        // first is applied once it does.
                        var second = first == tasks[0] ? tasks[1] : tasks[0];
                        // If the second task faulted, this await throws into the catch below, and
                        // ApplyLatestPrices is skipped for it.
                        await second;
                        ApplyLatestPrices(second);
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error($"Failed to get {this._assetCode}", e, nameof(UpdatePrice));
            }
        }

        /// <summary>
        /// Publishes each returned point in turn and lets the gatekeeper decide which stays. Points
        /// fetched here are not added to _cachedHistoricalPrices.
        /// </summary>
        private void ApplyLatestPrices(Task<List<PricePoint>> task)
        {
            // Only a finished task is read, so Result below does not block.
            if (!task.IsCompleted)
            {
                return;
            }

            try
            {
                foreach (var pricePoint in task.Result)
                {
                    _latestPriceGateKeeper.Value = pricePoint;
                }
            }
            catch (Exception e)
            {
                Log.Error("Got exception updating latest price", e,nameof(UpdatePrice));
            }
        }
    }
}
