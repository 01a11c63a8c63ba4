/*
 * Holds market data results: one AssetResult per asset, each with a live price and an array of
 * dated historical prices.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolroTor.Shared.DTO.MarketData
{
    public class MarketDataResponse
    {
        public MarketDataResponse()
        { }

        public MarketDataResponse(IEnumerable<AssetResult> results)
        {
            // ToArray enumerates the sequence once here, so later changes to the source do not
            // alter Results; a null sequence throws.
            Results = results.ToArray();
        }

        public AssetResult[] Results { get; set; }
    }

    public class AssetResult
    {
        public AssetResult()
        { }

        /// <summary>
        /// Only the code is set; LivePrice and HistoricalPrices stay null until the caller fills
        /// them.
        /// </summary>
        public AssetResult(string assetCode)
        {
            AssetCode = assetCode;
        }

        public string AssetCode { get; set; }

        public LivePrice LivePrice { get; set; }

        public HistoricalPrice[] HistoricalPrices { get; set; }
    }

    public class HistoricalPrice
    {
        public HistoricalPrice()
        { }

        /// <summary>
        /// Arguments go price first, then date, then price date; both dates are kept as strings.
        /// </summary>
        public HistoricalPrice(double price, string date, string priceDate)
        {
            Price = price;
            Date = date;
            PriceDate = priceDate;
        }

        public double Price { get; set; }

        public string Date { get; set; }

        public string PriceDate { get; set; }
    }

    public class LivePrice
    {
        public double Price { get; set; }

        public long Time { get; set; }
    }
}
