/*
 * Price cache with the latest price as a read-only reactive property, date-range reads, and
 * Refresh and RetryFailed operations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Reactive.Bindings;
using ValtaVik.Database.Prices;

namespace ValtaVik.Services.MarketDataService
{
    public interface IPricingCache
    {
        IReadOnlyReactiveProperty<PricePoint> LatestPrice { get; }
        Task<List<PricePoint>> GetPrices(DateTime from, DateTime to);

        Task Refresh();
        Task RetryFailed();
    }
}
