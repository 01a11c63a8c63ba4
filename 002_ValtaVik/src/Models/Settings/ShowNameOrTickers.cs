/*
 * Choices between showing names or tickers per asset kind, each with an explicit integer value.
 */
namespace ValtaVik.Models.Settings
{
    public enum ShowNameOrTickers
    {
        ShowNames = 0,
        TickersForStocks = 1,
        TickersForCrypto = 2,
        TickersForStocksAndCrypto = 3
    }
}
