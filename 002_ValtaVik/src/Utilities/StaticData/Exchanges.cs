using System.Collections.Generic;

namespace ValtaVik.Utilities.StaticData
{
    public static class Exchanges
    {
        /// <summary>
        /// Display names of the exchanges the market data server trades on, by exchange code.
        /// </summary>
        public static IReadOnlyDictionary<string, string> All { get; } = new Dictionary<string, string>
        {
            { "NASDAQ", "Nasdaq" },
            { "NYSE", "New York Stock Exchange" },
            { "LSE", "London Stock Exchange" },
            { Currencies.CryptoExchange, "Cryptocurrency" }
        };

        /// <summary>
        /// Falls back to the code itself when the exchange has no display name.
        /// </summary>
        public static string ExchangeCodeToFriendlyName(string exchangeCode)
        {
            return exchangeCode != null && All.TryGetValue(exchangeCode, out var name) ? name : exchangeCode;
        }
    }
}
