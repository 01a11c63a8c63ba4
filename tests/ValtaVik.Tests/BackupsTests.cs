/*
 * Runs the backup page through one long scenario. Two EUR portfolios with three assets are seeded;
 * then a snapshot is created, shared, deleted, imported back, and restored by merge and by
 * overwrite. A snapshot made within the same second as another replaces it. Holdings records every
 * valuation as sorted text, so the overwrite restore is compared exactly with the seeded data.
 * Answers for alerts, action sheets and the file picker are set on static hooks just before the
 * tap that needs them and reset afterwards, so later prompts are not answered by mistake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Headless;
using Prism.Ioc;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using ValtaVik.Models;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class BackupsTests
    {
        [Fact]
        public async Task SnapshotsAreCreatedSharedDeletedImportedAndRestored()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var repository = app.App.Container.Resolve<IPortfolioRepository>();
            var savings = await TestData.PortfolioAsync(app, "Savings", "EUR");
            await TestData.ManualAssetAsync(savings, "House", 250000, earlierValue: 125000, daysAgo: 30);
            var stocks = await TestData.PortfolioAsync(app, "Stocks", "EUR");
            await TestData.ManualAssetAsync(stocks, "Cash", 1000, earlierValue: 500, daysAgo: 30);
            await TestData.ManualAssetAsync(stocks, "Car", 20000, earlierValue: 10000, daysAgo: 30);
            // This sorted baseline is what the overwrite restore must reproduce.
            var holdings = await Holdings(repository);

            // Create: the new snapshot is listed with its creation time and summary.
            var page = await OpenBackupsAsync(app);
            var viewModel = (BackupsViewModel)page.BindingContext;
            await TestApp.OnMain(() => page.Descendants().OfType<SfButton>().Single(x => x.Text == "Create snapshot").SendClicked());
            // Waits for the listed snapshot and for IsBusy to clear, so its labels exist before
            // the texts are read.
            await TestApp.Until(() => viewModel.Backups.Count == 1 && !viewModel.IsBusy.Value);
            var backup = viewModel.Backups.Single();
            var texts = await TestApp.OnMain(() => page.Descendants().OfType<Label>().Select(x => x.Text).ToList());
            Assert.Contains("2 portfolios, 3 assets", texts);
            // The label must show CreationTime's default ToString text, and that time must fall
            // within one minute before now.
            Assert.Contains(backup.CreationTime.ToString(), texts);
            Assert.InRange(DateTime.Now - backup.CreationTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            // Share hands the file to the device.
            await Tap(page, backup.ShareCommand);
            // Share.Requests holds the recorded share calls; the last must carry the snapshot's
            // own file path.
            Assert.Equal(backup.BackupIdentifier.FilePath, Share.Requests.Last().File.FullPath);
            var exported = Path.Combine(app.DataFolder, "exported.xml");
            // A copy is kept outside the list because the delete below removes the original file.
            File.Copy(backup.BackupIdentifier.FilePath, exported);

            // Delete, confirmed, removes it from the list and the folder.
            HeadlessPlatform.AlertAnswer = true;
            await Tap(page, backup.DeleteCommand);
            // Cleared straight after the tap, so no later alert is accepted.
            HeadlessPlatform.AlertAnswer = false;
            await TestApp.Until(() => viewModel.Backups.Count == 0);
            Assert.False(File.Exists(backup.BackupIdentifier.FilePath));

            // Import: a cancelled pick and a file that is not a backup add nothing; the exported file comes back.
            var import = await TestApp.OnMain(() => page.Descendants().OfType<SfButton>().Single(x => x.Text == "Import snapshot"));
            // A null FileToPick acts as a cancelled pick, which must add nothing.
            FilePicker.FileToPick = null;
            await TestApp.OnMain(() => import.SendClicked());
            FilePicker.FileToPick = Path.Combine(app.DataFolder, "notes.xml");
            File.WriteAllText(FilePicker.FileToPick, "<notes>not a backup</notes>");
            await TestApp.OnMain(() => import.SendClicked());
            // The XML file that is not a backup must raise an alert titled Error importing.
            await TestApp.Until(() => HeadlessPlatform.Alerts.Any(x => x.Title == "Error importing"));
            FilePicker.FileToPick = exported;
            await TestApp.OnMain(() => import.SendClicked());
            await TestApp.Until(() => viewModel.Backups.Count == 1);
            FilePicker.FileToPick = null;
            Assert.Equal("2 portfolios, 3 assets", viewModel.Backups.Single().Summary);

            // The portfolios change: one is renamed, the other deleted.
            await TestApp.OnMain(async () =>
            {
                // The first portfolio is renamed and saved, then the second deleted, each awaited
                // on the main thread.
                var portfolios = repository.GetPortfolios().ToList();
                portfolios[0].Name.Value = "Changed";
                await portfolios[0].Save(true);
                await portfolios[1].Delete();
            });

            // Restore with merge keeps the changed portfolio beside the restored ones; overwrite brings them back as they were.
            await Restore(app, page, "Keep current data (merge)");
            // Merge keeps the renamed portfolio and brings both originals back: 1 + 2 = 3.
            await TestApp.Until(() => repository.GetPortfolios().Count() == 3);
            Assert.Equal(new[] { "Changed", "Savings", "Stocks" }, repository.GetPortfolios().Select(x => x.Name.Value).OrderBy(x => x));
            // The page is reopened because each restore ends on the dashboard.
            await Restore(app, await OpenBackupsAsync(app), "Clear ALL current data (overwrite)");
            await TestApp.Until(() => repository.GetPortfolios().Count() == 2);
            Assert.Equal(new[] { "Savings", "Stocks" }, repository.GetPortfolios().Select(x => x.Name.Value).OrderBy(x => x));
            // After the overwrite every valuation, by portfolio, asset, date and quantity, equals
            // the baseline.
            Assert.Equal(holdings, await Holdings(repository));
            var dashboard = await app.DashboardAsync();
            await TestApp.Until(() => dashboard.Portfolios.Select(x => x.Name.Value).OrderBy(x => x).SequenceEqual(new[] { "Savings", "Stocks" }));

            // Two snapshots within one second share a file: the second, of less data, replaces the first whole.
            page = await OpenBackupsAsync(app);
            viewModel = (BackupsViewModel)page.BindingContext;
            var create = await TestApp.OnMain(() => page.Descendants().OfType<SfButton>().Single(x => x.Text == "Create snapshot"));
            // Starts just after a second turns, leaving about 900 ms for both snapshots to be made
            // inside that second.
            await TestApp.Until(() => DateTime.UtcNow.Millisecond < 100);
            await TestApp.OnMain(() => create.SendClicked());
            // Two listed: the imported snapshot and this new one.
            await TestApp.Until(() => viewModel.Backups.Count == 2 && !viewModel.IsBusy.Value);
            // Deleting Stocks makes the second snapshot hold less data than the first.
            await TestApp.OnMainAsync(() => repository.GetPortfolios().Single(x => x.Name.Value == "Stocks").Delete());
            await TestApp.OnMain(() => create.SendClicked());
            // This session lists 3; reopening the page reads the folder again, where the second
            // snapshot has replaced the first.
            await TestApp.Until(() => viewModel.Backups.Count == 3 && !viewModel.IsBusy.Value);
            await app.GoBackAsync();
            page = await OpenBackupsAsync(app);
            // The first listed snapshot holds only Savings and its House.
            Assert.Equal("1 portfolios, 1 assets", ((BackupsViewModel)page.BindingContext).Backups.First().Summary);

            // Help shows the help popup.
            await TestApp.OnMain(() => page.Descendants().OfType<SfButton>().Single(x => x.Text == "Help").SendClicked());
            // The popup is found by its XAML name and must be open right after the Help click.
            var popup = page.FindByName<SfPopupLayout>("popUp");
            Assert.True(popup.IsOpen);
            Assert.Contains(popup.PopupView.PopupContent.Descendants().OfType<Label>(), x => x.FormattedText?.ToString().Contains("Create Snapshot:") == true);
        }

        /// <summary>Every valuation of every asset, as portfolio/asset/date=quantity.</summary>
        static Task<string[]> Holdings(IPortfolioRepository repository) => HeadlessPlatform.InvokeAsync(async () =>
        {
            // Runs on the platform through InvokeAsync; each line reads like
            // Savings/House/date=250000, and sorting makes the result independent of portfolio and
            // asset order.
            var holdings = new List<string>();
            foreach (var portfolio in repository.GetPortfolios())
                foreach (var asset in portfolio.Assets.Value)
                    holdings.AddRange((await asset.GetAllValuationsAsync()).Select(x => $"{portfolio.Name.Value}/{asset.Name.Value}/{x.Date:d}={x.Quantity}"));
            return holdings.OrderBy(x => x).ToArray();
        });

        /// <summary>
        /// Opens the backup page from the menu entry named Backup.
        /// </summary>
        static Task<Backups> OpenBackupsAsync(TestApp app) => app.OpenFromMenuAsync<Backups>("Backup");

        /// <summary>
        /// Each backup row's share, delete and restore icons are told apart by the command bound to
        /// them, so Single finds exactly one.
        /// </summary>
        static Task Tap(Backups page, ICommand command) =>
            TestApp.OnMain(() => page.Descendants().OfType<ImageButton>().Single(x => x.Command == command).SendClicked());

        /// <summary>Restores the listed backup with the choice from the action sheet; the app then shows the dashboard.</summary>
        static async Task Restore(TestApp app, Backups page, string choice)
        {
            var viewModel = (BackupsViewModel)page.BindingContext;
            // Set before the tap so the restore's action sheet takes this choice, then cleared so
            // no later sheet is answered.
            HeadlessPlatform.ActionSheetAnswer = choice;
            await Tap(page, viewModel.Backups.Single().RestoreCommand);
            HeadlessPlatform.ActionSheetAnswer = null;
            // Returns only once the restore has finished and the dashboard is shown, so callers
            // can check the data at once.
            await TestApp.Until(() => !viewModel.IsBusy.Value);
            await app.WaitForPageAsync<Dashboard>();
        }
    }
}
