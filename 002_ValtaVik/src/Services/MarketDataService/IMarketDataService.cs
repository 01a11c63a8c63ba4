/*
 * Market data contract: live prices and exchange rates arrive as observables, while historical
 * ranges and asset searches are awaited tasks. RefreshAllPrices takes a force flag, and read-only
 * reactive properties carry a historical-valuation refresh signal and the latest price fetch time.
 * A second interface exposes request statistics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Reactive.Bindings;

namespace ValtaVik.Services.MarketDataService
{
    /// <summary>
    /// Filter passed to GetAssets.
    /// </summary>
    public enum AssetSearchType { All, Stock, Crypto }
    
    public interface IMarketDataService
    {
        IObservable<PricePoint> GetLivePrice(string assetCode);
        Task<List<PricePoint>> GetPrices(string assetCode, DateTime fromDate, DateTime toDate);
        IObservable<PricePoint> GetExchangeRate(string fromCurrency, string toCurrency);
        Task<List<PricePoint>> GetExchangeRates(string fromCurrency, string toCurrency, DateTime @from, DateTime to);
        Task<IReadOnlyList<ServerAssetDto>> GetAssets(string searchText, AssetSearchType assetSearchType);

        Task RefreshAllPrices(bool force);
        IReadOnlyReactiveProperty<object> RefreshHistoricalValuations { get; }

        IReadOnlyReactiveProperty<DateTime> LatestPriceFetchTime { get; }
    }
    
    /// <summary>
    /// Request statistics, each reported as a whole int.
    /// </summary>
    public interface IMarketDataServiceStats
    {
        int RequestsSent { get; }
        int SuccessfulRequests { get; }
        int FailedRequests { get; }
        int AverageTimeMs { get; }
        int Waiting { get; }
        int MaxWaitingCount { get; }
    }
}
