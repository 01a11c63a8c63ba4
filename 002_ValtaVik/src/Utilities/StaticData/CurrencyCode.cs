/*
 * Gives each currency code as a string constant whose value equals its own name, so code can name
 * a currency through a checked identifier instead of a literal. Because these are const, each
 * value is copied into every assembly that uses it when that assembly is compiled, so changing a
 * value means rebuilding those assemblies too.
 */
namespace ValtaVik.Utilities.StaticData
{
    /// <summary>
    /// ISO 4217 style currency codes (plus GBX for pence and the crypto codes), each the code itself.
    /// </summary>
    public static class CurrencyCode
    {
        /// <summary>
        /// The constants are in alphabetical order, which has no effect on anything: a code can be
        /// added anywhere in the list, but a second constant with the same name will not compile.
        /// </summary>
        public const string AED = "AED";
        public const string AUD = "AUD";
        public const string BDT = "BDT";
        public const string BGN = "BGN";
        public const string BRL = "BRL";
        /// <summary>
        /// BTC, ETH, LTC and XMR sit among the ISO codes although ISO 4217 has no entry for them,
        /// and nothing here sets them apart from the other codes.
        /// </summary>
        public const string BTC = "BTC";
        public const string CAD = "CAD";
        public const string CHF = "CHF";
        public const string CLP = "CLP";
        public const string CNY = "CNY";
        public const string COP = "COP";
        public const string CZK = "CZK";
        public const string DKK = "DKK";
        public const string ETH = "ETH";
        public const string EUR = "EUR";
        public const string GBP = "GBP";
        public const string GBX = "GBX";
        public const string GEL = "GEL";
        public const string HKD = "HKD";
        public const string HRK = "HRK";
        public const string HUF = "HUF";
        public const string IDR = "IDR";
        public const string ILS = "ILS";
        public const string INR = "INR";
        public const string JPY = "JPY";
        public const string KES = "KES";
        public const string KRW = "KRW";
        public const string LKR = "LKR";
        public const string LTC = "LTC";
        public const string MAD = "MAD";
        public const string MXN = "MXN";
        public const string MYR = "MYR";
        public const string NGN = "NGN";
        public const string NOK = "NOK";
        public const string NZD = "NZD";
        public const string PEN = "PEN";
        public const string PGK = "PGK";
        public const string PHP = "PHP";
        public const string PKR = "PKR";
        public const string PLN = "PLN";
        public const string RON = "RON";
        public const string RUB = "RUB";
        public const string SEK = "SEK";
        public const string SGD = "SGD";
        public const string THB = "THB";
        public const string TRY = "TRY";
        public const string TWD = "TWD";
        public const string UAH = "UAH";
        /// <summary>
        /// Every value is upper case, so an ordinal or default string comparison with a lower-case
        /// "usd" does not match.
        /// </summary>
        public const string USD = "USD";
        public const string VND = "VND";
        public const string XMR = "XMR";
        public const string ZAR = "ZAR";
    }
}
