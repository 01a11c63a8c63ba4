/*
 * Drives the account page end to end in a headless app. It opens the page from the menu and reads
 * the two subscribe buttons and the labels from the visual tree. It then buys, restores and taps
 * the legal links, checking the store service, the settings and the recorded browser and alert
 * calls after each step. Every read or tap of a view goes through TestApp.OnMain, and each effect
 * the page does not await is waited for with TestApp.Until before it is asserted. The last step
 * navigates to the locked-feature account route and checks that a second, distinct page shows the
 * premium hint.
 */
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Plugin.InAppBilling;
using Prism.Ioc;
using Prism.Navigation;
using SolroTor.Shared.DTO.Accounts;
using Syncfusion.XForms.Buttons;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Store;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task TheSubscriptionPageSellsBothPlansButTheUnpaidStoreLeavesTheUserFree()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            var store = app.App.Container.Resolve<IStoreService>();
            var settings = app.App.Container.Resolve<ISettings>();
            var page = await app.OpenFromMenuAsync<Account>("Account");
            var viewModel = (AccountViewModel)page.BindingContext;
            // Takes the first two SfButtons in tree order as the monthly and the yearly plan, in
            // that order; a button placed above them would shift both.
            var (monthly, yearly) = await TestApp.OnMain(() =>
            {
                var buttons = page.Descendants().OfType<SfButton>().ToArray();
                return (buttons[0], buttons[1]);
            });
            // Link fails the test unless exactly one label carries the text; Tap fires that
            // label's single tap recognizer as a user tap would.
            Label Link(string text) => page.Descendants().OfType<Label>().Single(x => x.Text == text);
            void Tap(string text) => ((TapGestureRecognizer)Link(text).GestureRecognizers.Single()).SendTapped(Link(text));

            // The store stand-in's prices and the free state; from the menu, no locked-feature hint.
            await TestApp.Until(() => monthly.IsEnabled && monthly.Text == "Subscribe Monthly ($2.99)");
            await TestApp.OnMain(() =>
            {
                Assert.Equal("Subscribe Yearly ($24.99)", yearly.Text);
                var texts = page.Descendants().OfType<Label>().Select(x => x.Text).ToList();
                Assert.Contains("Join SolroTor Premium today to support further development and unlock all functionality.", texts);
                Assert.DoesNotContain("This is a premium feature", texts);
                Assert.False(viewModel.NavigatedFromLockedFeature.Value);
            });

            // Buy monthly: the store refuses, and the page shows no message for it.
            CrossInAppBilling.ClearRequestedPurchasesForTest();
            // The alert count is taken before the purchase, so the check below proves the refused
            // buy added no alert, whatever alerts came earlier.
            var alerts = HeadlessPlatform.Alerts.Count;
            await TestApp.OnMain(() => monthly.SendClicked());
            // Waits both for the recorded purchase request and for processing to end, so the
            // premium check sees the store's final answer.
            await TestApp.Until(() => CrossInAppBilling.RequestedPurchases.Contains("premium_monthly") && !viewModel.IsProcessing.Value);
            Assert.False(store.IsPremiumSubscription.Value);
            Assert.Equal(alerts, HeadlessPlatform.Alerts.Count);

            // Restore: the receipt server answers, and refuses.
            await TestApp.OnMain(() => Tap("Restore purchases"));
            // ReceiptValidation stays null until the restore's round trip ends; waiting on it and
            // on IsProcessing keeps the state checks from racing the restore.
            await TestApp.Until(() => settings.SubscriptionInfo?.ReceiptValidation != null && !viewModel.IsProcessing.Value);
            Assert.Equal(SubscriptionState.None, settings.SubscriptionInfo.ReceiptValidation.State);
            Assert.False(store.IsPremiumSubscription.Value);
            Assert.False(viewModel.HasPremium.Value);

            // The legal links open Config's addresses.
            Browser.ClearForTest();
            // Browser's record was just cleared, so the two taps must yield exactly these two URIs
            // in this order.
            await TestApp.OnMain(() => Tap("Terms of Service"));
            await TestApp.OnMain(() => Tap("Privacy Policy"));
            await TestApp.Until(() => Browser.OpenedUris.Count == 2);
            Assert.Equal(new[] { Config.TermsOfServiceUrl, Config.PrivacyPolicyUrl }, Browser.OpenedUris);

            // Opened from a locked feature (nothing in the app asks for that yet, so by its route), the page says so.
            var uri = app.App.Container.Resolve<NavigationHelper>().GetAccountUri(true);
            // The account URI built with true is the locked-feature route; navigating to it pushes
            // a new Account page.
            await TestApp.OnMain(() => app.App.Container.Resolve<INavigationService>().NavigateAsync(uri));
            // Requires a new instance: the current page must be an Account that is not the one
            // opened from the menu.
            await TestApp.Until(() => app.CurrentPage is Account other && other != page);
            var fromFeature = await TestApp.OnMain(() => (Account)app.CurrentPage);
            await TestApp.OnMain(() =>
            {
                Assert.True(((AccountViewModel)fromFeature.BindingContext).NavigatedFromLockedFeature.Value);
                Assert.Contains("This is a premium feature", fromFeature.Descendants().OfType<Label>().Select(x => x.Text));
            });
        }
    }
}
