/*
 * Tests the dashboard after a restart: net worth text, chart and portfolio tiles, the settings
 * popup's chart switch and locked comparison periods, and pull-to-refresh after a start with no
 * server. StartWithPortfoliosAsync seeds a EUR portfolio with a manual house and a USD portfolio
 * with ten traded shares. It gives the shares a valuation three days old and waits until the net
 * worth history has more than one point. It then restarts, so the dashboard loads from what was
 * stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Prism.Ioc;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using ValtaVik.Models;
using ValtaVik.Tests.Server;
using ValtaVik.ViewModels;
using ValtaVik.ViewModels.Dashboard;
using ValtaVik.Views;
using ValtaVik.Views.Popups;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class DashboardTests
    {
        /// <summary>Two portfolios (one with a stock priced by the server), then a restart onto the dashboard.</summary>
        static async Task<(TestApp App, Dashboard Page, DashboardViewModel ViewModel)> StartWithPortfoliosAsync()
        {
            var first = await TestApp.StartAsync(homeCurrency: "EUR");
            var savings = await TestData.PortfolioAsync(first, "Savings", "EUR");
            await TestData.ManualAssetAsync(savings, "House", 250000, earlierValue: 240000);
            var shares = await TestData.PortfolioAsync(first, "Shares", "USD");
            var apple = await TestData.TradedAssetAsync(shares, "Apple", "NASDAQ:AAPL", "USD", 10);
            await TestApp.OnMain(async () =>
            {
                // An extra valuation dated three days ago gives the traded asset an earlier
                // holding.
                var bought = apple.CreateEmptyValuation();
                bought.Date = DateTime.Today.AddDays(-3);
                bought.Quantity = 10;
                await bought.Save();
            });
            // Once the history is charted, the closed days' prices are stored for the next start.
            var history = first.App.Container.Resolve<IPortfolioRepository>().NetWorthHistoricalData.HistoricalData;
            // history.Value can be null before the first load, which the ?. treats as not ready;
            // the restart must wait for this.
            await TestApp.Until(() => history.Value?.Count > 1);

            return await RestartAsync(first);
        }

        static async Task<(TestApp App, Dashboard Page, DashboardViewModel ViewModel)> RestartAsync(TestApp first)
        {
            var app = await first.RestartAsync();
            var page = await app.WaitForPageAsync<Dashboard>();
            // BindingContext is read on the main thread, like every view access in these tests.
            var viewModel = await TestApp.OnMain(() => (DashboardViewModel)page.BindingContext);
            return (app, page, viewModel);
        }

        /// <summary>
        /// First, not Single: the tree may hold several views of the type, and the first in tree
        /// order is used.
        /// </summary>
        static T Find<T>(Element page) => page.Descendants().OfType<T>().First();

        [Fact]
        public async Task TheDashboardShowsNetWorthChartAndATilePerPortfolio()
        {
            var (_, page, viewModel) = await StartWithPortfoliosAsync();

            // Waits for a EUR total and a non-empty as-of date; a null text counts as not yet
            // loaded.
            await TestApp.Until(() => viewModel.TotalValuationText.Value?.StartsWith("€") == true && viewModel.AsOfString.Value != "");
            await TestApp.Until(() => Find<SfChart>(page).Series.Single().GetPoints().Count > 1);
            var tiles = await TestApp.OnMain(() => Find<SfListView>(page).Descendants().OfType<Label>().Select(x => x.Text).ToList());
            Assert.Contains("Savings", tiles);
            Assert.Contains("Shares", tiles);

            // Turning price comparison on must show the P/L text in a label that is visible inside
            // a visible parent.
            await TestApp.OnMain(() => viewModel.EnablePriceComparison.Value = true);
            await TestApp.Until(() => !string.IsNullOrEmpty(viewModel.PnL1Display)
                && page.Descendants().OfType<Label>().Any(x => x.Text == viewModel.PnL1Display && x.IsVisible && ((VisualElement)x.Parent).IsVisible));
        }

        [Fact]
        public async Task TheSettingsPopupHidesTheChartForGoodAndKeepsPremiumPeriodsLocked()
        {
            // Switching the chart off hides it at once and keeps it hidden after a restart;
            // picking the locked Lifetime period leaves Today selected, and no description or
            // saved setting changes.
            var (app, page, viewModel) = await StartWithPortfoliosAsync();

            var savings = viewModel.Portfolios.Single(x => x.Name.Value == "Savings");
            await TestApp.Until(() => viewModel.PnL1Description == "Today" && !string.IsNullOrEmpty(savings.PnL1Description));
            var tileDate = savings.PnL1Description;
            await TestApp.OnMain(() => viewModel.OpenSettingsCommand.Execute());
            var popup = await TestApp.OnMain(() => PopupNavigation.Instance.PopupStack.OfType<DashboardSettingsPopupPage>().Single());
            await TestApp.OnMain(() =>
            {
                // The first Switch in the popup is the chart toggle, and the popup holds a single
                // Picker.
                popup.Descendants().OfType<Switch>().First().IsToggled = false;
                var picker = popup.Descendants().OfType<Picker>().Single();
                picker.SelectedItem = viewModel.AvailablePriceComparisons.First(x => x.ComparisonType == PricesComparisonType.Lifetime);
            });
            Assert.False(await TestApp.OnMain(() => Find<SfChart>(page).IsVisible));
            Assert.Equal(PricesComparisonType.Today, viewModel.SelectedPriceComparison.Value.ComparisonType);
            // A locked period's description ends with a lock sign.
            Assert.EndsWith("🔒", viewModel.AvailablePriceComparisons.First(x => x.ComparisonType == PricesComparisonType.Lifetime).Description);
            // The locked period reaches no P/L and is not saved.
            Assert.Equal("Today", viewModel.PnL1Description);
            Assert.Equal(tileDate, savings.PnL1Description);
            Assert.Equal("Today", app.App.Container.Resolve<SettingsModel>().DashboardPnlComparisonType);

            await TestApp.OnMain(() => popup.Descendants().OfType<Button>().Single().SendClicked());
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.Count == 0);
            // Sleep is sent before the restart, which must keep the chart hidden.
            await TestApp.OnMain(() => app.App.SendSleep());

            var restarted = await app.RestartAsync();
            var restartedPage = await restarted.WaitForPageAsync<Dashboard>();
            Assert.False(await TestApp.OnMain(() => Find<SfChart>(restartedPage).IsVisible));
        }

        [Fact]
        public async Task PullingFetchesThePricesThatCouldNotBeHadAtTheStart()
        {
            var first = await TestApp.StartAsync(homeCurrency: "EUR");
            var shares = await TestData.PortfolioAsync(first, "Shares", "USD");
            await TestData.TradedAssetAsync(shares, "Apple", "NASDAQ:AAPL", "USD", 10);

            // The app starts while the server cannot be reached, so it has no prices.
            Dashboard page = null;
            DashboardViewModel viewModel = null;
            // The server is unreachable only while the delegate runs; after a second with no
            // prices the total text must be empty or null.
            await StandInServer.OutageAsync(async () =>
            {
                (_, page, viewModel) = await RestartAsync(first);
                await Task.Delay(1000);
                Assert.Equal("", viewModel.TotalValuationText.Value ?? "");
            });

            // SendPull must set IsRefreshing at once, read in the same main-thread call; once the
            // outage is over the refresh brings a EUR total.
            Assert.True(await TestApp.OnMain(() =>
            {
                Find<SfPullToRefresh>(page).SendPull();
                return viewModel.IsRefreshing.Value;
            }));
            await TestApp.Until(() => !viewModel.IsRefreshing.Value);
            await TestApp.Until(() => viewModel.TotalValuationText.Value?.StartsWith("€") == true);
        }
    }
}
