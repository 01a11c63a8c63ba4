/*
 * Defines the subscription states a receipt check can report, and a result type that pairs a
 * product id and state with expiry and server times held as millisecond Unix timestamps.
 */
using SolroTor.Shared.Extensions;

namespace SolroTor.Shared.DTO.Accounts
{
    public enum SubscriptionState
    {
        None,
        PendingAcknowledgment,
        PendingServerVerification,
        InGracePeriod,
        Expired,
        Cancelled,
        Active,
        Trial
    }

    public class ReceiptValidation
    {
        public string ProductId { get; set; }
        public SubscriptionState State { get; set; }
        public long ExpiryTime { get; set; }
        public long ServerTime { get; set; }

        public override string ToString()
        {
            // Both times are read as milliseconds since the Unix epoch and turned into UTC
            // DateTime values for display.
            return $"ProductId={ProductId}, SubscriptionState={State}, ExpiryTime={ExpiryTime.ToUtcTime()}, ServerTime={ServerTime.ToUtcTime()}";
        }
    }
}
