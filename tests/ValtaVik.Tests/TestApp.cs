using System;
using System.IO;
using System.Threading.Tasks;
using Headless;
using Prism.Navigation;
using Reactive.Bindings;
using ValtaVik.Example;
using ValtaVik.Models;
using ValtaVik.Tests.Server;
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
        /// Starts on a fresh data folder, or on the given one; a home currency given here is set as
        /// the first launch would have set it.
        /// </summary>
        public static async Task<TestApp> StartAsync(string dataFolder = null, string homeCurrency = null)
        {
            StandInServer.EnsureStarted();
            HeadlessPlatform.Start();
            // As on a phone, ReactiveProperty's UI scheduler is the main thread's, not the test thread's.
            await HeadlessPlatform.InvokeAsync(UIDispatcherScheduler.Initialize);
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

        public static Task OnMain(Action action) => HeadlessPlatform.InvokeAsync(action);

        public static Task<T> OnMain<T>(Func<T> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task OnMain(Func<Task> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task<T> OnMainAsync<T>(Func<Task<T>> func) => HeadlessPlatform.InvokeAsync(func);

        public static Task Until(Func<bool> condition) => HeadlessPlatform.WaitUntilAsync(condition);
    }
}
