/*
 * Drives the dashboard's rating card, feedback form and premium nag, and the menu's Rate us entry.
 * Each case edits and saves the settings through RestartAsync and restarts the app onto the
 * dashboard. It then taps the controls and checks the store review requests, the settings and the
 * actions that StandInServer received.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.StoreReview;
using Prism.Ioc;
using Syncfusion.SfRating.XForms;
using ValtaVik.Models;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Store;
using ValtaVik.Tests.Server;
using ValtaVik.ViewModels;
using ValtaVik.Views;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    /// <summary>
    /// Job 22: the rating card, the feedback form, the premium nag and Rate us.
    /// </summary>
    public class RatingTests
    {
        /// <summary>Restarts after the settings are changed as the given action says, onto the dashboard.</summary>
        static async Task<(TestApp App, Dashboard Page, DashboardViewModel ViewModel)> RestartAsync(TestApp app, Action<ISettings> change)
        {
            // Save runs before RestartAsync, so the changed settings are stored when the new app
            // instance starts.
            var settings = app.App.Container.Resolve<ISettings>();
            change(settings);
            settings.Save();
            var restarted = await app.RestartAsync();
            var page = await restarted.WaitForPageAsync<Dashboard>();
            return (restarted, page, await TestApp.OnMain(() => (DashboardViewModel)page.BindingContext));
        }

        /// <summary>A user of 20 days and 8 sessions whose net worth rose since yesterday, who has given no rating.</summary>
        static void DueForRating(ISettings settings)
        {
            // Only these three settings change; the rise in net worth comes from the asset seeded
            // with an earlier, lower value.
            settings.Feedback = null;
            settings.LifetimeSessionStarts = 8;
            settings.FirstInstallationTime = DateTime.UtcNow.AddDays(-20);
        }

        /// <summary>
        /// Taps the given star when the count is above zero, then clicks the one Button next to the
        /// SfRating in its StackLayout. With zero stars, only the button is clicked.
        /// </summary>
        static Task Rate(Dashboard page, int stars) => TestApp.OnMain(() =>
        {
            var rating = page.Descendants().OfType<SfRating>().Single();
            if (stars > 0)
                rating.SendStarTapped(stars);
            ((StackLayout)rating.Parent).Children.OfType<Button>().Single().SendClicked();
        });

        [Fact]
        public async Task HighRatingsAskForAReviewAndLowOnesForFeedback()
        {
            var first = await TestApp.StartAsync(homeCurrency: "EUR");
            var savings = await TestData.PortfolioAsync(first, "Savings", "EUR");
            // House at 250000 with an earlier value of 240000 gives the rise in net worth that
            // DueForRating describes.
            await TestData.ManualAssetAsync(savings, "House", 250000, earlierValue: 240000);

            var (app, page, viewModel) = await RestartAsync(first, DueForRating);
            await TestApp.Until(() => viewModel.ShowRatingControl.Value);
            // The checks below compare with this starting count rather than with zero.
            var reviews = CrossStoreReview.ReviewRequests.Count;
            // With no star picked, Submit is disabled and the card stays.
            await Rate(page, 0);
            Assert.True(viewModel.ShowRatingControl.Value);
            Assert.Null(app.App.Container.Resolve<ISettings>().Feedback);
            await Rate(page, 5);
            await TestApp.Until(() => CrossStoreReview.ReviewRequests.Count == reviews + 1);
            Assert.False(viewModel.ShowRatingControl.Value);

            (_, page, viewModel) = await RestartAsync(app, DueForRating);
            await TestApp.Until(() => viewModel.ShowRatingControl.Value);
            await Rate(page, 2);
            Assert.True(viewModel.ShowFeedbackForm.Value);
            // A two-star rating opens the feedback form, and the review request count stays where
            // the five-star rating left it.
            Assert.Equal(reviews + 1, CrossStoreReview.ReviewRequests.Count);
            await TestApp.OnMain(() =>
            {
                var editor = page.Descendants().OfType<Editor>().Single();
                editor.Text = "More charts please";
                ((StackLayout)editor.Parent).Children.OfType<Button>().Last().SendClicked();
            });
            // The feedback text must reach the server as an action named Feedback, with the text
            // in Data1.
            await TestApp.Until(() => StandInServer.Received.Actions.Any(x => x.ActionName == "Feedback" && x.Data1 == "More charts please"));
        }

        [Fact]
        public async Task ThePremiumNagOpensTheAccountPageAndRateUsTheStoreListing()
        {
            var first = await TestApp.StartAsync(homeCurrency: "EUR");
            var (app, page, viewModel) = await RestartAsync(first, settings =>
            {
                // With a five-star rating from a day ago and five session starts, the test expects
                // the premium nag.
                settings.Feedback = new FeedbackDetails { FeedbackGiven = 5, FeedbackTime = DateTime.UtcNow.AddDays(-1) };
                settings.LifetimeSessionStarts = 5;
            });

            await TestApp.Until(() => viewModel.ShowPremiumNag.Value);
            await TestApp.OnMain(() =>
            {
                var nag = page.Descendants().OfType<Label>().Single(x => x.Text == "Upgrade to premium");
                ((TapGestureRecognizer)nag.GestureRecognizers.Single()).SendTapped(nag);
            });
            await app.WaitForPageAsync<Account>();

            // Rate us shows from the fifth session on.
            await TestApp.OnMain(() =>
            {
                // The Menu page is found among the tab roots by type, so the check does not depend
                // on tab order.
                var menu = ((TabbedPage)app.App.MainPage).Children.Select(x => ((NavigationPage)x).RootPage).OfType<Views.Menu>().Single();
                // Rate us is the label whose formatted spans begin with this text, and its
                // parent's visibility decides whether it is shown.
                var rateUs = menu.Descendants().OfType<Label>().Single(x => x.FormattedText?.Spans.Any(span => span.Text.StartsWith("Love our app")) == true);
                Assert.True(((VisualElement)rateUs.Parent).IsVisible);
                ((TapGestureRecognizer)rateUs.GestureRecognizers.Single()).SendTapped(rateUs);
            });
            // Tapping Rate us must open the store listing for the bundle name that the resolved
            // store service reports.
            Assert.Equal(app.App.Container.Resolve<IStoreService>().AppBundleName, CrossStoreReview.OpenedStoreListings.Last());
        }
    }
}
