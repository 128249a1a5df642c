// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: gives Xamarin.Forms the phone's
// services (main thread, timers, sizes, the loaded assemblies so [assembly: Dependency] and
// [assembly: ExportRenderer] are found) and the system resources Application asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }

        /// <summary>
        /// Both arguments are ignored, whereas the Android Forms.Init keeps the activity as its
        /// context; the idiom here is always Phone.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    /// <summary>Registers an Android renderer for a Xamarin.Forms element type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.MainLoop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whatever the system theme, unlike the Android platform, which reports the
        /// theme the device is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.MainLoop.Post(action);

        public Ticker CreateTicker() => new LoopTicker();

        /// <summary>The app's own assemblies and the libraries beside it.</summary>
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The sizes are fixed, and targetElementType and useOldSizes are ignored, unlike the
        /// Android platform.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        /// <summary>
        /// Throws where the Android platform gives isolated storage, so Application.Properties
        /// cannot be used.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Application.Properties is not used by this app");

        /// <summary>
        /// Only logs the address; the Android platform opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Screen.Log("[abre] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Phone.MainLoop.PostDelayed(() =>
            {
                if (callback()) StartTimer(interval, callback);
            }, interval);
        }

        public void QuitApplication() => Phone.MainLoop.Quit();

        /// <summary>Nothing is drawn: every native view measures as a small box.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 40));
    }

    /// <summary>Animation frames on the main loop, one each 16 ms.</summary>
    class LoopTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Tick();
        }

        protected override void DisableTimer() => enabled = false;

        void Tick()
        {
            Phone.MainLoop.PostDelayed(() =>
            {
                if (!enabled) return;
                SendSignals();
                Tick();
            }, TimeSpan.FromMilliseconds(16));
        }
    }

    /// <summary>A portrait phone of 360 x 640 units at density 3.</summary>
    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class PhoneResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
