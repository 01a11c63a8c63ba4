// Stand-in for the phone's Xamarin.Forms platform services (what a platform's Forms.Init sets up).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public class HeadlessPlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        static readonly HttpClient Http = new();
        readonly MainThreadDispatcher _dispatcher;

        public HeadlessPlatformServices(MainThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>Addresses that Device.OpenUri was asked to open.</summary>
        public List<Uri> OpenedUris { get; } = new();

        public bool IsInvokeRequired => !_dispatcher.IsMainThread;

        /// <summary>
        /// This stub always gives Light, whereas a device's services report the system's current
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _dispatcher.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium or NamedSize.Subtitle => 16,
            NamedSize.Large or NamedSize.Header => 20,
            NamedSize.Title => 24,
            _ => 14
        };

        /// <summary>
        /// Every named color is Color.Default in this stub.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the headless platform.");

        /// <summary>
        /// This stub only records the address, whereas a platform opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        /// <summary>
        /// The body is empty in this stub, whereas a platform's QuitApplication ends the app.
        /// </summary>
        public void QuitApplication()
        {
        }

        /// <summary>
        /// Every view measures 0 by 0 in this stub, whereas a platform measures its native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(0, 0));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        class HeadlessTicker : Ticker
        {
            readonly HeadlessPlatformServices _services;
            bool _enabled;

            public HeadlessTicker(HeadlessPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer()
            {
                _enabled = true;
                _services.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (_enabled)
                        SendSignals();
                    return _enabled;
                });
            }

            protected override void DisableTimer() => _enabled = false;
        }

        internal class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new(1080, 1920);

            public override Size ScaledScreenSize => new(360, 640);

            public override double ScalingFactor => 3;
        }
    }
}
