/*
 * Exercises portfolios end to end on the headless app. It covers creation through the form, the
 * asset and archived-asset lists and charts, and the settings tab with currency, hide-from-total
 * and delete. It also checks that drag reordering survives a restart. Test data is seeded through
 * the repository by AddPortfolio, and pages are read back through Shown, which collects the texts
 * of visible labels.
 */
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Prism.Ioc;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TabView;
using ValtaVik.Models;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    /// <summary>
    /// Jobs 6 to 9: portfolios created, opened, set up and reordered from the dashboard.
    /// </summary>
    public class PortfolioTests
    {
        [Fact]
        public async Task APortfolioCreatedFromTheDashboardOpensInPlaceOfTheForm()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var dashboard = await app.WaitForPageAsync<Dashboard>();
            await TestApp.OnMain(() => Button(dashboard, "Add portfolio").SendClicked());
            var form = await app.WaitForPageAsync<NewPortfolio>();
            var create = await TestApp.OnMain(() => form.Descendants().OfType<SfButton>().Single(x => x.Text == "Create"));

            // An empty name cannot be saved.
            await TestApp.OnMain(() => create.SendClicked());
            // The Create button must be disabled while the name is empty, and the repository must
            // still hold no portfolio.
            Assert.False(create.IsEnabled);
            Assert.Empty(Repository(app).GetPortfolios());

            await TestApp.OnMain(() => form.Descendants().OfType<Entry>().Single().Text = "Savings");
            await TestApp.OnMain(() => create.SendClicked());
            await app.WaitForPageAsync<Portfolio>();

            var saved = Repository(app).GetPortfolios().Single();
            // The new portfolio takes the home currency passed to StartAsync.
            Assert.Equal(("Savings", "EUR"), (saved.Name.Value, saved.Currency.Value));
            // The form is gone: back leads to the dashboard, which shows the new tile.
            await app.GoBackAsync();
            Assert.Same(dashboard, app.CurrentPage);
            Assert.Contains("Savings", await TestApp.OnMain(() => Shown(dashboard)));

            // With a portfolio, "Add portfolio" hides and "+" asks what to create.
            Assert.False(await TestApp.OnMain(() => Button(dashboard, "Add portfolio").IsVisible));
            // The answer is set before the tap so the headless action sheet picks the create
            // option. It is reset afterwards so that later sheets are not answered by it.
            HeadlessPlatform.ActionSheetAnswer = "Create new Portfolio";
            await TestApp.OnMain(() => Button(dashboard, "+").SendClicked());
            form = await app.WaitForPageAsync<NewPortfolio>();
            HeadlessPlatform.ActionSheetAnswer = null;
            await TestApp.OnMain(() => form.Descendants().OfType<Entry>().Single().Text = "Cash");
            await TestApp.OnMain(() => form.Descendants().OfType<SfButton>().Single(x => x.Text == "Create").SendClicked());
            await app.WaitForPageAsync<Portfolio>();
            Assert.Equal(new[] { "Savings", "Cash" }, Repository(app).GetPortfolios().Select(x => x.Name.Value));
        }

        /// <summary>
        /// Finds the one Button whose text matches exactly; Single throws if there are none or
        /// several.
        /// </summary>
        static Button Button(Page page, string text) => page.Descendants().OfType<Button>().Single(x => x.Text == text);

        [Fact]
        public async Task APortfolioShowsItsAssetsItsArchivedAssetsBehindTheLinkAndItsCharts()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            await app.WaitForPageAsync<Dashboard>();
            await AddPortfolio(app, "Savings", "House", "Old car");
            // Archiving the asset at index 1, Old car, leaves House as the only asset in the main
            // list.
            await HeadlessPlatform.InvokeAsync(() => Repository(app).GetPortfolios().Single().Assets.Value[1].Archive());

            var page = await app.OpenPortfolioAsync(0);
            // Name, quantity (a manual asset's quantity is its amount) and valuation.
            await TestApp.Until(() => Shown(page).Contains("House") && Shown(page).Count(x => x == "€250,000") == 2);
            Assert.DoesNotContain("Old car", await TestApp.OnMain(() => Shown(page)));

            var archived = await app.OpenArchivedAssetsAsync(page, 1);
            await TestApp.Until(() => Shown(archived).Contains("Old car"));
            Assert.DoesNotContain("House", await TestApp.OnMain(() => Shown(archived)));
            Assert.Equal("Archived assets", archived.Title);

            var tabs = await TestApp.OnMain(() => page.Descendants().OfType<SfTabView>().Single());
            // Tab index 1 holds the charts; the test waits until every chart series has at least
            // one item bound.
            await TestApp.OnMain(() => tabs.SendTabTapped(1));
            var series = await TestApp.OnMain(() => page.Descendants().OfType<SfChart>().SelectMany(x => x.Series).ToList());
            await TestApp.Until(() => series.All(x => x.ItemsSource?.Cast<object>().Any() == true));
        }

        [Fact]
        public async Task SettingsAreSavedAndChangeTheDashboardAndDeleteRemovesEverything()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var dashboard = await app.WaitForPageAsync<Dashboard>();
            await AddPortfolio(app, "Savings", "Cash");
            // The asset id is read before deletion so that the database can later be checked for
            // leftover asset and valuation rows.
            var assetId = Repository(app).GetPortfolios().Single().Assets.Value.Single().AssetId;
            var page = await app.OpenPortfolioAsync(0);
            // Cash is the first and only asset, so it gets 250000 and the tile shows €250,000
            // before the currency is changed.
            await TestApp.Until(() => Shown(dashboard).Contains("€250,000"));
            var tabs = await TestApp.OnMain(() => page.Descendants().OfType<SfTabView>().Single());
            // Tab index 2 holds the EditPortfolioView with the name entry, the currency combo box,
            // the switch and the delete button.
            await TestApp.OnMain(() => tabs.SendTabTapped(2));
            var settings = await TestApp.OnMain(() => page.Descendants().OfType<EditPortfolioView>().Single());

            await TestApp.OnMain(() =>
            {
                settings.Descendants().OfType<Entry>().Single().Text = "Bank";
                settings.Descendants().OfType<SfComboBox>().First().SendItemSelected(Currencies.AvailableCurrenciesDict["USD"]);
            });
            // The tile shows dollars, and the total in euros goes through the dollar rates both ways.
            await TestApp.Until(() => Shown(dashboard).Contains("Bank") && Shown(dashboard).Any(x => x?.StartsWith("$") == true)
                && !Shown(dashboard).Contains("€250,000"));
            // Toggling the one switch takes the portfolio out of the total, so the dashboard total
            // falls to €0 and the stored row has HideFromTotal set to true.
            await TestApp.OnMain(() => settings.Descendants().OfType<SfSwitch>().Single().SendToggled());
            await TestApp.Until(() => Shown(dashboard).Contains("€0"));
            var database = app.App.Container.Resolve<ValtaVik.Database.Portfolio.IPortfolioDatabase>();
            var row = (await database.GetPortfoliosAsync()).Single();
            Assert.Equal(("Bank", "USD", true), (row.Name, row.Currency, row.HideFromTotal));

            // The alert answer is set to true so that the delete confirmation is accepted, and it
            // is put back to false afterwards.
            HeadlessPlatform.AlertAnswer = true;
            await TestApp.OnMain(() => settings.Descendants().OfType<SfButton>().Single(x => x.Text == "DELETE PORTFOLIO").SendClicked());
            // Deletion ends on a new Dashboard instance rather than the one held since start, so
            // the wait looks for a different object.
            await TestApp.Until(() => app.CurrentPage is Dashboard shown && shown != dashboard);
            HeadlessPlatform.AlertAnswer = false;
            Assert.Equal("Delete Bank?", HeadlessPlatform.Alerts.Last().Title);
            Assert.Empty(Repository(app).GetPortfolios());
            Assert.Empty(await database.GetPortfoliosAsync());
            // Deleting the portfolio must also remove its asset row, and no valuations may come
            // back for that asset even with int.MaxValue passed.
            Assert.Null(await database.GetAssetAsync(assetId));
            Assert.Empty(await database.GetValuationsAsync(assetId, int.MaxValue));
        }

        [Fact]
        public async Task DraggedTilesAndAssetRowsKeepTheirNewOrder()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var dashboard = await app.WaitForPageAsync<Dashboard>();
            // Savings gets four assets with House first, and Cash gets one; Old car, at index 1,
            // is archived below.
            await AddPortfolio(app, "Savings", "House", "Old car", "Boat", "Bike");
            await AddPortfolio(app, "Cash");
            await HeadlessPlatform.InvokeAsync(() => Repository(app).GetPortfolios().First().Assets.Value[1].Archive());

            // Dragging the tile at index 1 to index 0 must move Cash ahead of Savings, and the
            // repository order has to follow.
            await TestApp.OnMain(() => dashboard.Descendants().OfType<SfListView>().Single().SendItemDrag(1, 0));
            await TestApp.Until(() => Repository(app).GetPortfolios().First().Name.Value == "Cash");

            // The archived asset is not shown, so the third row is Bike.
            var page = await app.OpenPortfolioAsync(1);
            await TestApp.Until(() => Shown(page).Contains("Bike"));
            // Counting grid rows from 1 for House, Boat and Bike, moving row 3 to row 1 gives the
            // expected order Bike, House, Boat.
            await TestApp.OnMain(() => page.Descendants().OfType<SfDataGrid>().Single().SendRowDrag(3, 1));

            var shownOrder = new[] { "Bike", "House", "Boat" };
            // Only these three names are compared, in order, so other labels on the page do not
            // matter.
            await TestApp.Until(() => Shown(page).Where(shownOrder.Contains).SequenceEqual(shownOrder));
            var database = app.App.Container.Resolve<ValtaVik.Database.Portfolio.IPortfolioDatabase>();
            // The id comes from the page's view model so that the database poll below reads the
            // Savings assets.
            var savingsId = await TestApp.OnMain(() => ((PortfolioViewModel)page.BindingContext).PortfolioModel.PortfolioId);
            // The saves run on after the rows move: restart once they are written.
            for (var tries = 0; tries < 500 && !(await database.GetAssetsAsync(savingsId)).Where(x => !x.IsArchived).Select(x => x.Name).SequenceEqual(shownOrder); tries++)
                await Task.Delay(20);

            // The poll above ends once the stored order matches, or after 500 tries of 20 ms
            // (about ten seconds). The restart then loads the order from storage.
            var restarted = await app.RestartAsync();
            var portfolios = Repository(restarted).GetPortfolios().ToList();
            Assert.Equal(new[] { "Cash", "Savings" }, portfolios.Select(x => x.Name.Value));
            // Archived assets stay in the portfolio, so they are filtered out before the persisted
            // order of the shown ones is compared.
            Assert.Equal(shownOrder, portfolios[1].Assets.Value.Where(x => !x.IsArchived.Value).Select(x => x.Name.Value));
        }

        static IPortfolioRepository Repository(TestApp app) => app.App.Container.Resolve<IPortfolioRepository>();

        /// <summary>A portfolio in EUR with a manual asset of 1000 EUR for each name, the first one worth 250000.</summary>
        static Task AddPortfolio(TestApp app, string name, params string[] assets) => HeadlessPlatform.InvokeAsync(async () =>
        {
            // The portfolio is saved before any asset is created from it, and each asset save must
            // report success.
            var portfolio = Repository(app).CreateEmptyPortfolio();
            portfolio.Name.Value = name;
            portfolio.Currency.Value = "EUR";
            await portfolio.Save(true);
            foreach (var assetName in assets)
            {
                var asset = portfolio.CreateEmptyAsset();
                asset.IsManual.Value = true;
                asset.Name.Value = assetName;
                asset.Currency.Value = "EUR";
                // The quantity is chosen by comparing names, so a later asset with the same name
                // as the first would also get 250000.
                asset.Quantity.Value = assetName == assets[0] ? 250000 : 1000;
                Assert.True(await asset.Save(true));
            }
        });

        /// <summary>The texts of the labels shown on the element, hidden tabs and rows left out; on the main thread.</summary>
        static string[] Shown(Element element) => element.Descendants().OfType<Label>().Where(IsShown).Select(x => x.Text).ToArray();

        /// <summary>
        /// An element counts as shown when it, and every ancestor, is either not a VisualElement or
        /// is visible. Reaching a null parent ends the walk as shown, so a label inside a hidden
        /// tab or row fails at that ancestor.
        /// </summary>
        static bool IsShown(Element element) => element == null || (!(element is VisualElement view) || view.IsVisible) && IsShown(element.Parent);
    }
}
