// Stand-in for the phone: starts a headless Xamarin.Forms platform (platform services, system
// resources, a main thread) and plays the renderer's part: it enables the pages it shows and answers
// their alerts and action sheets with answers a test sets.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public static class HeadlessPlatform
    {
        static readonly object Gate = new();

        public static MainThreadDispatcher Dispatcher { get; private set; }

        public static HeadlessPlatformServices Services { get; private set; }

        /// <summary>What the user taps in an alert with two buttons: true for accept.</summary>
        public static bool AlertAnswer { get; set; }

        /// <summary>The button the user taps in an action sheet; null cancels it.</summary>
        public static string ActionSheetAnswer { get; set; }

        public static List<AlertArguments> Alerts { get; } = new();

        public static List<ActionSheetArguments> ActionSheets { get; } = new();

        /// <summary>Sets Xamarin.Forms up as a platform's Forms.Init does; once per process.</summary>
        public static void Start()
        {
            lock (Gate)
            {
                if (Dispatcher != null)
                    return;

                Dispatcher = new MainThreadDispatcher();
                Services = new HeadlessPlatformServices(Dispatcher);
                Device.PlatformServices = Services;
                Device.Info = new HeadlessPlatformServices.HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(Services);

                MessagingCenter.Subscribe<Page, AlertArguments>(Gate, Page.AlertSignalName, (page, arguments) =>
                {
                    Alerts.Add(arguments);
                    arguments.SetResult(arguments.Accept != null && AlertAnswer);
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Gate, Page.ActionSheetSignalName, (page, arguments) =>
                {
                    ActionSheets.Add(arguments);
                    arguments.SetResult(ActionSheetAnswer ?? arguments.Cancel);
                });
            }
        }

        /// <summary>Shows the application as a platform head's LoadApplication does, and starts it.</summary>
        public static void LoadApplication(Application application)
        {
            application.DescendantAdded += (sender, e) => Enable(e.Element);
            application.ModalPushed += (sender, e) => Enable(e.Modal);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Enable(application.MainPage);
            };
            Enable(application.MainPage);
            application.SendStart();
        }

        static void Enable(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
                foreach (var child in page.Descendants())
                {
                    if (child is Page childPage)
                        childPage.IsPlatformEnabled = true;
                }
            }
        }

        public static Task InvokeAsync(Action work) => InvokeAsync(() =>
        {
            work();
            return Task.CompletedTask;
        });

        public static Task<T> InvokeAsync<T>(Func<T> work) => InvokeAsync(() => Task.FromResult(work()));

        public static Task InvokeAsync(Func<Task> work) => InvokeAsync(async () =>
        {
            await work();
            return true;
        });

        /// <summary>Runs the work on the main thread, as code behind a tap would run.</summary>
        public static Task<T> InvokeAsync<T>(Func<Task<T>> work)
        {
            Start();
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatcher.Post(async _ =>
            {
                try
                {
                    completion.SetResult(await work());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            }, null);
            return completion.Task;
        }

        /// <summary>Waits until the condition, checked on the main thread, holds; throws after the timeout.</summary>
        public static async Task WaitUntilAsync(Func<bool> condition, TimeSpan? timeout = null)
        {
            var watch = Stopwatch.StartNew();
            while (!await InvokeAsync(condition))
            {
                if (watch.Elapsed > (timeout ?? TimeSpan.FromSeconds(20)))
                    throw new TimeoutException("The condition did not hold in time.");
                await Task.Delay(20);
            }
        }
    }
}
