/*
 * Installs a minimal Xamarin.Forms platform so tests can build pages and views without a device.
 * Install can be called any number of times: the Lazy runs the setup once per process, setting
 * Device.PlatformServices and registering an empty system resource provider. After that,
 * main-thread dispatch runs inline on the caller's thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The least of a Xamarin.Forms platform that lets tests create pages: everything runs on the
    /// test's thread.
    /// </summary>
    public static class FormsTestPlatform
    {
        /// <summary>
        /// Lazy makes the setup run once and safely, even if several callers race on the first
        /// Install.
        /// </summary>
        static readonly Lazy<bool> Installed = new Lazy<bool>(() =>
        {
            Device.PlatformServices = new Services();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            return true;
        });

        /// <summary>
        /// Call this before creating any Forms element; only the first call does any work.
        /// </summary>
        public static void Install() => _ = Installed.Value;

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Services : IPlatformServices
        {
            /// <summary>
            /// Reporting no invoke as required, while BeginInvokeOnMainThread runs the action at
            /// once, keeps all UI work synchronous on the test thread.
            /// </summary>
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => "Test";
            public void BeginInvokeOnMainThread(Action action) => action();
            /// <summary>
            /// Tickers, timers, streams, isolated storage, URI opening and quitting are not
            /// provided; any code that reaches them gets NotSupportedException.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Both hash methods return their input unchanged.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            /// <summary>
            /// Every named font size is 14, whatever the element type.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            /// <summary>
            /// Native measurement returns an empty SizeRequest, so measured sizes are zero.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
