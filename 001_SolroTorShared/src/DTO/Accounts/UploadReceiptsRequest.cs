/*
 * Groups receipts with the installation id and platform they come from.
 */
namespace SolroTor.Shared.DTO.Accounts
{
    public class UploadReceiptsRequest
    {
        public string InstallationId { get; set; }
        public Platform Platform { get; set; }
        public Receipt[] Receipts { get; set; }
    }
}
