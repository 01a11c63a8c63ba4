/*
 * Immutable total with its currency and a time; net worth fills the time with the latest price
 * fetch time.
 */
using System;

namespace ValtaVik.Models.HistoricalData
{
    public class ValuationDetails
    {
        public ValuationDetails(double amount, string currency, DateTime date)
        {
            Amount = amount;
            Currency = currency;
            Date = date;
        }

        public double Amount { get; }
        public string Currency { get; }
        public DateTime Date { get; }
    }
}
