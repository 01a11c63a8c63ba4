/*
 * Asks for one asset's prices over a from/to date range, with a flag to include its live price.
 */
namespace SolroTor.Shared.DTO.MarketData
{
    public class AssetRequest
    {
        public string Code { get; set; }
        public bool IncludeLive { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }
}
