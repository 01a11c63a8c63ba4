/*
 * Walks the menu tab of the tabbed main page. Each named list entry is selected, the test waits
 * for the matching page, pops it, and checks that the menu is back on top of that tab. Six taps on
 * the version label must then make a Debug entry available.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using ValtaVik.Views;
using Xamarin.Forms;
using Xunit;

namespace ValtaVik.Tests
{
    public class MenuTests
    {
        [Fact]
        public async Task EachMenuItemOpensItsPageAndSixTapsOnTheVersionAddDebug()
        {
            var app = await TestApp.StartAsync(homeCurrency: "EUR");
            await app.WaitForPageAsync<Dashboard>();
            var (tabs, menu) = await TestApp.OnMain(() =>
            {
                var tabbed = (TabbedPage)app.App.MainPage;
                // Each tab is a NavigationPage. The menu tab is the one whose root is the Menu
                // page, and it is made current so that pushes happen on that tab.
                var menuTab = tabbed.Children.Single(x => ((NavigationPage)x).RootPage is Views.Menu);
                tabbed.CurrentPage = menuTab;
                return (tabbed, (Views.Menu)((NavigationPage)menuTab).RootPage);
            });
            var list = await TestApp.OnMain(() => menu.Descendants().OfType<ListView>().Single());

            async Task Open(string name, Type pageType)
            {
                // Items are matched through reflection on a string Name property, so any item type
                // with such a property works. Single throws if no item, or more than one, has the
                // name.
                await TestApp.OnMain(() => list.SelectedItem = list.ItemsSource.Cast<object>().Single(x => (string)x.GetType().GetProperty("Name").GetValue(x) == name));
                await TestApp.Until(() => app.CurrentPage.GetType() == pageType);
                await TestApp.OnMain(() => tabs.CurrentPage.Navigation.PopAsync());
                Assert.Same(menu, await TestApp.OnMain(() => PageNavigationService.Top(tabs)));
            }

            await Open("Settings", typeof(SettingsPage));
            await Open("Backup", typeof(Backups));
            await Open("Account", typeof(Account));
            await Open("Help", typeof(Help));

            var version = await TestApp.OnMain(() => menu.Descendants().OfType<Label>().Single(x => x.Text?.StartsWith("Version ") == true));
            for (var tap = 0; tap < 6; tap++)
                await TestApp.OnMain(() => ((TapGestureRecognizer)version.GestureRecognizers.Single()).SendTapped(version));
            await Open("Debug", typeof(Debug));
        }
    }
}
