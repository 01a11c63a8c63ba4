/*
 * Tracks an app-store subscription across the device store, local settings and the app's server,
 * and publishes the result as reactive properties. A purchase runs through TryMakePurchase. That
 * method saves the receipt in settings and acknowledges it with the store.
 * TryRefreshServerVerification then uploads the last receipt and stores the server's validation.
 * RestorePurchases uploads store purchases not yet recorded in the local database cache.
 * InitializeAsync, RestorePurchases and a successful TryMakePurchase each end in
 * UpdateIsPremiumSubscriptionFromLocalData. That method reads only settings and pushes a
 * SubscriptionDetails into the subject behind both public properties. Subclasses supply the store
 * name, bundle name, platform and purchase verification.
 */
using Plugin.InAppBilling;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using SolroTor.Shared.DTO.Accounts;
using SolroTor.Shared.DTO;
using ValtaVik.Database.Application;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Services.Utilities;
using SolroTor.Shared.Extensions;

namespace ValtaVik.Services.Store
{
    public abstract class StoreServiceBase : IStoreService, IInAppBillingVerifyPurchase
    {
        private readonly ISettings _settings;
        private readonly IApplicationDatabase _applicationDatabase;
        private readonly ISessionService _sessionService;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Single source for both public properties. Each call to
        /// UpdateIsPremiumSubscriptionFromLocalData pushes one value into it.
        /// </summary>
        private readonly Subject<SubscriptionDetails> _subscriptionDetails = new Subject<SubscriptionDetails>();

        private static readonly ILog Log = new Log<StoreServiceBase>();

        public abstract string StoreName { get; }
        /// <summary>
        /// Goes into every Receipt built here, for new purchases and for restored ones alike.
        /// </summary>
        public abstract string AppBundleName { get; }
        public abstract bool SupportsSubscriptionSwitching { get; }

        /// <summary>
        /// Sent with each receipt upload request, alongside the installation id.
        /// </summary>
        protected abstract Platform Platform { get; }

        public StoreServiceBase(
            ISettings settings,
            IHttpClientFactory httpClientFactory,
            IApplicationDatabase applicationDatabase,
            ISessionService sessionService)
        {
            _applicationDatabase = applicationDatabase;
            _sessionService = sessionService;
            _settings = settings;
            _httpClientFactory = httpClientFactory;
            ((SessionService)_sessionService).SetStoreService(this);

            // True only when the last published state is exactly Active; Expired,
            // PendingAcknowledgment and PendingServerVerification all give false.
            IsPremiumSubscription = new ReadOnlyReactiveProperty<bool>(_subscriptionDetails
                .Select(x => x.SubscriptionState == SubscriptionState.Active));

            SubscriptionDetails = new ReadOnlyReactiveProperty<SubscriptionDetails>(_subscriptionDetails);
        }

        public async Task InitializeAsync()
        {
            // Publishes the cached state first, so subscribers get a value before any network
            // call. It publishes again after the refresh, which may have rewritten settings.
            UpdateIsPremiumSubscriptionFromLocalData();

            await TryRefreshServerVerification();

            UpdateIsPremiumSubscriptionFromLocalData();
        }

        public ReadOnlyReactiveProperty<bool> IsPremiumSubscription { get; }
        public ReadOnlyReactiveProperty<SubscriptionDetails> SubscriptionDetails { get; }

        public async Task RestorePurchases()
        {
            Log.Info("Restoring purchases");

            try
            {
                // Load the current iap purchases owned by the user
                var iapPurchases = await GetPurchases();

                // Each purchase is logged on its own line, numbered from 1; for example, the
                // second of three shows as 2/3.
                for (var i = 0; i < iapPurchases.Count; i++)
                {
                    var purchase = iapPurchases[i];
                    Log.Info($"Purchase {i + 1}/{iapPurchases.Count}: {ToString(purchase)}");
                }

                // Of this list, determine the ones that are new ie haven't been sent to
                // server yet
                var unknownPurchases = new List<InAppBillingPurchase>();
                // A purchase counts as sent when any cache entry exists for its Id. With no
                // unknown purchases the request still goes out, with an empty Receipts array.
                foreach (var purchase in iapPurchases)
                {
                    var isSentToServer = await IsPurchaseSentToServer(purchase);
                    if (!isSentToServer)
                        unknownPurchases.Add(purchase);
                }

                var request = new UploadReceiptsRequest
                {
                    InstallationId = _sessionService.InstallationId,
                    Platform = Platform,
                    Receipts = unknownPurchases.Select(ToReceipt).ToArray(),
                };

                var httpClient = _httpClientFactory
                    .GetHttpClient<UploadReceiptsRequest, UploadReceiptsResponse>(Config.SubscriptionReceiptUpload);
                var response = await httpClient.Post(request);

                // Now update the database so we know that all the unknown ones have been now exist on the server
                foreach (var purchase in unknownPurchases)
                {
                    // Marked only after Post returns. If the upload throws, the catch skips this
                    // loop and the same purchases are retried on the next restore.
                    await _applicationDatabase.SaveSubscriptionCache(new SubscriptionCache(purchase.Id, true));
                }

                UpdateSubscriptionStateFromServerResponse(response);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, including those GetPurchases throws when
                // billing is unsupported or unreachable; the refresh below still runs.
                Log.Error("Error restoring purchases " + ex.Message, ex);
            }

            // Re-sends the last stored receipt whether or not the restore upload succeeded, then
            // publishes.
            await TryRefreshServerVerification();
            UpdateIsPremiumSubscriptionFromLocalData();
        }

