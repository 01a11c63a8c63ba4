/*
 * In-app store contract built on Plugin.InAppBilling: store and bundle names, initialisation,
 * reactive premium and subscription state, product info, purchases by product id, mapping product
 * ids to SubscriptionType, and restoring purchases. SubscriptionType lists None and FreeLifetime
 * alongside monthly and yearly premium.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Reactive.Bindings;

namespace ValtaVik.Services.Store
{
    public enum SubscriptionType
    {
        None,
        PremiumMonthly,
        PremiumYearly,
        FreeLifetime
    }
    
    public interface IStoreService
    {
        string StoreName { get; }
        string AppBundleName { get; }
        bool SupportsSubscriptionSwitching { get; }
        
        Task InitializeAsync();

        /// <summary>
        /// Typed as the concrete ReadOnlyReactiveProperty class, unlike the
        /// IReadOnlyReactiveProperty interface used by the other services.
        /// </summary>
        ReadOnlyReactiveProperty<bool> IsPremiumSubscription { get; }
        ReadOnlyReactiveProperty<SubscriptionDetails> SubscriptionDetails { get; }
        
        Task<IReadOnlyList<InAppBillingProduct>> GetProductInfo();
        Task<StorePurchaseOperationResult> TryMakePurchase(string productId);
        SubscriptionType SubscriptionTypeForProductId(string productId);
        Task RestorePurchases();
    }
}
