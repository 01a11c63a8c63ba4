/*
 * Reasons a store purchase or restore can fail, from connection and service problems to billing,
 * product, payment and ownership errors and user cancellation.
 */
namespace ValtaVik.Services.Store
{
    public enum FailureReason
    {
        NotSupported,
        GotNullPurchaseResult,
        ConnectionError,
        GeneralError,
        AlreadyOwned,
        BillingUnavailable,
        AppStoreUnavailable,
        DeveloperError,
        FeatureNotSupported,
        PaymentInvalid,
        InvalidProduct,
        ItemUnavailable,
        NotOwned,
        PaymentNotAllowed,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        ServiceDisconnected,
        ServiceTimeout,
        UnknownError,
        UserCancelled
    }
}
