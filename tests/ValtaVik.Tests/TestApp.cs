using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Headless;
using Prism.Ioc;
using Prism.Navigation;
using Reactive.Bindings;
using ValtaVik.Example;
using ValtaVik.Models;
using ValtaVik.Tests.Server;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValtaVik.Tests
{
    /// <summary>
    /// Starts the app as the example does, on its own data folder, with the stand-in server running.
    /// </summary>
    public sealed class TestApp
    {
        TestApp(App app, string dataFolder)
        {
            App = app;
            DataFolder = dataFolder;
        }

        public App App { get; }

        public string DataFolder { get; }

        public Page CurrentPage => PageNavigationService.Top(App.MainPage);

        /// <summary>
        /// As on a phone, ReactiveProperty's UI scheduler is the main thread's. The first
        /// ReactiveProperty made fixes it to the context of its thread, so it is made on the main
        /// thread before any test runs, not on the test thread of one that writes a setting first.
        /// </summary>
        [ModuleInitializer]
        internal static void StartThePlatform()
        {
            HeadlessPlatform.Start();
            HeadlessPlatform.InvokeAsync(UIDispatcherScheduler.Initialize).Wait();
        }

        /// <summary>
        /// Starts on a fresh data folder, or on the given one; a home currency given here is set as
        /// the first launch would have set it.
        /// </summary>
        public static async Task<TestApp> StartAsync(string dataFolder = null, string homeCurrency = null)
        {
            StandInServer.EnsureStarted();
            dataFolder ??= Directory.CreateTempSubdirectory("valtavik-").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            if (homeCurrency != null)
                new SettingsModel().Currency.Value = homeCurrency;

            var app = await HeadlessPlatform.InvokeAsync(() =>
            {
                var application = new App(new ExamplePlatformApp());
                HeadlessPlatform.LoadApplication(application);
                return application;
            });
            var testApp = new TestApp(app, dataFolder);
            await HeadlessPlatform.WaitUntilAsync(() => app.MainPage != null);
            return testApp;
        }

        /// <summary>Starts the app again on the same data folder, as after the user closed it.</summary>
        public Task<TestApp> RestartAsync()
        {
            // The process lives on, so the old app's log file is closed as the process end would.
            Serilog.Log.CloseAndFlush();
            return StartAsync(DataFolder);
        }

        public async Task<T> WaitForPageAsync<T>() where T : Page
        {
            await HeadlessPlatform.WaitUntilAsync(() => CurrentPage is T);
            return await OnMain(() => (T)CurrentPage);
        }

        /// <summary>The dashboard's view model, once the dashboard shows.</summary>
        public async Task<DashboardViewModel> DashboardAsync()
        {
            var page = await WaitForPageAsync<Views.Dashboard>();
            return await OnMain(() => (DashboardViewModel)page.BindingContext);
        }

        /// <summary>Switches the main page to its Menu tab, as a tap on the tab does.</summary>
        public async Task<Views.Menu> ShowMenuAsync()
        {
            await OnMain(() =>
            {
                var tabs = (TabbedPage)App.MainPage;
                tabs.CurrentPage = tabs.Children.Single(x => ((NavigationPage)x).RootPage is Views.Menu);
            });
            return await WaitForPageAsync<Views.Menu>();
        }

        /// <summary>Taps the menu's item of that name, as the user does, and waits for its page.</summary>
        public async Task<T> OpenFromMenuAsync<T>(string item) where T : Page
        {
            var menu = await ShowMenuAsync();
            await OnMain(() =>
            {
                var list = menu.FindByName<ListView>("ListViewMenu");
                list.SelectedItem = list.ItemsSource.Cast<MenuItemViewModel>().Single(x => x.Name == item);
            });
            return await WaitForPageAsync<T>();
        }

        /// <summary>Taps the dashboard's tile at the index, as the user does, and waits for its portfolio page.</summary>
        public async Task<Views.Portfolio> OpenPortfolioAsync(int index)
        {
            var dashboard = await WaitForPageAsync<Views.Dashboard>();
            await OnMain(() => dashboard.Descendants().OfType<Syncfusion.ListView.XForms.SfListView>().Single()
                .SendItemTapped(((DashboardViewModel)dashboard.BindingContext).Portfolios[index]));
            return await WaitForPageAsync<Views.Portfolio>();
        }

        /// <summary>
        /// Taps the portfolio page's link "Archived assets (count)", once it shows, and waits for the
        /// page of archived assets it opens.
        /// </summary>
        public async Task<Views.Portfolio> OpenArchivedAssetsAsync(Views.Portfolio page, int count)
        {
            Label Link() => page.Descendants().OfType<Label>().SingleOrDefault(x => x.Text == $"Archived assets ({count})" && x.IsVisible);
            await Until(() => Link() != null);
            await OnMain(() => Link().GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(Link()));
            await HeadlessPlatform.WaitUntilAsync(() => CurrentPage is Views.Portfolio archived && archived != page);
            return await OnMain(() => (Views.Portfolio)CurrentPage);
        }

        /// <summary>Goes back from the page on top, as the back button does.</summary>
        public Task GoBackAsync() => OnMain(() => App.Container.Resolve<INavigationService>().GoBackAsync());

        public static Task OnMain(Action action) => HeadlessPlatform.InvokeAsync(action);

        public static Task<T> OnMain<T>(Func<T> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task OnMain(Func<Task> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task<T> OnMainAsync<T>(Func<Task<T>> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task Until(Func<bool> condition) => HeadlessPlatform.WaitUntilAsync(condition);
    }
}
