// Stand-in for Xamarin.Forms.Platform.Android: what a device's Forms platform does when it starts.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Installs the platform services: the main looper, timers, sizes and RuntimePlatform "Android".</summary>
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            if (IsInitialized) return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone here, while on a device Xamarin.Forms picks Phone or
            // Tablet from the screen's size.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// These are fixed phone metrics of 1080 by 1920 pixels at scale 3, while on a device
        /// Xamarin.Forms reads them from the display.
        /// </summary>
        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        private sealed class AndroidTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// This is always Light here, while the Android platform reports the theme from the
            /// device's night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken);
                    return await response.Content.ReadAsStreamAsync();
                }
            }

            /// <summary>
            /// This throws here, while the Android platform gives a store in the app's own files.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => StandIn.Device.OpenUri(uri);

            /// <summary>The callback runs on the main looper at each interval until it returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication() => Looper.MainLooper.Quit();

            /// <summary>
            /// This gives the constraints capped at 100 by 40 instead of measuring a native view as
            /// the platform does.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
        }
    }
}
