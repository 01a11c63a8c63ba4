/*
 * Maps one asset entry from the server's JSON onto these properties using the names in the
 * JsonProperty attributes. latestPriceDate is read through CustomDateTimeConverter instead of
 * Json.NET's default date handling. Under Json.NET's defaults, a missing number stays 0 and a
 * missing string stays null.
 */
using Newtonsoft.Json;
using ValtaVik.Utilities.Converters;
using System;

namespace ValtaVik.Services.MarketDataService
{
    public class ServerAssetDto
    {
        [JsonProperty("fullCode")]
        public string FullCode { get; set; }
        [JsonProperty("exchangeName")]
        public string ExchangeName { get; set; }
        [JsonProperty("assetCode")]
        public string AssetCode { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("latestPrice")]
        public double LatestPrice { get; set; }
        [JsonConverter(typeof(CustomDateTimeConverter))]
        [JsonProperty("latestPriceDate")]
        public DateTime LatestPriceDate { get; set; }
        [JsonProperty("relevance")]
        public int Relevance { get; set; }
        [JsonProperty("currency")]
        public string Currency{ get; set; }
    }
}
