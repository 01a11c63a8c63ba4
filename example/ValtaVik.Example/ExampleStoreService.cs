using System.Threading.Tasks;
using SolroTor.Shared.DTO;
using ValtaVik.Database.Application;
using ValtaVik.Models;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Services.Utilities;

namespace ValtaVik.Example
{
    /// <summary>
    /// The store of this platform (Google Play on Android).
    /// </summary>
    public class ExampleStoreService : StoreServiceBase
    {
        public ExampleStoreService(ISettings settings, IHttpClientFactory httpClientFactory, IApplicationDatabase applicationDatabase, ISessionService sessionService)
            : base(settings, httpClientFactory, applicationDatabase, sessionService)
        {
        }

        public override string StoreName => "Google Play";

        public override string AppBundleName => "com.valtavik.app";

        public override bool SupportsSubscriptionSwitching => false;

        protected override Platform Platform => Platform.Android;

        /// <summary>
        /// The store's signing key is not on this machine, so no purchase verifies here.
        /// </summary>
        public override Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            return Task.FromResult(false);
        }
    }
}
