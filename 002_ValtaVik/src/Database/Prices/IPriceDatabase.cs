/*
 * Async store of price points, queried by asset code and date range, saved in bulk, cleared
 * wholesale and summarised as text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaVik.Database.Prices
{
    public interface IPriceDatabase
    {
        Task<List<PricePoint>> GetPrices(string assetCode, DateTime fromDate, DateTime toDate);
        Task<bool> SavePricePoints(List<PricePoint> pricePoints);
        Task ClearAllPrices();
        Task<string> GetStats();
    }
}
