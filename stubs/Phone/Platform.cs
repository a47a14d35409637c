// Stand-in for the phone's Xamarin.Forms platform (what Forms.Init does on Android): the main
// thread's loop (a SynchronizationContext; BeginInvokeOnMainThread and StartTimer post to it),
// Device.PlatformServices, Device.Info, the animation ticker and what Application asks
// DependencyService for (system resources, the properties store).
using System;
using System.Collections.Generic;
using System.Diagnostics;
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

namespace Phone
{
    /// <summary>The main thread's loop. Whoever pumps it (RunUntilSettled) is the main thread.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        sealed class PhoneTimer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public bool Repeating;
        }

        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback, object)> work = new Queue<(SendOrPostCallback, object)>();
        readonly List<PhoneTimer> timers = new List<PhoneTimer>();
        DateTime lastWork = DateTime.UtcNow;

        public static MainLoop Current { get; set; }
        public Thread Thread { get; private set; }
        public bool Stopped { get; private set; }
        public Action<Exception> OnError { get; set; }
        public Action OnIdle { get; set; }

        public bool IsMainThread => Thread.CurrentThread == Thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate) {
                if (Stopped) return;
                work.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Gives up waiting after 30 seconds and returns even if the callback has not run yet,
        /// unlike SynchronizationContext.Send, which returns only once the callback has finished.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => {
                try { d(s); } finally { done.Set(); }
            }, state);
            done.Wait(TimeSpan.FromSeconds(30));
        }

        public void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate) {
                if (Stopped) return;
                timers.Add(new PhoneTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        public void Stop()
        {
            lock (gate) {
                Stopped = true;
                work.Clear();
                timers.Clear();
                Monitor.PulseAll(gate);
            }
        }

        void Run(SendOrPostCallback d, object state)
        {
            try {
                d(state);
            } catch (Exception e) {
                OnError?.Invoke(e);
            }
        }

        void Fire(PhoneTimer t)
        {
            bool again = false;
            try {
                again = t.Callback();
            } catch (Exception e) {
                OnError?.Invoke(e);
            }
            if (!again) return;
            lock (gate) {
                if (Stopped) return;
                t.Due = DateTime.UtcNow + t.Interval;
                t.Repeating = true;
                timers.Add(t);
            }
        }

        /// <summary>
        /// Runs work until the app has settled: nothing queued and no web request out for quietMs,
        /// then one-shot timers (a timer that never fired yet, due within a minute) are run early
        /// one at a time, the way time would bring them. Returns early when isBlocked says a
        /// dialog waits for an answer, or when the loop stops. Repeating timers run on time and
        /// never keep the app from settling.
        /// </summary>
        public void RunUntilSettled(int quietMs, Func<bool> isBlocked, TimeSpan? atLeast = null)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this);
            Thread = Thread.CurrentThread;
            var notBefore = DateTime.UtcNow + (atLeast ?? TimeSpan.Zero);
            try {
                while (!Stopped) {
                    (SendOrPostCallback, object)? item = null;
                    PhoneTimer due = null;
                    var now = DateTime.UtcNow;
                    lock (gate) {
                        if (work.Count > 0) {
                            item = work.Dequeue();
                        } else {
                            due = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                            if (due != null) timers.Remove(due);
                        }
                    }
                    if (item != null) {
                        Run(item.Value.Item1, item.Value.Item2);
                        lastWork = DateTime.UtcNow;
                        continue;
                    }
                    if (due != null) {
                        Fire(due);
                        if (!due.Repeating) lastWork = DateTime.UtcNow;
                        continue;
                    }
                    OnIdle?.Invoke();
                    lock (gate) {
                        if (work.Count > 0) continue;
                    }
                    now = DateTime.UtcNow;
                    var quietFor = now - lastWork;
                    var waitMs = quietMs - (int)quietFor.TotalMilliseconds;
                    if (waitMs <= 0 && HttpWatch.InFlight == 0 && now >= notBefore) {
                        if (isBlocked()) return;
                        PhoneTimer next;
                        lock (gate) {
                            next = timers.Where(t => !t.Repeating && t.Due <= now.AddMinutes(1)).OrderBy(t => t.Due).FirstOrDefault();
                            if (next != null) timers.Remove(next);
                        }
                        if (next == null) return;
                        Fire(next);
                        lastWork = DateTime.UtcNow;
                        continue;
                    }
                    if (waitMs <= 0) waitMs = 50;
                    if (now < notBefore) waitMs = Math.Min(waitMs, (int)(notBefore - now).TotalMilliseconds + 1);
                    lock (gate) {
                        if (work.Count > 0 || Stopped) continue;
                        var firstTimer = timers.Count == 0 ? DateTime.MaxValue : timers.Min(t => t.Due);
                        if (firstTimer < DateTime.MaxValue) {
                            waitMs = Math.Min(waitMs, Math.Max(1, (int)(firstTimer - now).TotalMilliseconds + 1));
                        }
                        Monitor.Wait(gate, waitMs);
                    }
                }
            } finally {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }
    }

    /// <summary>Counts the web requests in flight (HttpClient's diagnostic events), so the phone
    /// does not call the app settled while it waits for the server.</summary>
    static class HttpWatch
    {
        static int inFlight;
        public static int InFlight => Volatile.Read(ref inFlight);

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value) => next(value);
        }

        public static void Install()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener => {
                if (listener.Name != "HttpHandlerDiagnosticListener") return;
                listener.Subscribe(new Observer<KeyValuePair<string, object>>(e => {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
                }), (name, a, b) => true);
            }));
        }
    }

    sealed class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => MainLoop.Current?.IsMainThread != true;

        /// <summary>
        /// Always light here, unlike Android, where the requested theme follows the system's dark
        /// mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Current?.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            var sizes = new[] { 14d, 10, 14, 17, 22, 16, 14, 24, 16, 12 }; // Default, Micro … Caption
            return sizes[Math.Clamp((int)size, 0, sizes.Length - 1)];
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new PhoneStorage(Path.Combine(PhoneRunner.DataFolder, "isolated"));

        /// <summary>
        /// Only prints the address, where Android hands it to another app through an intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneRunner.Current?.Print("[opens " + uri + "]");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Current?.AddTimer(interval, callback);

        public void QuitApplication() => PhoneRunner.Current?.Quit();

        /// <summary>
        /// Every native view measures at most 100 wide and 20 high whatever it holds, unlike
        /// Android, which measures the native control itself.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(20, heightConstraint)));
    }

    /// <summary>Animations end at once: a text screen has nothing to animate.</summary>
    sealed class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void DisableTimer() { }
        protected override void EnableTimer() { }
    }

    /// <summary>
    /// Screen size and scale are fixed here, where Android reports the display of the device it
    /// runs on.
    /// </summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so no Device.Styles key resolves through this stub, unlike Android,
        /// which supplies those styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class PhoneProperties : IDeserializer
    {
        /// <summary>
        /// Saved properties live only in this static dictionary for the life of the process, unlike
        /// the platform's deserializer, which writes them to a file in isolated storage so they
        /// survive a restart.
        /// </summary>
        static IDictionary<string, object> saved = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    sealed class PhoneStorage : IIsolatedStorageFile
    {
        readonly string root;
        public PhoneStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
        string FullPath(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(FullPath(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
    }

    static class PhonePlatform
    {
        static bool started;

        /// <summary>Sets up Xamarin.Forms once per process.</summary>
        public static void Init()
        {
            if (started) return;
            started = true;
            HttpWatch.Install();
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            DependencyService.Register<IDeserializer, PhoneProperties>();
            TaskScheduler.UnobservedTaskException += (s, e) => {
                PhoneRunner.Current?.Print("! unobserved: " + PhoneRunner.OneLine(e.Exception.GetBaseException()));
                e.SetObserved();
            };
        }
    }
}
