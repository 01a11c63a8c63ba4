/*
 * Subscription record kept in settings: the last store receipt, whether it was acknowledged, the
 * server's validation and the current state. ToString formats all four for logging.
 */
using System;
using SolroTor.Shared.DTO.Accounts;

namespace ValtaVik.Services.Store
{
    [Serializable]
    public class SubscriptionInfo
    {
        public SubscriptionState SubscriptionState { get; set; }
        public ReceiptValidation ReceiptValidation { get; set; }
        public Receipt LastReceipt { get; set; }
        public bool? IsLastPurchaseAcknowledged { get; set; }

        public override string ToString()
        {
            return $"SubscriptionState={SubscriptionState}, ReceiptValidation=({ReceiptValidation}), LastReceipt=({LastReceipt}), IsLastPurchaseAcknowledged={IsLastPurchaseAcknowledged}";
        }
    }
}
