/*
 * Lists each ShowNameOrTickers value, in a fixed order, with the text shown for it; the list is
 * built once and every caller shares it.
 */
using System.Collections.Generic;
using ValtaVik.Models.Settings;

namespace ValtaVik.Utilities.StaticData
{
    /// <summary>
    /// A value added to ShowNameOrTickers needs an entry here too, or this list will not contain
    /// it.
    /// </summary>
    public static class ShowNamesOrTickersHelper
    {
        /// <summary>
        /// The choices of a portfolio's name column, one for each value of ShowNameOrTickers.
        /// </summary>
        public static IReadOnlyList<ShowNamesOrTickersViewModel> ShowNamesOrTickersValues { get; } = new List<ShowNamesOrTickersViewModel>
        {
            new ShowNamesOrTickersViewModel(ShowNameOrTickers.ShowNames, "Names"),
            new ShowNamesOrTickersViewModel(ShowNameOrTickers.TickersForStocks, "Tickers for stocks"),
            new ShowNamesOrTickersViewModel(ShowNameOrTickers.TickersForCrypto, "Tickers for crypto"),
            new ShowNamesOrTickersViewModel(ShowNameOrTickers.TickersForStocksAndCrypto, "Tickers for stocks and crypto")
        };
    }
}
