/*
 * Calls StandInServer's HTTP endpoints directly and checks the rules the app relies on. Historical
 * prices fill every day with the last known price, a reversed date range is empty, and search
 * ignores case. A created support message comes back once, and receipts are refused. Requests go
 * through Post, which serializes with Newtonsoft defaults, sends to the started server's address
 * and fails on a non-success status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolroTor.Shared.DTO.Accounts;
using SolroTor.Shared.DTO.MarketData;
using SolroTor.Shared.DTO.Sessions;
using ValtaVik.Services.MarketDataService;
using Xunit;

namespace ValtaVik.Tests.Server
{
    /// <summary>
    /// The stand-in server's rules that the app's jobs rest on, through its HTTP endpoints, with
    /// JSON written and read by Newtonsoft's defaults as the app does.
    /// </summary>
    public class StandInServerTests
    {
        /// <summary>
        /// One client serves every request in the class, and each request builds its absolute
        /// address from EnsureStarted.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public async Task HistoricalPricesAnswerEveryDayWithTheLastKnownPrice()
        {
            // NYSE:KO has no price on Thu 2025-01-09 (market closed) nor on the weekend after.
            var result = await QueryPrices(new AssetRequest { Code = "NYSE:KO", FromDate = "2025-01-08", ToDate = "2025-01-13" });

            // Each entry pairs the requested Date with the PriceDate whose price it carries. Days
            // without a price take the latest earlier one, so the 9th points back to the 8th and
            // the weekend to the 10th.
            var days = result.HistoricalPrices.Select(x => (x.Date, x.PriceDate)).ToArray();
            Assert.Equal(new[]
            {
                ("2025-01-08", "2025-01-08"), ("2025-01-09", "2025-01-08"), ("2025-01-10", "2025-01-10"),
                ("2025-01-11", "2025-01-10"), ("2025-01-12", "2025-01-10"), ("2025-01-13", "2025-01-13")
            }, days);
            // The 9th must carry the same price as the 8th, not only the same price date.
            Assert.Equal(result.HistoricalPrices[0].Price, result.HistoricalPrices[1].Price);
        }

        [Fact]
        public async Task FromDateAfterToDateIsEmpty()
        {
            var result = await QueryPrices(new AssetRequest { Code = "NYSE:KO", FromDate = "2025-01-13", ToDate = "2025-01-08" });

            Assert.Empty(result.HistoricalPrices);
        }

        [Fact]
        public async Task SearchFindsCodeOrDescriptionIgnoringCase()
        {
            var baseUrl = StandInServer.EnsureStarted();

            // The lowercase aapl must match the code AAPL. COIN under the all category must match
            // Bitcoin by its description rather than its code.
            var byCode = JsonConvert.DeserializeObject<List<ServerAssetDto>>(await Http.GetStringAsync(baseUrl + "assets/stock/aapl?appid=test"));
            var byDescription = JsonConvert.DeserializeObject<List<ServerAssetDto>>(await Http.GetStringAsync(baseUrl + "assets/all/COIN?appid=test"));

            var apple = Assert.Single(byCode);
            Assert.Equal(("NASDAQ", "AAPL", "USD"), (apple.ExchangeName, apple.AssetCode, apple.Currency));
            Assert.Equal("CC:BTC-USD", Assert.Single(byDescription).FullCode);
        }

        [Fact]
        public async Task CreateMessageActionComesBackOnceAsAMessage()
        {
            // The second update reuses the same installation id but sends no actions.
            var action = new UserAction { SessionId = "session-1", Time = 1000, ActionName = KnownMessageActions.CreateMessage, Data1 = "Hello support" };

            var first = await Post<PendingSessionsDto, SessionUpdateResponse>("sessions/update",
                new PendingSessionsDto { InstallationId = "installation-1", Actions = new[] { action } });
            var second = await Post<PendingSessionsDto, SessionUpdateResponse>("sessions/update",
                new PendingSessionsDto { InstallationId = "installation-1" });

            var message = Assert.Single(first.Messages);
            Assert.Equal(("Hello support", "installation-1", "Support"), (message.Content, message.From, message.To));
            // The created message is delivered in the first response only; a later update for the
            // same installation gets none.
            Assert.Empty(second.Messages);
        }

        [Fact]
        public async Task ReceiptIsRefused()
        {
            var receipt = new Receipt("bundle", "premium_monthly", "transaction-1", "", "token-1");

            var response = await Post<UploadReceiptsRequest, UploadReceiptsResponse>("receipts/upload",
                new UploadReceiptsRequest { InstallationId = "installation-1", Receipts = new[] { receipt } });

            // The receipt is refused with state None, yet the response still returns the receipt,
            // as the token check shows.
            Assert.Equal(SubscriptionState.None, response.ReceiptValidation.State);
            Assert.Equal("token-1", response.Receipt.Token);
        }

        private static async Task<AssetResult> QueryPrices(AssetRequest request)
        {
            var response = await Post<MarketDataRequest, MarketDataResponse>("marketdata/query",
                new MarketDataRequest { InstallationId = "installation-1", AssetRequests = new[] { request } });
            // Each query sends one asset request, so exactly one result must come back.
            return Assert.Single(response.Results);
        }

        private static async Task<TResponse> Post<TRequest, TResponse>(string path, TRequest request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync(StandInServer.EnsureStarted() + path, content);
            // A non-success status throws here, so a failing endpoint fails the test before any
            // parsing.
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync());
        }
    }
}
