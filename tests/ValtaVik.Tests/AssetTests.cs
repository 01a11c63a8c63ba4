/*
 * Tests the asset pages reached from a portfolio page: adding manual and searched assets, editing,
 * archiving and unarchiving, moving, deleting, and the historical valuations list. Each test
 * starts a headless app with a EUR portfolio. It drives the pages through helpers that find views
 * in the visual tree on the main thread and tap only the buttons the user can see. It then waits
 * for grid rows or database records to catch up. Dispose puts back the alert and confirm answers
 * that some tests set to true, since those are held on shared static objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Headless;
using Prism.Ioc;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using ValtaVik.Database.Portfolio;
using ValtaVik.Models;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using ValtaVik.Views.Popups;
using Xamarin.Forms;
using Xunit;
using Portfolio = ValtaVik.Views.Portfolio;

namespace ValtaVik.Tests
{
    /// <summary>Jobs 10 to 16: the asset pages, opened from a portfolio's page.</summary>
    public class AssetTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the class instance after each test, so an answer set to true by one test
        /// never carries into the next.
        /// </summary>
        public void Dispose()
        {
            HeadlessPlatform.AlertAnswer = false;
            ((HeadlessUserDialogs)UserDialogs.Instance).ConfirmAnswer = false;
        }

        /// <summary>
        /// The dashboard is awaited first, so the portfolio is created only once the app has
        /// finished starting.
        /// </summary>
        static async Task<(TestApp App, PortfolioModel Portfolio)> StartWithPortfolioAsync()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            await app.WaitForPageAsync<Dashboard>();
            return (app, await TestData.PortfolioAsync(app, "Savings", "EUR"));
        }

        /// <summary>Runs the portfolio page's add-asset entry, its toolbar item, and waits for the new asset page.</summary>
        static async Task<NewAsset> AddAssetAsync(TestApp app, Portfolio page)
        {
            // Relies on the portfolio page having exactly one toolbar item; Activate runs it as a
            // tap would.
            await TestApp.OnMain(() => ((IMenuItemController)page.ToolbarItems.Single()).Activate());
            return await app.WaitForPageAsync<NewAsset>();
        }

        /// <summary>Taps the named asset's row on the portfolio page, once it shows, and waits for its edit page.</summary>
        static async Task<EditAssetPage> EditAsync(TestApp app, Portfolio page, string name)
        {
            // The grid fills asynchronously, so the row is awaited before its AssetViewModel is
            // taken and sent to the grid as the tapped row.
            await TestApp.Until(() => AssetRow(page, name) != null);
            await TestApp.OnMain(() => page.Descendants().OfType<SfDataGrid>().Single().SendRowTapped(AssetRows(page).Single(x => x.Cells[0] == name).Asset));
            return await app.WaitForPageAsync<EditAssetPage>();
        }

        /// <summary>The rows of the portfolio page's grid, each with its cells' texts: name, quantity and valuation; on the main thread.</summary>
        static List<(AssetViewModel Asset, string[] Cells)> AssetRows(Portfolio page) => page.Descendants().OfType<SfDataGrid>().Single()
            .Descendants().OfType<Grid>().Where(x => x.BindingContext is AssetViewModel)
            .Select(x => ((AssetViewModel)x.BindingContext, x.Children.OfType<Label>().Select(l => l.Text).ToArray())).ToList();

        /// <summary>The cells of the named asset's row, or null when the grid does not list it; on the main thread.</summary>
        static string[] AssetRow(Portfolio page, string name) => AssetRows(page).SingleOrDefault(x => x.Cells[0] == name).Cells;

        /// <summary>The views of a type that the user sees: shown themselves and inside shown views.</summary>
        static List<T> Shown<T>(Element page) where T : VisualElement =>
            page.Descendants().OfType<T>().Where(x => x.IsVisible && AncestorsShown(x)).ToList();

        /// <summary>
        /// Walks up the parents: true when every VisualElement ancestor is visible, stopping at the
        /// first parent that is not a VisualElement or is null. A view inside a hidden layout
        /// therefore counts as hidden even when its own IsVisible is true.
        /// </summary>
        static bool AncestorsShown(Element element) => element.Parent is not VisualElement parent || (parent.IsVisible && AncestorsShown(parent));

        /// <summary>
        /// Single fails the test when no shown button or more than one has the text, while hidden
        /// buttons of other steps on the same page are ignored.
        /// </summary>
        static Button ShownButton(Element page, string text) => Shown<Button>(page).Single(x => x.Text == text);

        static Task Tap(Element page, string button) => TestApp.OnMain(() => ShownButton(page, button).SendClicked());

        static Task<bool> Enabled(Element page, string button) => TestApp.OnMain(() => ShownButton(page, button).IsEnabled);

        /// <summary>
        /// Resolves the app's own portfolio database from the container, so checks read what was
        /// stored rather than what the view models hold.
        /// </summary>
        static IPortfolioDatabase Database(TestApp app) => app.App.Container.Resolve<IPortfolioDatabase>();

        /// <summary>Waits for a save that the page does not await to reach the database.</summary>
        static async Task UntilStored(Func<Task<bool>> stored)
        {
            // Polls every 20 ms and fails once 20000 ms of waiting have passed, that is after 1000
            // polls that all returned false.
            for (var waited = 0; !await stored(); waited += 20)
            {
                Assert.True(waited < 20000, "Not stored in time.");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// A manual asset with only a value keeps Save disabled; once named it saves, returns to
        /// the same page, and both the grid row and the dashboard's net worth show 250000 formatted
        /// for EUR.
        /// </summary>
        [Fact]
        public async Task AManualAssetNeedsANameAndAddsItsValueToTheNetWorth()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var netWorth = (await app.DashboardAsync()).TotalValuationText;
            var portfolioPage = await app.OpenPortfolioAsync(0);
            var page = await AddAssetAsync(app, portfolioPage);

            await Tap(page, "Manual");
            // Counting only shown entries in tree order after choosing Manual, index 1 is the
            // value field and index 0 the name.
            await TestApp.OnMain(() => Shown<Entry>(page)[1].Text = "250000");
            Assert.False(await Enabled(page, "Save"));

            await TestApp.OnMain(() => Shown<Entry>(page)[0].Text = "House");
            await Tap(page, "Save");

            // Assert.Same proves saving pops back to the existing portfolio page rather than
            // opening a new one.
            Assert.Same(portfolioPage, await app.WaitForPageAsync<Portfolio>());
            Assert.Equal("House", portfolio.Assets.Value.Single().Name.Value);
            var value = Currencies.ToUserPresentationText(250000, "EUR");
            // A manual asset's row shows its amount as both quantity and valuation, so the
            // expected cells are name, value, value.
            await TestApp.Until(() => AssetRow(portfolioPage, "House")?.SequenceEqual(new[] { "House", value, value }) == true);
            // netWorth is the dashboard's live text, read before the asset existed, so waiting on
            // it checks that the dashboard picks up the new total.
            await TestApp.Until(() => netWorth.Value == value);
        }

        [Fact]
        public async Task AStockFoundBySearchIsSavedWithItsCodeAndPricedInThePortfolioCurrency()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var portfolioPage = await app.OpenPortfolioAsync(0);
            var page = await AddAssetAsync(app, portfolioPage);

            await Tap(page, "Stock");
            // Typing the query starts a search whose results come later, so the list's ItemsSource
            // is awaited until non-empty before row 0 is tapped.
            await TestApp.OnMain(() => Shown<Entry>(page).Single().Text = "apple");
            var results = await TestApp.OnMain(() => Shown<ListView>(page).Single());
            await TestApp.Until(() => (results.ItemsSource as IEnumerable<object>)?.Any() == true);
            await TestApp.OnMain(() => results.NotifyRowTapped(0));
            await Tap(page, "Next");
            // After Next only the quantity entry is shown, which is why Single finds it.
            await TestApp.OnMain(() => Shown<Entry>(page).Single().Text = "10");
            await Tap(page, "Save");

            await app.WaitForPageAsync<Portfolio>();
            var apple = portfolio.Assets.Value.Single();
            // The asset's AutoKey and name both come from the chosen search result.
            Assert.Equal("NASDAQ:AAPL", apple.AutoKey.Value);
            Assert.Equal("Apple Inc.", apple.Name.Value);
            // The stand-in's last prices: AAPL at 244.49 USD, a dollar at 0.9487 EUR.
            await TestApp.Until(() => apple.ValuationInPortfolioCurrency.Value.HasValue);
            // Expected value: 10 × 244.49 × 0.9487 = about 2319.48 EUR, compared to 6 decimal
            // places.
            Assert.Equal(10 * 244.49 * 0.9487, apple.ValuationInPortfolioCurrency.Value.Value, 6);
            var value = Currencies.ToUserPresentationText(apple.ValuationInPortfolioCurrency.Value.Value, "EUR");
            // A traded asset's row shows the share count as its quantity and the converted EUR
            // valuation.
            await TestApp.Until(() => AssetRow(portfolioPage, "Apple Inc.")?.SequenceEqual(new[] { "Apple Inc.", "10", value }) == true);
        }

        [Fact]
        public async Task AnEditedNameAndQuantityAreSaved()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var house = await TestData.ManualAssetAsync(portfolio, "House", 250000);
            var portfolioPage = await app.OpenPortfolioAsync(0);
            var page = await EditAsync(app, portfolioPage, "House");
            // A manual asset in the portfolio's currency: no price chart, one valuation chart.
            await TestApp.Until(() => Shown<SfChart>(page).Single().Series.Single().GetPoints().Any());

            // On the edit page shown entries 0 and 2 are the name and amount; entry 1 is left as
            // it is.
            await TestApp.OnMain(() =>
            {
                Shown<Entry>(page)[0].Text = "Cottage";
                Shown<Entry>(page)[2].Text = "300000";
            });
            await Tap(page, "Save");
            // The page does not await its save, so the grid is checked after going back and the
            // stored quantity is polled with UntilStored.
            await app.GoBackAsync();

            var value = Currencies.ToUserPresentationText(300000, "EUR");
            await TestApp.Until(() => AssetRow(portfolioPage, "Cottage")?.SequenceEqual(new[] { "Cottage", value, value }) == true);
            // The first of at most one valuation returned for the asset must carry the new amount
            // 300000.
            await UntilStored(async () => (await Database(app).GetValuationsAsync(house.AssetId, 1)).FirstOrDefault()?.Quantity == 300000);
            Assert.Equal("Cottage", (await Database(app).GetAssetAsync(house.AssetId)).Name);
        }

        /// <summary>
        /// A confirmed archive zeroes the valuation and removes the row; the archived list's edit
        /// page offers Unarchive instead of Archive, and unarchiving lists the asset again.
        /// </summary>
        [Fact]
        public async Task ArchivingZeroesTheAssetAndUnarchivingBringsItBack()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var house = await TestData.ManualAssetAsync(portfolio, "House", 250000);
            var portfolioPage = await app.OpenPortfolioAsync(0);
            var page = await EditAsync(app, portfolioPage, "House");

            // True accepts the confirmation that the Archive button asks for.
            HeadlessPlatform.AlertAnswer = true;
            await Tap(page, "Archive");
            Assert.Same(portfolioPage, await app.WaitForPageAsync<Portfolio>());
            Assert.True(house.IsArchived.Value);
            await TestApp.Until(() => house.ValuationInPortfolioCurrency.Value == 0);
            await TestApp.Until(() => AssetRow(portfolioPage, "House") == null);

            var archived = await app.OpenArchivedAssetsAsync(portfolioPage, 1);
            page = await EditAsync(app, archived, "House");
            Assert.DoesNotContain(await TestApp.OnMain(() => Shown<Button>(page)), x => x.Text == "Archive");
            await Tap(page, "Unarchive");

            // The edit page and both portfolio pages give way to one portfolio page, which lists the asset.
            await TestApp.Until(() => app.CurrentPage is Portfolio shown && shown != portfolioPage && shown != archived);
            // The asset is looked up on this new page, not on either of the earlier ones.
            var unarchived = (Portfolio)app.CurrentPage;
            await TestApp.Until(() => AssetRow(unarchived, "House") != null);
            Assert.False(house.IsArchived.Value);
            // The view model's flag is checked directly, but the stored record is polled because
            // the page does not await the write.
            await UntilStored(async () => !(await Database(app).GetAssetAsync(house.AssetId)).IsArchived);
            // One step back lands on the dashboard, so no other page is left between it and the
            // new portfolio page.
            await app.GoBackAsync();
            Assert.IsType<Dashboard>(app.CurrentPage);
        }

        /// <summary>
        /// Move stays disabled until another portfolio is picked; once moved, both valuations go
        /// with the asset, none stay under the old asset id, and each portfolio page reflects the
        /// move.
        /// </summary>
        [Fact]
        public async Task AMovedAssetTakesItsValuationsToTheOtherPortfolio()
        {
            var (app, savings) = await StartWithPortfolioAsync();
            var holiday = await TestData.PortfolioAsync(app, "Holiday", "EUR");
            var house = await TestData.ManualAssetAsync(savings, "House", 250000, earlierValue: 240000);
            var savingsPage = await app.OpenPortfolioAsync(0);
            var page = await EditAsync(app, savingsPage, "House");
            Assert.False(await Enabled(page, "Move"));

            // Choosing the target PortfolioModel in the only shown picker is what enables Move.
            await TestApp.OnMain(() => Shown<Picker>(page).Single().SelectedItem = holiday);
            await Tap(page, "Move");

            // Once moved, the page shows the moved asset, whose portfolio is not to be chosen again.
            await TestApp.Until(() => savings.Assets.Value.Count == 0 && holiday.Assets.Value.Count == 1 && !ShownButton(page, "Move").IsEnabled);
            var moved = holiday.Assets.Value.Single();
            Assert.Equal("House", moved.Name.Value);
            // The moved asset returns both valuations, in the order 250000 then 240000.
            Assert.Equal(new[] { 250000.0, 240000.0 }, (await moved.GetAllValuationsAsync()).Select(x => x.Quantity));
            // int.MaxValue asks for every valuation of the old id; none may remain there.
            Assert.Empty(await Database(app).GetValuationsAsync(house.AssetId, int.MaxValue));

            await app.GoBackAsync();
            await TestApp.Until(() => AssetRow(savingsPage, "House") == null);
            await app.GoBackAsync();
            var holidayPage = await app.OpenPortfolioAsync(1);
            await TestApp.Until(() => AssetRow(holidayPage, "House") != null);
        }

        /// <summary>
        /// A refused alert leaves the page and the asset in place; an accepted one returns to the
        /// portfolio page and removes the asset and all its valuations from the database.
        /// </summary>
        [Fact]
        public async Task DeletingRemovesTheAssetAndItsValuationsOnlyWhenConfirmed()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var house = await TestData.ManualAssetAsync(portfolio, "House", 250000, earlierValue: 240000);
            var portfolioPage = await app.OpenPortfolioAsync(0);
            var page = await EditAsync(app, portfolioPage, "House");

            HeadlessPlatform.AlertAnswer = false;
            await Tap(page, "Delete");
            Assert.Same(page, app.CurrentPage);
            Assert.Same(house, portfolio.Assets.Value.Single());

            HeadlessPlatform.AlertAnswer = true;
            await Tap(page, "Delete");
            Assert.Same(portfolioPage, await app.WaitForPageAsync<Portfolio>());
            await TestApp.Until(() => AssetRow(portfolioPage, "House") == null);
            Assert.Empty(portfolio.Assets.Value);
            Assert.Null(await Database(app).GetAssetAsync(house.AssetId));
            Assert.Empty(await Database(app).GetValuationsAsync(house.AssetId, int.MaxValue));
        }

        /// <summary>
        /// Covers the valuations page: adding an entry for a date, refusing that date a second
        /// time, editing through the popup, deleting by row icons, refusing to delete the last row,
        /// and adding an entry for today.
        /// </summary>
        [Fact]
        public async Task HistoricalValuationsAreListedAddedOncePerDayAndDeletedButNotTheLast()
        {
            var (app, portfolio) = await StartWithPortfolioAsync();
            var house = await TestData.ManualAssetAsync(portfolio, "House", 250000, earlierValue: 240000);
            var editPage = await EditAsync(app, await app.OpenPortfolioAsync(0), "House");
            await Tap(editPage, "Historical valuations");
            var page = await app.WaitForPageAsync<HistoricalValuationsPage>();
            // Two rows to start: the current value and the earlier one from TestData.
            await TestApp.Until(() => Rows(page).Count == 2);

            var dialogs = (HeadlessUserDialogs)UserDialogs.Instance;
            dialogs.Clear();
            var earlier = DateTime.Today.AddDays(-10);
            // Makes the same entry twice. The first save closes the popup; the second is refused
            // with a message and leaves the popup open. The Until stops on whichever of the two
            // happens.
            for (var i = 0; i < 2; i++)
            {
                await Tap(page, "Create new");
                var popup = await TestApp.OnMain(() => PopupNavigation.Instance.PopupStack.OfType<CreateNewValuationPopupPage>().Single());
                await TestApp.OnMain(() =>
                {
                    popup.Descendants().OfType<DatePicker>().Single().Date = earlier;
                    popup.Descendants().OfType<SfNumericTextBox>().Single().EnterText("1000");
                });
                await Tap(popup, "Save");
                await TestApp.Until(() => PopupNavigation.Instance.PopupStack.Count == 0 || dialogs.Shown.Count > 0);
            }

            Assert.Equal("You can't enter the same date twice.", dialogs.Messages.Single());
            // The refused popup is still open; a background click dismisses it.
            await TestApp.OnMain(() => PopupNavigation.Instance.PopupStack.Single().SendBackgroundClick());
            // Three rows: the two seeded ones plus the entry dated ten days back.
            await TestApp.Until(() => Rows(page).Count == 3);
            Assert.Equal(1000, (await house.GetAllValuationsAsync()).Single(x => x.Date == earlier).Quantity);

            // Tapping a row opens it in the popup to edit.
            await TestApp.OnMain(() => page.Descendants().OfType<SfDataGrid>().Single().SendRowTapped(Rows(page).Single(x => ((ValuationModel)x.BindingContext).Date == earlier).BindingContext));
            var edit = await TestApp.OnMain(() => PopupNavigation.Instance.PopupStack.OfType<CreateNewValuationPopupPage>().Single());
            await TestApp.OnMain(() => edit.Descendants().OfType<SfNumericTextBox>().Single().EnterText("2000"));
            await Tap(edit, "Save");
            await UntilStored(async () => (await house.GetAllValuationsAsync()).Single(x => x.Date == earlier).Quantity == 2000);

            // With the prompt confirmed, each icon tap removes its row.
            dialogs.ConfirmAnswer = true;
            await TestApp.OnMain(() => Tap(Rows(page).Single(x => x.BindingContext is ValuationModel v && v.Date == earlier)));
            await TestApp.Until(() => Rows(page).Count == 2);
            // After the dated entry is gone, row 0, whichever is first, is deleted, leaving one
            // row.
            await TestApp.OnMain(() => Tap(Rows(page)[0]));
            await TestApp.Until(() => Rows(page).Count == 1);
            dialogs.Clear();

            // With one row left, a tap shows a message instead of deleting, and one valuation
            // stays stored.
            await TestApp.OnMain(() => Tap(Rows(page)[0]));
            Assert.Equal("You can't delete the last entry", dialogs.Messages.Single());
            Assert.Single(await house.GetAllValuationsAsync());

            // A new entry is for today by default, and sets the asset's amount.
            await Tap(page, "Create new");
            // No date is set on this popup, so its default is used, and saving sets house.Quantity
            // to 260000.
            var today = await TestApp.OnMain(() => PopupNavigation.Instance.PopupStack.OfType<CreateNewValuationPopupPage>().Single());
            await TestApp.OnMain(() => today.Descendants().OfType<SfNumericTextBox>().Single().EnterText("260000"));
            await Tap(today, "Save");
            await TestApp.Until(() => house.Quantity.Value == 260000);
        }

        /// <summary>The delete icons of the historical valuations grid, one per row.</summary>
        static List<StackLayout> Rows(Page page) => page.Descendants().OfType<SfDataGrid>().Single().Descendants().OfType<StackLayout>()
            .Where(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();

        /// <summary>
        /// Fires the icon's single tap recognizer as a user tap would; callers run it on the main
        /// thread.
        /// </summary>
        static void Tap(StackLayout icon) => icon.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(icon);
    }
}