        /// <summary>
        /// Copies the server's validation and receipt into settings and saves them. The state falls
        /// back to None when the response carries no validation. For example, a null
        /// ReceiptValidation gives SubscriptionState None, and the published details become None as
        /// well.
        /// </summary>
        private void UpdateSubscriptionStateFromServerResponse(UploadReceiptsResponse serverResponse)
        {
            if (serverResponse is null)
                return;

            if (_settings.SubscriptionInfo is null)
            {
                // A record created from a server response starts as acknowledged, so
                // TryRefreshServerVerification will not try to acknowledge the receipt the server
                // returned.
                _settings.SubscriptionInfo = new SubscriptionInfo { IsLastPurchaseAcknowledged = true };
            }

            _settings.SubscriptionInfo.ReceiptValidation = serverResponse.ReceiptValidation;
            // Replaces the local receipt with the server's; TryRefreshServerVerification uploads
            // this receipt on later runs.
            _settings.SubscriptionInfo.LastReceipt = serverResponse.Receipt;
            _settings.SubscriptionInfo.SubscriptionState =
                serverResponse.ReceiptValidation?.State ?? SubscriptionState.None;

            _settings.Save();
        }

        /// <summary>
        /// Converts a store purchase into the upload form, tagged with the subclass's bundle name.
        /// </summary>
        private Receipt ToReceipt(InAppBillingPurchase purchase)
        {
            return new Receipt(AppBundleName, purchase.ProductId, purchase.Id, purchase.Payload, purchase.PurchaseToken);
        }

