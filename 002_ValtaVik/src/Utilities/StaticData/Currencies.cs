/*
 * Builds the lookups used to show and pick currencies from one hard-coded list of code/description
 * pairs, and formats amounts with each currency's symbol. The main list feeds the top list, the
 * portfolio maps and the view-model list. The asset maps add the GBX entry to it, so GBX resolves
 * in the asset maps but not in the portfolio maps. ToUserPresentationText reads
 * LowPrecisionDecimalsForCurrency on each call, while ToCryptoPresentationText uses fixed decimal
 * counts. CurrencyViewModel wraps one pair for display with its own joined text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValtaVik.Utilities.StaticData
{
    public static class Currencies
    {
        #region public properties

        /// <summary>
        /// Display strings formed as the code, a space, then the description, for each main-list
        /// entry in list order. GBX is not included.
        /// </summary>
        public static IEnumerable<string> TopCurrencyInfoPresentationText { get; }

        /// <summary>
        /// Maps a display string back to its code. It covers the main list only, so the GBX display
        /// text is not a key here.
        /// </summary>
        public static IDictionary<string, string> PortfolioCurrencyPresentationTextToCode { get; }
        
        /// <summary>
        /// Reverse of the map above over the same entries. Looking up GBX through the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static IDictionary<string, string> PortfolioCodeToCurrencyPresentationText { get; }
        
        /// <summary>
        /// Same shape as the portfolio maps, but built from the main list plus the GBX entry.
        /// </summary>
        public static IDictionary<string, string> AssetCurrencyPresentationTextToCode { get; }
        
        public static IDictionary<string, string> AssetCodeToCurrencyPresentationText { get; }
        
        /// <summary>
        /// GBX amounts are first divided by 100 so they print as pounds. For example, 1234 with
        /// CurrencyCode.GBX becomes 12.34; GBX has no low-precision entry, so N0 gives "12" under
        /// en-US, and the result is the pound sign followed by "12". With pricePrecision the
        /// culture's default format is used, which has no group separators: 1234.56 prints
        /// "1234.56" instead of N0's "1,235". Codes in LowPrecisionDecimalsForCurrency get that
        /// many decimals; any other code gets none.
        /// </summary>
        public static string ToUserPresentationText(double amount, string currency, bool pricePrecision = false)
        {
            if (currency == CurrencyCode.GBX)
                amount /= 100;

            string textDisplay = pricePrecision
                 ? amount.ToString(CultureInfo.CurrentCulture)
                 : LowPrecisionDecimalsForCurrency.TryGetValue(currency, out int precision)
                     ? amount.ToString("N" + precision)
                     : amount.ToString("N0");

            // Each currency puts its symbol either before or after the number. The default case
            // appends a space and the code itself. GBX and GBP share the pound sign, so after
            // scaling both read as pounds. AED and MAD put spaces on both sides of their symbol,
            // which leaves a trailing space in the result.
            switch (currency)
            {
                case CurrencyCode.GBX: return $"\u00A3{textDisplay}";
                case CurrencyCode.GBP: return $"\u00A3{textDisplay}";
                case CurrencyCode.EUR: return $"\u20AC{textDisplay}";
                case CurrencyCode.USD: return $"${textDisplay}";
                case CurrencyCode.CNY: return $"{textDisplay}\u5143"; //元 (RMB)
                case CurrencyCode.JPY: return $"\u00A5{textDisplay}"; //¥
                case CurrencyCode.BGN: return $"{textDisplay}\u043b\u0432"; //лв (English - BGN)
                case CurrencyCode.CZK: return $"{textDisplay}Kč";
                case CurrencyCode.DKK: return $"{textDisplay}kr";
                case CurrencyCode.HRK: return $"{textDisplay}kn";
                case CurrencyCode.GEL: return $"{textDisplay}\u20be"; //₾ (Lari)
                case CurrencyCode.HUF: return $"{textDisplay}ft";
                case CurrencyCode.NOK: return $"{textDisplay}kr";
                case CurrencyCode.PLN: return $"{textDisplay}zł";
                case CurrencyCode.RUB: return $"{textDisplay}\u20BD"; //₽
                case CurrencyCode.RON: return $"{textDisplay}lei";
                case CurrencyCode.SEK: return $"{textDisplay}kr";
                case CurrencyCode.TRY: return $"{textDisplay}\u20BA"; //₺
                case CurrencyCode.UAH: return $"{textDisplay}\u20B4"; //₴
                case CurrencyCode.AED: return $"{textDisplay} \u062f.\u0625 "; //د.إ 
                case CurrencyCode.ILS: return $"{textDisplay}\u20AA"; //₪ (New Shekel)
                case CurrencyCode.KES: return $"{textDisplay}Ksh";
                case CurrencyCode.MAD: return $"{textDisplay} .\u062f.\u0645 "; //.د.م 
                case CurrencyCode.ZAR: return $"{textDisplay}R";
                case CurrencyCode.BDT: return $"{textDisplay}\u09F3"; //৳ (Taka)
                case CurrencyCode.HKD: return $"HK${textDisplay}";
                case CurrencyCode.IDR: return $"{textDisplay}Rp";
                case CurrencyCode.INR: return $"{textDisplay}\u20B9"; //₹
                case CurrencyCode.MYR: return $"{textDisplay}RM";
                case CurrencyCode.PHP: return $"{textDisplay}\u20b1"; //₱
                case CurrencyCode.PKR: return $"{textDisplay}Rs";
                case CurrencyCode.KRW: return $"{textDisplay}\u20A9"; //₩
                case CurrencyCode.LKR: return $"{textDisplay}Rs";
                case CurrencyCode.THB: return $"{textDisplay}\u0E3F"; //฿
                case CurrencyCode.VND: return $"{textDisplay}\u20AB"; //₫
                case CurrencyCode.BTC: return $"\u20bf{textDisplay}"; //₿
                case CurrencyCode.ETH: return $"\u039e{textDisplay}"; //Ξ
                default: return $"{textDisplay} {currency}";
            }
        }

        /// <summary>
        /// Every "-USD" in the code is stripped so that pair codes can match the plain codes; a
        /// null currency throws from Replace. Decimal counts here are fixed and the amount is never
        /// scaled. For example, an unmatched "XYZ-USD" with 1.5 prints "1.500 XYZ" under en-US.
        /// </summary>
        public static string ToCryptoPresentationText(double amount, string currency)
        {
            string currencyWithoutExchange = currency.Replace("-USD", "");
            switch (currencyWithoutExchange)
            {
                case CurrencyCode.BTC: return $"\u20bf{amount:N5}"; //₿
                case CurrencyCode.XMR: return $"\u0271{amount:N4}"; //ɱ
                case CurrencyCode.LTC: return $"\u0141{amount:N4}"; //Ł
                case CurrencyCode.ETH: return $"\u039e{amount:N4}"; //Ξ
                default: return $"{amount:N3} {currencyWithoutExchange}";
            }
        }
        #endregion

        /// <summary>
        /// One view model per main-list entry, in list order, without GBX. This is a mutable List,
        /// so later changes to it are not reflected in AvailableCurrenciesDict, which is built once
        /// from it.
        /// </summary>
        public static List<CurrencyViewModel> AvailableCurrencies { get; }
        
        /// <summary>
        /// Indexed by Code, holding the same view-model instances as AvailableCurrencies.
        /// </summary>
        public static IReadOnlyDictionary<string, CurrencyViewModel> AvailableCurrenciesDict { get; }

        /// <summary>
        /// Runs once, before the first use of any member. Each ToDictionary call throws on a
        /// repeated key, so a duplicate code or a duplicate display text in either list would make
        /// the type fail to initialize. After that, every later access throws
        /// TypeInitializationException.
        /// </summary>
        static Currencies()
        {
            // The joined text is interned, so equal display strings across the lists and maps
            // share one instance.
            string ToPresentationText(KeyValuePair<string, string> codeDescription)
                => string.Intern(codeDescription.Key + " " + codeDescription.Value);

            CryptoExchange = "CC";
            // Only these codes get decimals in ToUserPresentationText. The counts 5 and 4 match
            // the digits ToCryptoPresentationText uses for the same codes.
            LowPrecisionDecimalsForCurrency = new Dictionary<string, int>
            {
                { CurrencyCode.BTC, 5 },
                { CurrencyCode.ETH, 4 }
            };

            // The order of this main list sets the order of TopCurrencyInfoPresentationText and
            // AvailableCurrencies. A new entry here appears in both the portfolio and asset maps.
            var nonBaseCurrencyInfo = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CurrencyCode.USD, "US Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.EUR, "Euro"),
                new KeyValuePair<string, string>(CurrencyCode.GBP, "British Pound"),
                new KeyValuePair<string, string>(CurrencyCode.AUD, "Australian Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.BDT, "Bangladeshi taka"),
                new KeyValuePair<string, string>(CurrencyCode.BTC, "Bitcoin"),
                new KeyValuePair<string, string>(CurrencyCode.BRL, "Brazilian Real"),
                new KeyValuePair<string, string>(CurrencyCode.CAD, "Canadian Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.CLP, "Chillean Peso"),
                new KeyValuePair<string, string>(CurrencyCode.CNY, "Chinese Yuan Renminbi"),
                new KeyValuePair<string, string>(CurrencyCode.COP, "Colombian peso"),
                new KeyValuePair<string, string>(CurrencyCode.HRK, "Croatian Kuna"),
                new KeyValuePair<string, string>(CurrencyCode.CZK, "Czech Koruna"),
                new KeyValuePair<string, string>(CurrencyCode.DKK, "Danish Krone"),
                new KeyValuePair<string, string>(CurrencyCode.AED, "Emirati dirham"),
                new KeyValuePair<string, string>(CurrencyCode.ETH, "Ethereum"),
                new KeyValuePair<string, string>(CurrencyCode.GEL, "Georgian Lari"),
                new KeyValuePair<string, string>(CurrencyCode.HKD, "Hong Kong Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.HUF, "Hungarian Forint"),
                new KeyValuePair<string, string>(CurrencyCode.INR, "Indian Rupee"),
                new KeyValuePair<string, string>(CurrencyCode.IDR, "Indonesian Rupiah"),
                new KeyValuePair<string, string>(CurrencyCode.ILS, "Israeli New Shekel"),
                new KeyValuePair<string, string>(CurrencyCode.JPY, "Japanese Yen"),
                new KeyValuePair<string, string>(CurrencyCode.KES, "Kenyan shilling"),
                new KeyValuePair<string, string>(CurrencyCode.KRW, "South Korean Won"),
                new KeyValuePair<string, string>(CurrencyCode.MYR, "Malaysian Ringgit"),
                new KeyValuePair<string, string>(CurrencyCode.MXN, "Mexican Peso"),
                new KeyValuePair<string, string>(CurrencyCode.MAD, "Moroccan dirham"),
                new KeyValuePair<string, string>(CurrencyCode.NZD, "New Zealand Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.NGN, "Nigerian naira"),
                new KeyValuePair<string, string>(CurrencyCode.NOK, "Norwegian Krone"),
                new KeyValuePair<string, string>(CurrencyCode.PGK, "Papua New Guinean kina"),
                new KeyValuePair<string, string>(CurrencyCode.PKR, "Pakistan Rupee"),
                new KeyValuePair<string, string>(CurrencyCode.PEN, "Peruvian sol"),
                new KeyValuePair<string, string>(CurrencyCode.PHP, "Philippine Peso"),
                new KeyValuePair<string, string>(CurrencyCode.PLN, "Polish Zloty"),
                new KeyValuePair<string, string>(CurrencyCode.RON, "Romanian leu"),
                new KeyValuePair<string, string>(CurrencyCode.RUB, "Russian Ruble"),
                new KeyValuePair<string, string>(CurrencyCode.SGD, "Singapore Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.LKR, "Sri Lankan rupee "),
                new KeyValuePair<string, string>(CurrencyCode.ZAR, "South African Rand"),
                new KeyValuePair<string, string>(CurrencyCode.SEK, "Swedish Krona"),
                new KeyValuePair<string, string>(CurrencyCode.CHF, "Swiss Franc"),
                new KeyValuePair<string, string>(CurrencyCode.TWD, "Taiwan Dollar"),
                new KeyValuePair<string, string>(CurrencyCode.THB, "Thai Baht"),
                new KeyValuePair<string, string>(CurrencyCode.TRY, "Turkish Lira"),
                new KeyValuePair<string, string>(CurrencyCode.VND, "Vietnamese dong"),
                new KeyValuePair<string, string>(CurrencyCode.UAH, "Ukrainian hryvna")
            };

            // This entry is kept out of the portfolio maps and view models and goes only into the
            // asset maps.
            var baseCurrencyInfo = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CurrencyCode.GBX, "British Pence")
            };

            TopCurrencyInfoPresentationText = nonBaseCurrencyInfo.Select(ToPresentationText).ToList();

            PortfolioCurrencyPresentationTextToCode = nonBaseCurrencyInfo.ToDictionary(ToPresentationText, x => x.Key);
            PortfolioCodeToCurrencyPresentationText = nonBaseCurrencyInfo.ToDictionary(x => x.Key, ToPresentationText);

            AvailableCurrencies = nonBaseCurrencyInfo.Select(x => new CurrencyViewModel(x.Key, x.Value)).ToList();
            AvailableCurrenciesDict = AvailableCurrencies.ToDictionary(x => x.Code);
            
            // Concat is enumerated separately for each of the two asset maps, yielding the main
            // entries followed by GBX each time.
            AssetCurrencyPresentationTextToCode = nonBaseCurrencyInfo.Concat(baseCurrencyInfo).ToDictionary(ToPresentationText, x => x.Key);
            AssetCodeToCurrencyPresentationText = nonBaseCurrencyInfo.Concat(baseCurrencyInfo).ToDictionary(x => x.Key, ToPresentationText);
        }

        public static string CryptoExchange;

        /// <summary>
        /// This is public and writable. ToUserPresentationText looks it up on every call, so
        /// entries added or replaced later change how those currencies print.
        /// </summary>
        public static IDictionary<string, int> LowPrecisionDecimalsForCurrency;
    }

    /// <summary>
    /// Display wrapper for one currency. FullDescription joins code and name with " - ", unlike the
    /// single-space text used by the static maps.
    /// </summary>
    public class CurrencyViewModel
    {
        public CurrencyViewModel(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; }

        public string Name { get; }

        public string FullDescription => $"{Code} - {Name}";
    }
}
