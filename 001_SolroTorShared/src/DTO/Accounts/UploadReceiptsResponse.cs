/*
 * Pairs one uploaded receipt with the validation result reported for it.
 */
namespace SolroTor.Shared.DTO.Accounts
{
    public class UploadReceiptsResponse
    {
        public Receipt Receipt { get; set; }
        public ReceiptValidation ReceiptValidation { get; set; }
    }
}