        private async Task<bool> IsPurchaseSentToServer(InAppBillingPurchase purchase)
        {
            // Only the presence of an entry matters; the flag stored in the entry is not read
            // here.
            var subscriptionCache = await _applicationDatabase.GetSubscriptionCache(purchase.Id);
            if (!(subscriptionCache is null))
            {
                Log.Info($"Subscription {purchase.Id} has been sent to server");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queries the store for the two subscription ids that SubscriptionTypeForProductId
        /// recognises. Failures throw to the caller. The billing connection is closed in finally
        /// whenever Current was obtained.
        /// </summary>
        public async Task<IReadOnlyList<InAppBillingProduct>> GetProductInfo()
        {
            IInAppBilling inAppBilling = null;
            try
            {
                if (!CrossInAppBilling.IsSupported)
                    throw new Exception("It is not supported");

                inAppBilling = CrossInAppBilling.Current;
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                    throw new Exception("Could not connect");

                var result = await inAppBilling.GetProductInfoAsync(ItemType.Subscription,
                    "premium_monthly", "premium_yearly");

                if (result is null)
                    throw new Exception("Got null results");

                var productArray = result.ToArray();

                for (int i = 0; i < productArray.Length; i++)
                {
                    var product = productArray[i];
                    Log.Info($"Found product {i + 1}/{productArray.Length}: {ToString(product)}");
                }

                return productArray;
            }
            finally
            {
                if (!(inAppBilling is null))
                    await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the two product ids; any other id, including null, gives
        /// None.
        /// </summary>
        public SubscriptionType SubscriptionTypeForProductId(string productId)
        {
            switch (productId)
            {
                case "premium_monthly":
                    return SubscriptionType.PremiumMonthly;

                case "premium_yearly":
                    return SubscriptionType.PremiumYearly;
            }

            return SubscriptionType.None;
        }

        /// <summary>
        /// Returns a result instead of throwing. Unsupported billing, no connection and a null
        /// purchase each give their own FailureReason.
        /// </summary>
        public async Task<StorePurchaseOperationResult> TryMakePurchase(string productId)
        {
            IInAppBilling inAppBilling = null;
            try
            {
                if (!CrossInAppBilling.IsSupported)
                    return new StorePurchaseOperationResult(false, FailureReason.NotSupported);

                inAppBilling = CrossInAppBilling.Current;
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                    return new StorePurchaseOperationResult(false, FailureReason.ConnectionError);

                // Passing this makes the plugin call the subclass's VerifyPurchase on the purchase
                // data.
                var purchase = await inAppBilling.PurchaseAsync(
                    productId,
                    ItemType.Subscription,
                    verifyPurchase: this);

                if (purchase is null)
                    return new StorePurchaseOperationResult(false, FailureReason.GotNullPurchaseResult);

                // A new record starts without an acknowledgement flag; it is set to false just
                // below, before the first save.
                if (_settings.SubscriptionInfo is null)
                    _settings.SubscriptionInfo = new SubscriptionInfo();

                // Save the purcahse and acknowledge to prevent refund
                _settings.SubscriptionInfo.LastReceipt = new Receipt(
                    AppBundleName,
                    purchase.ProductId,
                    purchase.Id,
                    purchase.Payload,
                    purchase.PurchaseToken);

                // Saved as unacknowledged before asking the store. If acknowledgement throws or
                // the app stops, TryRefreshServerVerification later finds false and acknowledges
                // the stored token.
                _settings.SubscriptionInfo.IsLastPurchaseAcknowledged = false;
                _settings.SubscriptionInfo.SubscriptionState = SubscriptionState.PendingAcknowledgment;
                _settings.Save();

                Log.Info("Purchase completed successfully " + ToString(purchase));

                // If this throws, the general catch reports GeneralError even though the receipt
                // is already saved as pending.
                _settings.SubscriptionInfo.IsLastPurchaseAcknowledged =
                    await inAppBilling.AcknowledgePurchaseAsync(purchase.PurchaseToken);

                // A false result keeps the state PendingAcknowledgment, which lets the refresh below
                // retry.
                if (_settings.SubscriptionInfo.IsLastPurchaseAcknowledged.Value)
                    _settings.SubscriptionInfo.SubscriptionState = SubscriptionState.PendingServerVerification;

                _settings.Save();

                Log.Info("Purchase acknowledge request completed " + ToString(purchase) +
                         ". Will upload receipt to server");

                // Tell the server about it. 
                await TryRefreshServerVerification();

                // The purchase reports success even if the server upload inside the refresh
                // failed, since the refresh only logs its errors.
                UpdateIsPremiumSubscriptionFromLocalData();

                return new StorePurchaseOperationResult(true);
            }
            catch (InAppBillingPurchaseException ex)
            {
                // Store errors map onto matching FailureReasons; any other exception is logged and
                // reported as GeneralError.
                return StorePurchaseOperationResult(ex);
            }
            catch (Exception ex)
            {
                Log.Error("Error when trying to make a purchase " + ex.Message, ex);
                return StorePurchaseOperationResult(new InAppBillingPurchaseException(PurchaseError.GeneralError));
            }
            finally
            {
                if (!(inAppBilling is null))
                    await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Reads only settings, never the store or the server, and publishes exactly one
        /// SubscriptionDetails per call.
        /// </summary>
        private void UpdateIsPremiumSubscriptionFromLocalData()
        {
            var subscriptionInfo = _settings.SubscriptionInfo;

            Log.Info(subscriptionInfo is null ? "No subscription info found" : subscriptionInfo.ToString());

            SubscriptionDetails subscriptionDetails;

            // Without a server validation nothing counts as premium, even when a local receipt
            // exists as PendingAcknowledgment or PendingServerVerification.
            if (subscriptionInfo is null ||
                subscriptionInfo.ReceiptValidation is null)
            {
                // default gives DateTime.MinValue as the expiry when there is no validation.
                subscriptionDetails = new SubscriptionDetails(SubscriptionState.None, SubscriptionType.None, default);
            }
            else
            {
                var subscriptionState = subscriptionInfo.SubscriptionState;
                // Expiry is checked locally and only for Active, and settings keep Active. For
                // example, an Active receipt that expired yesterday is published as Expired, so
                // IsPremiumSubscription turns false.
                if (subscriptionState == SubscriptionState.Active &&
                    subscriptionInfo.ReceiptValidation.ExpiryTime.ToUtcTime() < DateTime.UtcNow)
                {
                    subscriptionState = SubscriptionState.Expired;
                }

                subscriptionDetails = new SubscriptionDetails(
                    subscriptionState,
                    SubscriptionTypeForProductId(
                        subscriptionInfo.ReceiptValidation.ProductId),
                    subscriptionInfo.ReceiptValidation.ExpiryTime.ToUtcTime());
            }

            Log.Info(
                $"Publishing subscription info: SubscriptionType={subscriptionDetails.SubcriptionType}, Expiry={subscriptionDetails.ExpiryDate.ToUserDate()}");
            _subscriptionDetails.OnNext(subscriptionDetails);
        }

        /// <summary>
        /// Needs a stored receipt; without one it returns before publishing anything.
        /// </summary>
        private async Task TryRefreshServerVerification()
        {
            var subscriptionInfo = _settings.SubscriptionInfo;
            if (subscriptionInfo?.LastReceipt is null)
                return;

            // Ensure we are acknowledged..
            if (subscriptionInfo.IsLastPurchaseAcknowledged.HasValue &&
                !(subscriptionInfo.IsLastPurchaseAcknowledged.Value) &&
                !(subscriptionInfo.LastReceipt is null))
            {
                var acknowledged = await AcknowledgePurchase(subscriptionInfo.LastReceipt.Token);
                if (!acknowledged)
                {
                    Log.Error("Token unacknowledged and failed to acknowledge");
                    return;
                }

                // AcknowledgePurchase returns true once the call completes, even if the store
                // returned false; the state is still set to PendingServerVerification here.
                subscriptionInfo.SubscriptionState = SubscriptionState.PendingServerVerification;
                _settings.Save();
            }

            // Try send the verification to the server
            try
            {
                // Sends only the single last stored receipt, unlike RestorePurchases, which sends
                // every unknown store purchase.
                var request = new UploadReceiptsRequest
                {
                    InstallationId = _sessionService.InstallationId,
                    Platform = Platform,
                    Receipts = new[] { subscriptionInfo.LastReceipt }
                };

                var httpClient =
                    _httpClientFactory.GetHttpClient<UploadReceiptsRequest, UploadReceiptsResponse>(Config
                        .SubscriptionReceiptUpload);

                // Post to server
                var serverResponse = await httpClient.Post(request);
                UpdateSubscriptionStateFromServerResponse(serverResponse);

                Log.Info(
                    $"Got subscription verification response from server, new subscription info: {subscriptionInfo}");
            }
            catch (Exception ex)
            {
                // Upload errors are logged and swallowed so the method still reaches the final
                // publish.
                Log.Error("Exception when trying to refresh server subscription verification " + ex.Message, ex);
            }

            UpdateIsPremiumSubscriptionFromLocalData();
        }

        /// <summary>
        /// Connects to billing, asks the store to acknowledge the token, saves the store's answer
        /// in settings and disconnects. Unsupported billing, a failed connection or an exception
        /// each give false after logging.
        /// </summary>
        public async Task<bool> AcknowledgePurchase(string token)
        {
            IInAppBilling inAppBilling = null;
            try
            {
                if (!CrossInAppBilling.IsSupported)
                {
                    Log.Error("In app billing not supported");
                    return false;
                }

                inAppBilling = CrossInAppBilling.Current;
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                {
                    Log.Error("Failed to connect to billing");
                    return false;
                }

                _settings.SubscriptionInfo.IsLastPurchaseAcknowledged =
                    await inAppBilling.AcknowledgePurchaseAsync(token);

                _settings.Save();

                Log.Info($"Purchase acknowledge request for token {token} completed");

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error when trying to acknowledge purchase token " + ex.Message, ex);
                return false;
            }
            finally
            {
                if (!(inAppBilling is null))
                    await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Fetches the store's subscription purchases as an array. It throws on unsupported
        /// billing, a failed connection or a null result, leaving RestorePurchases to catch.
        /// </summary>
        private async Task<IReadOnlyList<InAppBillingPurchase>> GetPurchases()
        {
            IInAppBilling inAppBilling = null;
            try
            {
                if (!CrossInAppBilling.IsSupported)
                    throw new Exception("It is not supported");

                inAppBilling = CrossInAppBilling.Current;
                var connected = await inAppBilling.ConnectAsync();
                if (!connected)
                    throw new Exception("Could not connect");

                var result = await inAppBilling.GetPurchasesAsync(ItemType.Subscription);

                if (result is null)
                    throw new Exception("Got null results");

                return result.ToArray();
            }
            finally
            {
                if (!(inAppBilling is null))
                    await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Maps each listed plugin PurchaseError to the FailureReason of the same name; any other
        /// value gives UnknownError. Every result built here is a failure.
        /// </summary>
        private static StorePurchaseOperationResult StorePurchaseOperationResult(
            InAppBillingPurchaseException billingException)
        {
            switch (billingException.PurchaseError)
            {
                case PurchaseError.AppStoreUnavailable:
                    return new StorePurchaseOperationResult(false, FailureReason.AppStoreUnavailable);
                case PurchaseError.AlreadyOwned:
                    return new StorePurchaseOperationResult(false, FailureReason.AlreadyOwned);
                case PurchaseError.BillingUnavailable:
                    return new StorePurchaseOperationResult(false, FailureReason.BillingUnavailable);
                case PurchaseError.DeveloperError:
                    return new StorePurchaseOperationResult(false, FailureReason.DeveloperError);
                case PurchaseError.FeatureNotSupported:
                    return new StorePurchaseOperationResult(false, FailureReason.FeatureNotSupported);
                case PurchaseError.GeneralError:
                    return new StorePurchaseOperationResult(false, FailureReason.GeneralError);
                case PurchaseError.InvalidProduct:
                    return new StorePurchaseOperationResult(false, FailureReason.InvalidProduct);
                case PurchaseError.ItemUnavailable:
                    return new StorePurchaseOperationResult(false, FailureReason.ItemUnavailable);
                case PurchaseError.NotOwned:
                    return new StorePurchaseOperationResult(false, FailureReason.NotOwned);
                case PurchaseError.UserCancelled:
                    return new StorePurchaseOperationResult(false, FailureReason.UserCancelled);
                case PurchaseError.PaymentNotAllowed:
                    return new StorePurchaseOperationResult(false, FailureReason.PaymentNotAllowed);
                case PurchaseError.PaymentInvalid:
                    return new StorePurchaseOperationResult(false, FailureReason.PaymentInvalid);
                case PurchaseError.ProductRequestFailed:
                    return new StorePurchaseOperationResult(false, FailureReason.ProductRequestFailed);
                case PurchaseError.RestoreFailed:
                    return new StorePurchaseOperationResult(false, FailureReason.RestoreFailed);
                case PurchaseError.ServiceUnavailable:
                    return new StorePurchaseOperationResult(false, FailureReason.ServiceUnavailable);
                case PurchaseError.ServiceDisconnected:
                    return new StorePurchaseOperationResult(false, FailureReason.ServiceDisconnected);
                case PurchaseError.ServiceTimeout:
                    return new StorePurchaseOperationResult(false, FailureReason.ServiceTimeout);
                default:
                    return new StorePurchaseOperationResult(false, FailureReason.UnknownError);
            }
        }

        /// <summary>
        /// Formats a purchase for log lines, showing TransactionDateUtc through ToUserDate.
        /// </summary>
        private static string ToString(InAppBillingPurchase purchase)
        {
            return $"ProductId={purchase.ProductId}, Id={purchase.Id}, Payload={purchase.Payload}, SubscriptionState={purchase.State}, TransactionDateUtc={purchase.TransactionDateUtc.ToUserDate()}," +
                $"ConsumptionState={purchase.ConsumptionState}, AutoRenewing={purchase.AutoRenewing}, IsAcknowledged={purchase.IsAcknowledged}, PurchaseToken={purchase.PurchaseToken}";
        }

        /// <summary>
        /// Formats the product fields on one line for the GetProductInfo log.
        /// </summary>
        private static string ToString(InAppBillingProduct product)
        {
            return $"ProductId={product.ProductId}, Name={product.Name}, LocalizedPrice={product.LocalizedPrice}," +
                $" CurrencyCode={product.CurrencyCode}, Description={product.Description}," +
                $" LocalizedIntroductoryPrice={product.LocalizedIntroductoryPrice}, FreeTrialPeriod={product.FreeTrialPeriod}, HasIntroductoryPrice={product.HasIntroductoryPrice}," +
                $" IntroductoryPriceCycles={product.IntroductoryPriceCycles}, IntroductoryPricePeriod={product.IntroductoryPricePeriod}, IconUrl={product.IconUrl}, OriginalPrice={product.OriginalPrice}, " +
                $"MicrosIntroductoryPrice={product.MicrosIntroductoryPrice}, MicrosOriginalPriceAmount={product.MicrosOriginalPriceAmount}, MicrosPrice={product.MicrosPrice}";
        }

        /// <summary>
        /// Each store subclass supplies the check that TryMakePurchase hands to the plugin through
        /// verifyPurchase: this.
        /// </summary>
        public abstract Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }
}
