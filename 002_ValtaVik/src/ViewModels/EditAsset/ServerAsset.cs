/*
 * Plain data holder for an asset's code, name, exchange, last price and currency, with no logic.
 */
namespace ValtaVik.ViewModels.EditAsset
{
    public class ServerAsset
    {
        public string TradingExchangeCode { get; set; }
        public string TradingExchangeName { get; set; }
        public string Name { get; set; }
        public string AssetCode { get; set; }
        public double LastPrice { get; set; }
        public string Currency { get; set; }
    }
}
