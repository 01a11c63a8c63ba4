/*
 * Exercises the services App registers, with each test starting its own app through TestApp on a
 * fresh data folder while StandInServer runs. Model changes run on the main thread through
 * TestApp.OnMain, and service calls that need no page are awaited straight from the test thread.
 * The tests cover portfolios kept across RestartAsync, market prices from the server with gaps
 * filled, the store's unpaid state, and a session upload that brings back announcements.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using ValtaVik.Models;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Tests.Server;
using Xunit;

namespace ValtaVik.Tests
{
    /// <summary>
    /// The data and service layer behind the start, as App registers and starts it.
    /// </summary>
    public class ServicesTests
    {
        [Fact]
        public async Task APortfolioWithAManualAssetIsKeptAcrossARestart()
        {
            // The home currency is written into settings before the app starts, as the first
            // launch would have set it.
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            await TestApp.OnMain(async () =>
            {
                var portfolio = app.App.Container.Resolve<IPortfolioRepository>().CreateEmptyPortfolio();
                portfolio.Name.Value = "Savings";
                portfolio.Currency.Value = "EUR";
                // The portfolio is saved first, and the asset is then created from it and saved on
                // its own.
                await portfolio.Save(true);
                var asset = portfolio.CreateEmptyAsset();
                asset.IsManual.Value = true;
                asset.Name.Value = "House";
                asset.Currency.Value = "EUR";
                asset.Quantity.Value = 250000;
                // Save reports success as a bool, so a failed save fails here and not later at the
                // lookup after the restart.
                Assert.True(await asset.Save(true));
            });

            // RestartAsync starts a new App on the same data folder, so only what was persisted
            // can be found.
            var restarted = await app.RestartAsync();
            // Single requires exactly one portfolio after the restart, so a lost save fails here
            // and so does a duplicate.
            var saved = await TestApp.OnMain(() => restarted.App.Container.Resolve<IPortfolioRepository>().GetPortfolios().Single());
            Assert.Equal("Savings", saved.Name.Value);
            var house = saved.Assets.Value.Single();
            Assert.Equal("House", house.Name.Value);
            // The manual asset's quantity comes back as its only valuation, carrying the 250000
            // entered.
            Assert.Equal(250000, (await house.GetAllValuationsAsync()).Single().Quantity);
        }

        [Fact]
        public async Task MarketDataComesFromTheServerWithTheLastPriceOnDaysWithoutTrade()
        {
            var app = await TestApp.StartAsync();
            var marketData = app.App.Container.Resolve<IMarketDataService>();

            // 2025-01-09 had no trade for NASDAQ:AAPL in the server's data.
            var prices = await marketData.GetPrices("NASDAQ:AAPL", new DateTime(2025, 1, 8), new DateTime(2025, 1, 10));

            // Three days are asked for and three prices come back, and the day without trade
            // repeats the first day's 243.15.
            Assert.Equal(new[] { 243.15, 243.15, 240.62 }, prices.Select(x => x.Price));
            // The filled-in entry keeps the date of the price it repeats, the first requested day,
            // not its own day.
            Assert.Equal(new DateTime(2025, 1, 8), prices[1].PriceDate);

            // A device calendar other than the Gregorian one still asks for the same days.
            var deviceCulture = CultureInfo.DefaultThreadCurrentCulture;
            // th-TH defaults to the Thai Buddhist calendar, whose year numbers differ from the
            // Gregorian ones, yet asking for one day must still return one price.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Single(await marketData.GetPrices("NASDAQ:MSFT", new DateTime(2025, 1, 13), new DateTime(2025, 1, 13)));
            }
            finally
            {
                // DefaultThreadCurrentCulture is process-wide, so it is restored in finally to
                // keep the Thai culture out of later tests.
                CultureInfo.DefaultThreadCurrentCulture = deviceCulture;
            }
        }

        [Fact]
        public async Task TheStoreStaysUnpaid()
        {
            var app = await TestApp.StartAsync();
            var store = app.App.Container.Resolve<IStoreService>();

            // InitializeAsync runs before RestorePurchases, and even after a restore the premium
            // flag must stay false.
            await store.InitializeAsync();
            await store.RestorePurchases();

            Assert.False(store.IsPremiumSubscription.Value);
        }

        [Fact]
        public async Task TheSessionUploadBringsAnAnnouncementFromTheServer()
        {
            var app = await TestApp.StartAsync();
            var settings = app.App.Container.Resolve<ISettings>();
            var announcements = app.App.Container.Resolve<IAnnouncementService>();

            // A new installation asks only for announcements from now on; this one asks for all.
            settings.LastAnnouncementFetchTime = 1;
            // sendImmediately makes the upload go out now rather than waiting for a later batch.
            app.App.Container.Resolve<ISessionService>().TrackEvent("AnnouncementsTest", sendImmediately: true);

            // Until polls on the platform until the upload's response has raised the unread count.
            await TestApp.Until(() => announcements.UnreadAnnouncements.Value > 0);
            // The server's record of received actions shows that the tracked event was part of the
            // upload.
            Assert.Contains(StandInServer.Received.Actions, x => x.ActionName == "AnnouncementsTest");
            // An announcement that has just arrived is unread.
            Assert.False(announcements.GetAnnouncements().First().IsRead);
        }
    }
}
