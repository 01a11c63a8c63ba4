/*
 * Carries one store purchase receipt as five string fields. It has a parameterless constructor and
 * one that sets all five, and ToString prints every field.
 */
namespace SolroTor.Shared.DTO.Accounts
{
    public class Receipt
    {
        public Receipt()
        { }

        public Receipt(string bundleId, string productId, string transactionId, string developerPayload, string token)
        {
            BundleId = bundleId;
            ProductId = productId;
            TransactionId = transactionId;
            DeveloperPayload = developerPayload;
            Token = token;
        }

        public string BundleId { get; set; }
        public string ProductId { get; set; }
        public string TransactionId { get; set; }
        public string DeveloperPayload { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// Token and DeveloperPayload are included as they are, so the result carries the full
        /// receipt contents.
        /// </summary>
        public override string ToString()
        {
            return $"BundleId={BundleId}, ProductId={ProductId}, TransactionId={TransactionId}, DeveloperPayload={DeveloperPayload}, Token={Token}";
        }
    }
}
