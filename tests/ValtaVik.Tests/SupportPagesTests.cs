/*
 * Tests the announcements and support page and the Help, Debug and About pages, reaching them
 * through the dashboard's bell button and the menu as a user would. Each test starts its own app
 * through TestApp, finds controls in the page tree on the main thread, and checks results against
 * what StandInServer received, the services' own state, and the alerts and opened URIs that
 * HeadlessPlatform records. Eventually polls asynchronous service queries from the test thread,
 * while TestApp.Until polls plain conditions. Dispose resets HeadlessPlatform.AlertAnswer, which
 * some tests set to true so that the alerts they raise are answered yes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Prism.Ioc;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Chat;
using Syncfusion.XForms.TabView;
using ValtaVik.Database.Prices;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Tests.Server;
using ValtaVik.Views;
using ValtaVik.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    /// <summary>
    /// Announcements and the support chat, help, debug and about, opened from the dashboard and the menu.
    /// </summary>
    public class SupportPagesTests : IDisposable
    {
        /// <summary>
        /// The chat shows this first each time it opens, so waiting for it shows that the chat has
        /// loaded.
        /// </summary>
        const string Welcome = "This is the support page. If you have questions, ideas or want to report some bug please let us know.";

        /// <summary>
        /// AlertAnswer is static platform state, and xUnit disposes the test class after each test,
        /// so a yes answer set in one test never carries into the next.
        /// </summary>
        public void Dispose() => HeadlessPlatform.AlertAnswer = false;

        /// <summary>Waits for an asynchronous condition, checked off the main thread.</summary>
        static async Task Eventually(Func<Task<bool>> condition)
        {
            // Checks every 20 ms and fails once the condition has been false 1001 times, about 20
            // seconds of delays in all.
            for (var i = 0; !await condition(); i++)
            {
                Assert.True(i < 1000, "The condition did not hold in time.");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Only visible labels count, so text in hidden parts of the view cannot match.
        /// </summary>
        static Task<string[]> Texts(Element view) =>
            TestApp.OnMain(() => view.Descendants().OfType<Label>().Where(x => x.IsVisible).Select(x => x.Text).ToArray());

        [Fact]
        public async Task AnnouncementsArriveAreReadAndDeletedAndTheChatSendsOnce()
        {
            // The start's session upload asks for every announcement of the server.
            var folder = Directory.CreateTempSubdirectory("valtavik-").FullName;
            // The data folder is pointed to before anything is saved, so the setting written next
            // lands in the folder that StartAsync will then use.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            // A fetch time of 1, rather than the current time a new installation would use, makes
            // the first upload ask for every announcement, and the server holds two.
            new SettingsModel { LastAnnouncementFetchTime = 1 }.Save();
            var app = await TestApp.StartAsync(folder, homeCurrency: "EUR");
            var announcements = app.App.Container.Resolve<IAnnouncementService>();
            await TestApp.Until(() => announcements.UnreadAnnouncements.Value == 2);

            // The dashboard's bell shows the unread mail and opens the page.
            var dashboard = await app.DashboardAsync();
            // The bell is the image button bound to the dashboard's command that opens
            // announcements and support.
            var bell = await TestApp.OnMain(() => dashboard.View.Descendants().OfType<ImageButton>().Single(x => x.Command == dashboard.OpenAnnouncementsAndSupportCommand));
            // The closed-mail image is the bell's sign of unread announcements.
            bool Unread() => ((FileImageSource)bell.Source).File == "MailClosedToolbar.png";
            await TestApp.Until(Unread);
            await TestApp.OnMain(() => bell.SendClicked());
            var page = await app.WaitForPageAsync<AnnouncementsAndSupport>();
            var tabView = await TestApp.OnMain(() => page.Descendants().OfType<SfTabView>().Single());
            // The first tab's title carries the number of announcements.
            Assert.Equal("ANNOUNCEMENTS (2)", await TestApp.OnMain(() => tabView.Items[0].Title));

            // Support tab: the welcome message, then one sent message, shown once after the echo.
            await TestApp.OnMain(() => tabView.SendTabTapped(1));
            var chat = await TestApp.OnMain(() => page.Descendants().OfType<SfChat>().Single());
            await TestApp.Until(() => chat.MessageList.Descendants().OfType<Label>().Any(x => x.Text == Welcome));
            // The message is sent on the main thread, as a typed message would be.
            await TestApp.OnMain(() => chat.SendMessage("Hello from the test"));
            // The server must receive it as a CreateMessage action with the text in Data1.
            await TestApp.Until(() => StandInServer.Received.Actions.Any(x => x.ActionName == "CreateMessage" && x.Data1 == "Hello from the test"));
            var messages = app.App.Container.Resolve<IMessageService>();
            await Eventually(async () => (await messages.GetMessages()).Count == 2);
            // The extra 300 ms lets any duplicate from the server's echo reach the chat before the
            // check that the text shows exactly once.
            await Task.Delay(300);
            Assert.Single(await Texts(chat.MessageList), "Hello from the test");

            // Announcements tab: newest first; opening one marks it read, deleting it removes it.
            var list = await TestApp.OnMain(() => page.Descendants().OfType<SfListView>().Single());
            // The list puts the newest announcement first.
            var newest = await TestApp.OnMain(() => list.ItemsSource.Cast<AnnouncementModel>().First());
            Assert.Equal("Talk to us", newest.Title);
            // Opening an announcement marks it read, so the unread count drops from 2 to 1.
            await TestApp.OnMain(() => list.SendItemTapped(newest));
            var announcement = await app.WaitForPageAsync<Announcement>();
            await TestApp.Until(() => announcement.Title == "Talk to us");
            Assert.Contains(newest.Content, await Texts(announcement));
            Assert.True(newest.IsRead);
            Assert.Equal(1, announcements.UnreadAnnouncements.Value);

            // The toolbar's Delete item is activated through IMenuItemController as a tap would,
            // and the app goes back to the list.
            await TestApp.OnMain(() => ((IMenuItemController)announcement.ToolbarItems.Single(x => x.Text == "Delete")).Activate());
            await app.WaitForPageAsync<AnnouncementsAndSupport>();
            // After the delete only the older announcement is left.
            await TestApp.Until(() => list.ItemsSource.Cast<AnnouncementModel>().Single().Title == "Welcome to ValtaVik");
            Assert.Equal("ANNOUNCEMENTS (1)", await TestApp.OnMain(() => tabView.Items[0].Title));

            // Reading the last unread one turns the bell back.
            Assert.True(await TestApp.OnMain(Unread));
            await TestApp.OnMain(() => list.SendItemTapped(list.ItemsSource.Cast<AnnouncementModel>().Single()));
            await app.WaitForPageAsync<Announcement>();
            // Once the last unread announcement is opened, the bell's image changes back.
            await TestApp.Until(() => !Unread());
        }

        [Fact]
        public async Task TwoMessagesSentOneAfterTheOtherAreBothInTheHistoryAfterARestart()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            // Opens the chat from the dashboard bell, switches to the Support tab, and waits for
            // the welcome message so that the chat is ready.
            async Task<SfChat> OpenChatAsync()
            {
                var dashboard = await app.DashboardAsync();
                await TestApp.OnMain(() => dashboard.View.Descendants().OfType<ImageButton>().Single(x => x.Command == dashboard.OpenAnnouncementsAndSupportCommand).SendClicked());
                var page = await app.WaitForPageAsync<AnnouncementsAndSupport>();
                var chat = await TestApp.OnMain(() =>
                {
                    page.Descendants().OfType<SfTabView>().Single().SendTabTapped(1);
                    return page.Descendants().OfType<SfChat>().Single();
                });
                await TestApp.Until(() => chat.MessageList.Descendants().OfType<Label>().Any(x => x.Text == Welcome));
                return chat;
            }

            // The second is sent once the first comes back stored, before its upload is done, so the
            // second upload carries the first again, which is not new; two messages come back.
            var chat = await OpenChatAsync();
            // Counts the NewMessages notifications, and the first one sends the second message
            // from inside the subscription.
            var echoed = 0;
            using (app.App.Container.Resolve<IMessageService>().NewMessages.Subscribe(x =>
            {
                // The post-increment compares before counting, so only the first notification,
                // seen while the count is 0, sends.
                if (echoed++ == 0)
                    chat.SendMessage("Second question");
            }))
            {
                await TestApp.OnMain(() => chat.SendMessage("First question"));
                // Both messages must come back before the subscription is disposed.
                await TestApp.Until(() => echoed == 2);
            }

            // After the restart the reopened chat must still list the second message, even though
            // its upload carried the first one again.
            app = await app.RestartAsync();
            chat = await OpenChatAsync();
            Assert.Contains("Second question", await Texts(chat.MessageList));
        }

        [Fact]
        public async Task HelpOpensItsLinksShowsTheChatAndRunsDiagnostics()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var page = await app.OpenFromMenuAsync<Help>("Help");

            // Taps every tap recognizer on every span of each formatted label, which covers the
            // page's links.
            await TestApp.OnMain(() =>
            {
                foreach (var label in page.Descendants().OfType<Label>().Where(x => x.FormattedText != null))
                    foreach (var recognizer in label.FormattedText.Spans.SelectMany(x => x.GestureRecognizers).OfType<TapGestureRecognizer>())
                        recognizer.SendTapped(label);
            });
            // The headless Launcher records each opened URI instead of opening it.
            Assert.Contains("https://support.example/contact", Xamarin.Essentials.Launcher.OpenedUris);
            Assert.Contains("https://social.example/portfolio-tracker", Xamarin.Essentials.Launcher.OpenedUris);

            var tabView = await TestApp.OnMain(() => page.Descendants().OfType<SfTabView>().Single());
            await TestApp.OnMain(() => tabView.SendTabTapped(1));
            var chat = await TestApp.OnMain(() => page.Descendants().OfType<SfChat>().Single());
            await TestApp.Until(() => chat.MessageList.Descendants().OfType<Label>().Any(x => x.Text == Welcome));

            // Diagnostics: the log file goes to Slack, and the market prices are cleared, old ones too.
            HeadlessPlatform.AlertAnswer = true;
            await TestApp.OnMain(() => tabView.SendTabTapped(2));
            // Single below requires each text to match exactly one of these visible buttons.
            var buttons = await TestApp.OnMain(() => page.Descendants().OfType<Button>().Where(x => x.IsVisible).ToList());
            await TestApp.OnMain(() => buttons.Single(x => x.Text == "Send logs to developers").SendClicked());
            var logFile = Path.GetFileName(app.App.Container.Resolve<ILogService>().LogFileName);
            // The server records uploaded files, and the log must arrive under its own file name
            // in the logs channel.
            await TestApp.Until(() => StandInServer.Received.SlackFiles.Any(x => x.FileName == logFile && x.Channels == "logs"));

            var prices = app.App.Container.Resolve<IPriceDatabase>();
            // The window ends yesterday; its prices must be cached before the clear, so that an
            // empty result afterwards shows the clear removed them.
            var (from, to) = (DateTime.Today.AddDays(-30), DateTime.Today.AddDays(-1));
            await app.App.Container.Resolve<IMarketDataService>().GetPrices("NASDAQ:AAPL", from, to);
            await Eventually(async () => (await prices.GetPrices("NASDAQ:AAPL", from, to)).Count > 0);
            await TestApp.OnMain(() => buttons.Single(x => x.Text == "Clear market price cache").SendClicked());
            await Eventually(async () => (await prices.GetPrices("NASDAQ:AAPL", from, to)).Count == 0);
        }

        [Fact]
        public async Task DebugShowsStatsClearsPortfoliosLogsAnErrorLogsOutCrashesAndClearsSettings()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var repository = app.App.Container.Resolve<IPortfolioRepository>();
            await TestData.ManualAssetAsync(await TestData.PortfolioAsync(app, "Savings", "EUR"), "House", 1000);
            var dashboard = await app.DashboardAsync();
            // Waits until the one portfolio is listed and the house's 1000 shows as the euro
            // total.
            await TestApp.Until(() => dashboard.Portfolios.Count == 1 && dashboard.TotalValuationText.Value == "€1,000");
            // A second portfolio in JPY with no assets, so that there are two to clear.
            await TestData.PortfolioAsync(app, "Yen", "JPY");
            await TestApp.Until(() => dashboard.Portfolios.Count == 2);
            // Fetching prices fills the price database, so its stats are not empty when they are
            // shown.
            await app.App.Container.Resolve<IMarketDataService>().GetPrices("NASDAQ:AAPL", new DateTime(2025, 1, 8), new DateTime(2025, 1, 10));
            await Eventually(async () => await app.App.Container.Resolve<IPriceDatabase>().GetStats() != "");

            // Six taps on the menu's version add the Debug entry.
            var menu = await app.ShowMenuAsync();
            await TestApp.OnMain(() =>
            {
                var version = menu.Descendants().OfType<Label>().Single(x => x.Text?.StartsWith("Version ") == true);
                // Six taps go to the version label's only tap recognizer.
                for (var i = 0; i < 6; i++)
                    ((TapGestureRecognizer)version.GestureRecognizers.Single()).SendTapped(version);
            });
            Assert.True(app.App.Container.Resolve<ISettings>().EnableDebugMode.Value);
            HeadlessPlatform.AlertAnswer = true;
            var page = await app.OpenFromMenuAsync<Debug>("Debug");
            var buttons = await TestApp.OnMain(() => page.Descendants().OfType<Button>().ToList());
            // Taps the Debug page's button with exactly this text, on the main thread.
            Task Tap(string text) => TestApp.OnMain(() => buttons.Single(x => x.Text == text).SendClicked());

            await Tap("Show historical db stats");
            // The database stats alert lists the symbol fetched above.
            await TestApp.Until(() => HeadlessPlatform.Alerts.LastOrDefault()?.Message.Contains("NASDAQ:AAPL: ") == true);
            await Tap("Show market data service stats");
            await TestApp.Until(() => HeadlessPlatform.Alerts.Last().Message.StartsWith("Total requests "));
            // The fetch above made requests, so the total must not be zero.
            Assert.DoesNotContain("Total requests 0\n", HeadlessPlatform.Alerts.Last().Message);

            await Tap("Clear all portfolios");
            await TestApp.Until(() => !repository.GetPortfolios().Any());
            // With no portfolios left, the dashboard shows its help for having none.
            await TestApp.Until(() => dashboard.Portfolios.Count == 0 && dashboard.ShowNoPortfoliosHelp.Value);
            // The net worth drops to zero, and the valuation time the session reports stays a time.
            await TestApp.Until(() => dashboard.TotalValuationText.Value == "€0");
            // LastValuationTime must stay at 1 or more after the total drops to zero.
            Assert.InRange(app.App.Container.Resolve<ISettings>().LastValuationTime, 1, long.MaxValue);

            var logFile = app.App.Container.Resolve<ILogService>().LogFileName;
            await Tap("App center exception");
            // The tracked exception is written to the log file with this prefix.
            await TestApp.Until(() => File.ReadAllText(logFile).Contains("[Crashes.TrackError] Tracked error Exception:test"));

            var settings = app.App.Container.Resolve<SettingsModel>();
            await Tap("Logout");
            // Logout clears the subscription info and leaves the store unpaid.
            await TestApp.Until(() => settings.SubscriptionInfo == null);
            Assert.False(app.App.Container.Resolve<IStoreService>().IsPremiumSubscription.Value);

            // The crash leaves the tap unhandled, as it would leave the phone's main thread.
            await Assert.ThrowsAsync<Exception>(() => Tap("App Crash"));

            // Cleared settings stay cleared when the app closes: started again, it asks for the home currency.
            await Tap("Clear settings");
            // SendSleep runs the app's sleep handling, as closing the app would, before the
            // restart reads the settings.
            await TestApp.OnMain(() => app.App.SendSleep());
            // With no home currency stored, the restarted app opens on FirstTimeLaunch.
            await (await app.RestartAsync()).WaitForPageAsync<FirstTimeLaunch>();
        }

        [Fact]
        public async Task AboutOpensFromTheMenu()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var page = await app.OpenFromMenuAsync<About>("About");

            // One visible label on the page must read exactly About.
            Assert.Contains("About", await Texts(page));
        }
    }
}
