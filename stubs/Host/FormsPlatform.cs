// Stand-in for the phone's Xamarin.Forms platform (what Forms.Init and the Android renderers do on a
// device): one UI thread with a queue of work, the platform services Xamarin.Forms asks for, and the
// system resources; nothing is drawn.
using System;
using System.Collections.Concurrent;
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

namespace QuabeDex.Host
{
    /// <summary>The UI thread: work posted to it runs in order on the thread that calls <see cref="RunUntil"/>.</summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        public int ThreadId { get; private set; } = -1;
        public DateTime LastWork { get; private set; } = DateTime.UtcNow;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == ThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null) throw error;
            }
        }

        /// <summary>Runs queued work on this thread until the condition holds after the queue has stayed empty for <paramref name="quiet"/>.</summary>
        public void RunUntil(Func<bool> stop, TimeSpan quiet)
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
            while (true)
            {
                if (_queue.TryTake(out var work, 20))
                {
                    LastWork = DateTime.UtcNow;
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Console.WriteLine("! " + e.GetType().Name + ": " + e.Message); }
                    continue;
                }
                if (DateTime.UtcNow - LastWork >= quiet && stop()) return;
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly UiThread _ui;
        public PlatformServices(UiThread ui) { _ui = ui; }
        public bool IsInvokeRequired => Thread.CurrentThread.ManagedThreadId != _ui.ThreadId;
        /// <summary>
        /// Always Light, whereas Android reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new HostTicker(_ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, NamedSize.Title => 24, _ => 14 };
        /// <summary>
        /// Always Color.Default, whereas Android looks the name up among its platform colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Path.GetTempPath(), "quabedex-forms-store"));
        /// <summary>
        /// Only printed, whereas Android starts an activity that opens the address.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }
        public void QuitApplication() => Environment.Exit(0);
        /// <summary>
        /// A fixed 100 by 20 for every view and constraint, whereas Android measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    class HostTicker : Ticker
    {
        readonly UiThread _ui;
        Timer _timer;
        public HostTicker(UiThread ui) { _ui = ui; }
        protected override void EnableTimer() => _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() => _timer?.Dispose();
    }

    /// <summary>Xamarin.Forms' image cache store, in a folder.</summary>
    class FolderStore : IIsolatedStorageFile
    {
        readonly string _root;
        public FolderStore(string root) { _root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(_root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, whereas Android fills it with the Device.Styles entries such as title and body
        /// styles, so those keys resolve to nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class FormsPlatform
    {
        /// <summary>Installs the stand-in platform, as Forms.Init does on the phone.</summary>
        public static void Install(UiThread ui)
        {
            Device.PlatformServices = new PlatformServices(ui);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }
    }
}
