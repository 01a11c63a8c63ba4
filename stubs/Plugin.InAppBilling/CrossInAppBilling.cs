// Stand-in for Plugin.InAppBilling (the store; not served here): answers unpaid. It sells
// premium_monthly and premium_yearly at fixed prices, holds no purchases, and every purchase fails
// with PurchaseError.UserCancelled, thrown as InAppBillingPurchaseException (what StoreServiceBase
// catches and maps). Only a test's own call, SetPurchaseForTest, gives it a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly object Gate = new object();
        static readonly List<string> Requested = new List<string>();
        static InAppBillingPurchase _purchase;

        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new HeadlessStore();

        /// <summary>
        /// Test only: the store holds this purchase (null: none again). GetPurchasesAsync lists it,
        /// and PurchaseAsync of its product returns it if the caller's verifyPurchase accepts it.
        /// </summary>
        public static void SetPurchaseForTest(InAppBillingPurchase purchase)
        {
            lock (Gate)
                _purchase = purchase;
        }

        /// <summary>The product ids PurchaseAsync was asked for, in order.</summary>
        public static IReadOnlyList<string> RequestedPurchases
        {
            get { lock (Gate) return Requested.ToArray(); }
        }

        public static void ClearRequestedPurchasesForTest()
        {
            lock (Gate)
                Requested.Clear();
        }

        sealed class HeadlessStore : IInAppBilling
        {
            static readonly InAppBillingProduct[] Products =
            {
                Product("premium_monthly", "Premium (monthly)", "$2.99", 2_990_000),
                Product("premium_yearly", "Premium (yearly)", "$24.99", 24_990_000),
            };

            static InAppBillingProduct Product(string id, string name, string price, long micros) =>
                new InAppBillingProduct
                {
                    ProductId = id,
                    Name = name,
                    Description = name,
                    LocalizedPrice = price,
                    CurrencyCode = "USD",
                    MicrosPrice = micros,
                    OriginalPrice = price,
                    MicrosOriginalPriceAmount = micros,
                };

            public Task<bool> ConnectAsync() => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult<IEnumerable<InAppBillingProduct>>(
                    Products.Where(p => productIds.Contains(p.ProductId)).ToArray());

            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                lock (Gate)
                    return Task.FromResult<IEnumerable<InAppBillingPurchase>>(
                        _purchase is null ? new InAppBillingPurchase[0] : new[] { _purchase });
            }

            public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
            {
                InAppBillingPurchase purchase;
                lock (Gate)
                {
                    Requested.Add(productId);
                    purchase = _purchase;
                }

                // Nobody pays here: the user "cancels" the store's sheet.
                if (purchase is null || purchase.ProductId != productId)
                    throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);

                // A test's purchase is checked as a store's would be; there is no store signature here.
                if (verifyPurchase != null &&
                    !await verifyPurchase.VerifyPurchase(purchase.Payload, string.Empty, purchase.ProductId, purchase.Id))
                    return null;

                return purchase;
            }

            public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
            {
                lock (Gate)
                {
                    if (_purchase is null || _purchase.PurchaseToken != purchaseToken)
                        return Task.FromResult(false);

                    _purchase.IsAcknowledged = true;
                    return Task.FromResult(true);
                }
            }
        }
    }
}
