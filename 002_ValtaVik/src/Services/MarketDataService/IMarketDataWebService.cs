/*
 * Web-level price fetching with request statistics and suspend/resume control; here live prices
 * return an awaited list rather than an observable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaVik.Services.MarketDataService
{
    public interface IMarketDataWebService
    {
        IMarketDataServiceStats Stats { get; }
        
        void SuspendRequests();
        void ResumeRequests();
        
        Task<List<PricePoint>> GetPrices(string assetCode, DateTime dateFrom, DateTime dateTo);
        Task<List<PricePoint>> GetLivePrice(string assetCode);
    }
}
