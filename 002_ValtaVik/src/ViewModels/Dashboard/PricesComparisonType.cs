/*
 * Price comparison baselines: calendar-anchored periods and Lifetime first, then fixed rolling day
 * windows.
 */
namespace ValtaVik.ViewModels.Dashboard
{
    public enum PricesComparisonType
    {
        Today,
        StartOfWeek,
        StartOfMonth,
        StartOfYear,
        Lifetime,
        
        Last30Days,
        Last90Days,
        Last180Days,
        Last365Days
    }
}
