using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TalvoTia.Host
{
    /// <summary>
    /// The phone's main thread: a queue of work and the timers, run one turn at a time by the
    /// host's loop on the thread that created it.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);

        public int ThreadId { get; } = Environment.CurrentManagedThreadId;

        public bool IsMainThread => Environment.CurrentManagedThreadId == ThreadId;

        /// <summary>
        /// What a queued action or timer threw; the loop goes on, as a debugger would let it.
        /// </summary>
        public event Action<Exception> Failed;

        public void Enqueue(Action action)
        {
            lock (queue) queue.Enqueue(action);
            wake.Set();
        }

        public void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (timers) timers.Add((DateTime.UtcNow + interval, interval, callback));
            wake.Set();
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>
        /// Runs what is queued now and the timers that are due; true when anything ran.
        /// </summary>
        public bool RunOnce()
        {
            List<Action> work;
            lock (queue) { work = queue.ToList(); queue.Clear(); }
            List<(DateTime Due, TimeSpan Interval, Func<bool> Callback)> due;
            var now = DateTime.UtcNow;
            lock (timers) { due = timers.Where(t => t.Due <= now).ToList(); timers.RemoveAll(t => t.Due <= now); }
            foreach (var action in work) Run(action);
            foreach (var timer in due)
            {
                Run(() =>
                {
                    if (timer.Callback()) lock (timers) timers.Add((DateTime.UtcNow + timer.Interval, timer.Interval, timer.Callback));
                });
            }
            return work.Count > 0 || due.Count > 0;
        }

        public bool HasWork
        {
            get { lock (queue) return queue.Count > 0; }
        }

        /// <summary>
        /// Sleeps until work is queued, the next timer is due or the given time has passed.
        /// </summary>
        public void Wait(TimeSpan max)
        {
            lock (timers)
            {
                if (timers.Count > 0)
                {
                    var next = timers.Min(t => t.Due) - DateTime.UtcNow;
                    if (next < max) max = next < TimeSpan.Zero ? TimeSpan.Zero : next;
                }
            }
            if (!HasWork) wake.WaitOne(max);
        }

        void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Failed?.Invoke(e); }
        }
    }

    /// <summary>
    /// What the phone's Forms platform supplies: the main thread, timers, sizes, hashes and the
    /// outside calls, here answered by the host's loop and console.
    /// </summary>
    public class HostPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly Action<string> print;

        public HostPlatformServices(MainLoop loop, Action<string> print)
        {
            this.loop = loop;
            this.print = print;
        }

        /// <summary>
        /// Set by the host: what quitting the application does.
        /// </summary>
        public Action Quit { get; set; }

        public bool IsInvokeRequired => !loop.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's sizes in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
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
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Path.GetTempPath(), "talvotia-host-store"));

        public void OpenUriAction(Uri uri) => print("(opens " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.AddTimer(interval, callback);

        public void QuitApplication() => Quit?.Invoke();

        /// <summary>
        /// Plain sizes: a line of text, as wide as its characters, within the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view switch
            {
                Label label => label.Text ?? label.FormattedText?.ToString(),
                Button button => button.Text,
                Entry entry => string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
                _ => null
            };
            var width = text != null ? 8 * text.Length : 40;
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(text != null ? 20 : 40, heightConstraint)));
        }
    }

    /// <summary>
    /// Forms' animation clock, ticking on the host's loop about sixty times a second while enabled.
    /// </summary>
    class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        int generation;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer()
        {
            var current = ++generation;
            loop.AddTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (current != generation) return false;
                SendSignals();
                return current == generation;
            });
        }

        protected override void DisableTimer() => generation++;
    }

    /// <summary>
    /// A phone's screen: 360 by 640 units at three pixels each.
    /// </summary>
    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The system's resources: the host's phone has no styles of its own.
    /// </summary>
    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The application's own store, a folder.
    /// </summary>
    class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}
