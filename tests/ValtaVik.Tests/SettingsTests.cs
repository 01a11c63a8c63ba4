/*
 * Drives the settings page the way a user would and checks that a currency change reaches both the
 * stored settings and the dashboard's total, and that the PIN lock can be set, changed and turned
 * off. Controls are found by type in the page's tree and fired with the Send helpers on the main
 * thread, while TestApp.Until polls for results that arrive later. Stored values are checked
 * through new SettingsModel instances rather than through the resolved ISettings.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Ioc;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using ValtaVik.Models;
using ValtaVik.Utilities.StaticData;
using ValtaVik.Views;
using ValtaVik.Views.Popups;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class SettingsTests
    {
        [Fact]
        public async Task SettingsChangeTheHomeCurrencyAndSetChangeAndDropThePin()
        {
            var app = await TestApp.StartAsync(homeCurrency: CurrencyCode.EUR);
            // One EUR portfolio holding 1000 in cash gives the dashboard a total whose currency
            // sign can change.
            var savings = await TestData.PortfolioAsync(app, "Savings", CurrencyCode.EUR);
            await TestData.ManualAssetAsync(savings, "Cash", 1000);
            var dashboard = await app.DashboardAsync();
            // The total must first show in euros, so that the pound sign seen later proves the
            // change and is not a stale value.
            await TestApp.Until(() => dashboard.TotalValuationText.Value?.StartsWith("€") == true);
            var settings = app.App.Container.Resolve<ISettings>();
            var page = await app.OpenFromMenuAsync<SettingsPage>("Settings");
            // The headless dialogs record every message, and clearing them drops any from startup
            // so that the PIN checks see only their own.
            var dialogs = (HeadlessUserDialogs)UserDialogs.Instance;
            dialogs.Clear();

            var comboBox = await TestApp.OnMain(() => page.Descendants().OfType<SfComboBox>().Single());
            // Choosing GBP in the combo box stores the setting at once, since the assertion
            // follows with no wait.
            await TestApp.OnMain(() => comboBox.SendItemSelected(Currencies.AvailableCurrenciesDict[CurrencyCode.GBP]));
            Assert.Equal(CurrencyCode.GBP, new SettingsModel().Currency.Value);
            await TestApp.Until(() => dashboard.TotalValuationText.Value?.StartsWith("£") == true);

            // Waits until the PIN popup is on top of the popup stack, puts the PIN in its first
            // entry and the confirmation in its second, and taps its single button.
            async Task SavePin(string pin, string confirmation)
            {
                await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SetupPinCodePopupPage);
                await TestApp.OnMain(() =>
                {
                    var popup = PopupNavigation.Instance.PopupStack.Last();
                    var entries = popup.Descendants().OfType<Entry>().ToList();
                    entries[0].Text = pin;
                    entries[1].Text = confirmation;
                    popup.Descendants().OfType<SfButton>().Single().SendClicked();
                });
            }

            var lockSwitch = await TestApp.OnMain(() => page.Descendants().OfType<SfSwitch>().Single());
            // Turning the lock switch on opens the PIN popup instead of enabling the lock
            // directly.
            await TestApp.OnMain(() => lockSwitch.SendToggled());
            // Three digits is below the four-digit minimum, and a wrong confirmation is refused
            // next; after each refusal the popup stays open for the next SavePin.
            await SavePin("123", "123");
            await TestApp.Until(() => dialogs.Messages.Contains("Minimum PIN code length is 4 digits"));
            await SavePin("1234", "1235");
            await TestApp.Until(() => dialogs.Messages.Contains("PIN codes do not match"));
            await SavePin("1234", "1234");
            await TestApp.Until(() => settings.IsPinCodeEnable.Value);
            // Only a valid PIN that is confirmed closes the popup and turns the lock on.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal("1234", new SettingsModel().PinCode.Value);

            var changeButton = await TestApp.OnMain(() => page.Descendants().OfType<SfButton>().Single(x => x.Text == "Change PIN Code"));
            // The change button is visible only while the lock is on.
            Assert.True(await TestApp.OnMain(() => changeButton.IsVisible));
            await TestApp.OnMain(() => changeButton.SendClicked());
            await SavePin("5678", "5678");
            await TestApp.Until(() => new SettingsModel().PinCode.Value == "5678");

            // Turning the switch off disables the lock at once, with no popup, and hides the
            // change button again.
            await TestApp.OnMain(() => lockSwitch.SendToggled());
            Assert.False(new SettingsModel().IsPinCodeEnable.Value);
            Assert.False(await TestApp.OnMain(() => changeButton.IsVisible));

            // The next start opens on the dashboard, with no PIN page.
            var restarted = await app.RestartAsync();
            // WaitForPageAsync fails the test if the top page never becomes the Dashboard.
            await restarted.WaitForPageAsync<Dashboard>();
        }
    }
}
