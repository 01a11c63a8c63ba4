/*
 * Holds one asset price with the day it applies to (Date) and when it was quoted (PriceDate);
 * IsLive is true when PriceDate is later, for example 14:30 on a day dated midnight.
 */
using System;

namespace ValtaVik.Services.MarketDataService
{
    public class PricePoint
    {
        public PricePoint(double price, DateTime date, DateTime priceDate)
        {
            Price = price;
            Date = date;
            PriceDate = priceDate;
        }

        public double Price { get; }
        public DateTime Date { get; }
        public DateTime PriceDate { get; }

        public bool IsLive => PriceDate > Date;
    }
}
