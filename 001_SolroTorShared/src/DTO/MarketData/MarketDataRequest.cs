/*
 * Batches several asset price requests under one installation id.
 */
namespace SolroTor.Shared.DTO.MarketData
{
    public class MarketDataRequest
    {
        public string InstallationId { get; set; }
        public AssetRequest[] AssetRequests { get; set; }
    }
}
