/*
 * Immutable snapshot published by StoreServiceBase: a subscription state, the type derived from
 * the product id, and the expiry, all fixed in the constructor.
 */
using System;
using SolroTor.Shared.DTO.Accounts;

namespace ValtaVik.Services.Store
{
    public class SubscriptionDetails
    {
        public SubscriptionDetails(SubscriptionState subscriptionState, SubscriptionType subscriptionType, DateTime expiryDate)
        {
            SubscriptionState = subscriptionState;
            SubcriptionType = subscriptionType;
            ExpiryDate = expiryDate;
        }

        public SubscriptionState SubscriptionState { get; }
        public SubscriptionType SubcriptionType { get; }
        public DateTime ExpiryDate { get; }
    }
}
