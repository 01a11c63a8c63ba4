// Stand-in for Plugin.InAppBilling (the store; not served here): the types the app names, with the
// members it reads. The store itself is in CrossInAppBilling.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Only Subscription exists here; the library's ItemType also has InAppPurchase, so a one-time
    /// product cannot be named with this enum.
    /// </summary>
    public enum ItemType
    {
        Subscription
    }

    /// <summary>
    /// Only two states exist here, and an unset State reads as Unknown; the library's PurchaseState
    /// has more, such as Canceled, Refunded and Failed.
    /// </summary>
    public enum PurchaseState
    {
        Unknown,
        Purchased
    }

    public enum ConsumptionState
    {
        NotYetConsumed,
        Consumed
    }

    /// <summary>Why a purchase failed; the app maps each value to its own FailureReason.</summary>
    public enum PurchaseError
    {
        AppStoreUnavailable,
        AlreadyOwned,
        BillingUnavailable,
        DeveloperError,
        FeatureNotSupported,
        GeneralError,
        InvalidProduct,
        ItemUnavailable,
        NotOwned,
        UserCancelled,
        PaymentNotAllowed,
        PaymentInvalid,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        ServiceDisconnected,
        ServiceTimeout
    }

    /// <summary>How the store reports a failed purchase: thrown from PurchaseAsync.</summary>
    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error)
            : base($"The purchase failed: {error}")
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
        public long MicrosPrice { get; set; }
        public string OriginalPrice { get; set; }
        public long MicrosOriginalPriceAmount { get; set; }
        public bool HasIntroductoryPrice { get; set; }
        public string LocalizedIntroductoryPrice { get; set; }
        public long MicrosIntroductoryPrice { get; set; }
        public string IntroductoryPricePeriod { get; set; }
        public int IntroductoryPriceCycles { get; set; }
        public string FreeTrialPeriod { get; set; }
        public string IconUrl { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string Payload { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public bool AutoRenewing { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    /// <summary>The app's check of a purchase's signed data (StoreServiceBase implements it).</summary>
    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
    }
}
