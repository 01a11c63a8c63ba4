/*
 * Works out profit or loss against a past valuation. The comparison type picks a target date, and
 * the first valuation in list order dated no earlier than the day before that target supplies the
 * reference value. It returns false with a zero result when the list is empty or no entry is late
 * enough.
 */
using System;
using System.Collections.Generic;
using ValtaVik.Models.HistoricalData;
using SolroTor.Shared.Extensions;

namespace ValtaVik.ViewModels.Dashboard
{
    public static class PriceComparisonHelpers
    {
        public static bool TryGetComparisonPnl(IReadOnlyList<AssetValuation> valuations, PricesComparisonType comparisonType, double sum, out double pnl, out DateTime comparisonDate)
        {
            if (valuations.Count == 0)
            {
                pnl = 0;
                comparisonDate = DateTime.Today;
                return false;
            }

            comparisonDate = DateTime.Today;

            switch (comparisonType)
            {
                case PricesComparisonType.Last30Days:
                    // These are calendar months, not day counts. AddMonths clamps to the month's
                    // last valid day, so the 31st of a month maps to the 30th when the month
                    // before has 30 days.
                    comparisonDate = comparisonDate.AddMonths(-1);
                    break;
                case PricesComparisonType.Last90Days:
                    comparisonDate = comparisonDate.AddMonths(-3);
                    break;
                case PricesComparisonType.Last180Days:
                    comparisonDate = comparisonDate.AddMonths(-6);
                    break;
                case PricesComparisonType.Last365Days: //Last year
                    comparisonDate = comparisonDate.AddYears(-1);
                    break;
                case PricesComparisonType.Lifetime:
                    // Lifetime takes the date of the first list entry as its target.
                    comparisonDate = valuations[0].Date;
                    break;
                case PricesComparisonType.StartOfMonth:
                    comparisonDate = new DateTime(comparisonDate.Year, comparisonDate.Month, 1);
                    break;
                case PricesComparisonType.StartOfWeek:
                    comparisonDate = DateTimeExtensions.LastDayOfWeekBefore(comparisonDate.AddDays(1), DayOfWeek.Monday);
                    break;
                case PricesComparisonType.StartOfYear:
                    comparisonDate = new DateTime(comparisonDate.Year, 1, 1);
                    break;
                case PricesComparisonType.Today:
                    break;
            }

            var comparisonDateMinusOneDay = comparisonDate.AddDays(-1);

            //Get the first value that's within 1 days of the comparison date
            for (int i = 0; i < valuations.Count; i++)
            {
                // The one-day slack lets an entry dated the day before the target count. For
                // example, a sum of 1500 and a first qualifying value of 1200 give a pnl of 300,
                // and comparisonDate becomes that entry's date.
                if (valuations[i].Date >= comparisonDateMinusOneDay)
                {
                    comparisonDate = valuations[i].Date;
                    pnl = sum - valuations[i].Value;
                    return true;
                }
            }

            pnl = 0;
            return false;
        }
    }
}
