/*
 * Seeds a fresh data folder with a home currency and an enabled PIN, then starts the app and
 * expects the PIN login page. A wrong PIN is refused with an alert that clears the input, and the
 * stored PIN leads to the dashboard.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ValtaVik.Controls;
using ValtaVik.Models;
using ValtaVik.ViewModels;
using ValtaVik.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class PinLockTests
    {
        [Fact]
        public async Task WithTheLockOnTheStartAsksForThePinAndTheRightOneOpensTheDashboard()
        {
            var folder = Directory.CreateTempSubdirectory("valtavik-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            var settings = new SettingsModel();
            settings.Currency.Value = "EUR";
            settings.PinCode.Value = "1234";
            settings.IsPinCodeEnable.Value = true;
            var dialogs = (HeadlessUserDialogs)UserDialogs.Instance;
            // Messages from earlier tests are cleared so that the Empty and Contains checks below
            // see only this test's alerts.
            dialogs.Clear();

            var app = await TestApp.StartAsync(folder);
            var page = await app.WaitForPageAsync<PinCodeLoginPage>();
            var viewModel = (PinCodeLoginPageViewModel)page.BindingContext;
            await TestApp.Until(() => viewModel.IsDataInit);
            var pinView = await TestApp.OnMain(() => page.Descendants().OfType<PinCodeView>().Single());
            // Each digit is entered by clicking the keypad button whose text is that digit, all on
            // the main thread.
            Task Type(string digits) => TestApp.OnMain(() =>
            {
                foreach (var digit in digits)
                    pinView.Descendants().OfType<Button>().Single(x => x.Text == digit.ToString()).SendClicked();
            });

            // A wrong PIN of the stored length is checked quietly and kept; filling the keypad
            // submits it through the login command, which alerts and clears the input.
            await Type("9999");
            Assert.Equal("9999", viewModel.PinCode);
            Assert.Empty(dialogs.Messages);
            await Type("0000");
            await TestApp.Until(() => dialogs.Messages.Contains("PIN code is incorrect"));
            Assert.Equal(string.Empty, await TestApp.OnMain(() => pinView.Pin));

            // The incorrect attempt cleared the input, so these four digits form the stored PIN on
            // their own.
            await Type("1234");
            await app.WaitForPageAsync<ValtaVik.Views.Dashboard>();
        }
    }
}
