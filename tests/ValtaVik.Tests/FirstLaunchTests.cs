/*
 * Drives the first-launch page through its one picker and checks two things. The home currency
 * reaches the settings only after a currency has been chosen. Once it is saved, the app moves on
 * to the dashboard.
 */
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfPicker.XForms;
using ValtaVik.Models;
using ValtaVik.Utilities.StaticData;
using ValtaVik.Views;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class FirstLaunchTests
    {
        [Fact]
        public async Task FirstLaunchSavesTheHomeCurrencyOnlyOncePicked()
        {
            var app = await TestApp.StartAsync();
            var page = await app.WaitForPageAsync<FirstTimeLaunch>();
            var picker = await TestApp.OnMain(() => page.Descendants().OfType<SfPicker>().Single());

            // Pressing OK with nothing picked must not save anything; the fixed pause gives a save
            // the chance to land before the null check.
            await TestApp.OnMain(() => picker.SendOkClicked());
            await Task.Delay(300);
            Assert.Null(new SettingsModel().Currency.Value);

            await TestApp.OnMain(() => picker.SelectItem(Currencies.AvailableCurrenciesDict[CurrencyCode.EUR]));
            await TestApp.OnMain(() => picker.SendOkClicked());
            await TestApp.Until(() => new SettingsModel().Currency.Value == CurrencyCode.EUR);
            await app.WaitForPageAsync<Dashboard>();
        }
    }
}
