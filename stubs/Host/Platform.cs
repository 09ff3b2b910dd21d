// Stand-in for the phone platform's services under the forms toolkit (what its Forms.Init() installs):
// main-thread dispatch, timers, named sizes, device info, system styles, and the storage of
// Application.Properties, kept here in a JSON file with each value's type.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SaisieFrais.Host
{
    /// <summary>The phone's single UI thread: a queue of actions run one by one, with a
    /// SynchronizationContext posting to it (so awaits resume there).</summary>
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback cb, object state, bool counted)> queue = new();
        readonly Thread thread;
        int pending;

        /// <summary>Exceptions escaping posted work (e.g. an async void handler): a phone app would crash.</summary>
        public event Action<Exception> Unhandled;

        public UiThread(string name)
        {
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (cb, state, counted) in queue.GetConsumingEnumerable())
            {
                try { cb(state); }
                catch (Exception e) { Unhandled?.Invoke(e); }
                finally { if (counted) Interlocked.Decrement(ref pending); }
            }
        }

        void Enqueue(SendOrPostCallback cb, object state, bool counted)
        {
            if (counted) Interlocked.Increment(ref pending);
            try { queue.Add((cb, state, counted)); }
            catch (InvalidOperationException) { if (counted) Interlocked.Decrement(ref pending); }
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>No posted work waiting or running (the host's own Invoke calls are not counted).</summary>
        public bool Idle => Volatile.Read(ref pending) == 0;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, true);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent) return f();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Enqueue(_ =>
            {
                try { result = f(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null, false);
            if (!done.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("the UI thread did not answer within 60 s");
            error?.Throw();
            return result;
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            if (!IsCurrent) thread.Join(TimeSpan.FromSeconds(5));
        }
    }

    /// <summary>Counts HTTP requests in flight, from the runtime's HttpClient diagnostic events; a
    /// request counts until its response's content has been read.</summary>
    static class HttpWatch
    {
        static int inFlight;
        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Install() => DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    {
                        // Stop comes with the headers: the content is buffered here, before the app reads it.
                        try { (e.Value.GetType().GetProperty("Response")?.GetValue(e.Value) as HttpResponseMessage)?.Content?.LoadIntoBufferAsync().Wait(); }
                        catch (AggregateException) { } // the app's own read meets the same error
                        Interlocked.Decrement(ref inFlight);
                    }
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                }), (name, _, _) => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
        }));

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>IPlatformServices of this host; the UI thread is the current Phone's.</summary>
    sealed class HostPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static bool installed;
        public static volatile UiThread Ui;
        public static Action<string> Report = _ => { };

        /// <summary>What a platform's Forms.Init() does, once per process.</summary>
        public static void Install()
        {
            if (installed) return;
            installed = true;
            HttpWatch.Install();
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
        }

        public bool IsInvokeRequired => !Ui.IsCurrent;
        public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        /// <summary>
        /// Every name gives Color.Default here, while the phone platforms map their own named
        /// system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Always Light, whatever the machine's setting, while a phone reports the theme its user
        /// chose.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        /// <summary>
        /// The URI is only passed to Report, not opened in a browser or another app as on a phone.
        /// </summary>
        public void OpenUriAction(Uri uri) => Report("opened uri " + uri);
        /// <summary>
        /// Code that compares Device.RuntimePlatform with Device.Android or Device.iOS takes
        /// neither branch here.
        /// </summary>
        public string RuntimePlatform => "Host";
        public void QuitApplication() => Report("the app asked to quit");
        /// <summary>
        /// Every view measures 100 by 40 whatever the constraints, where a phone measures the
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Title => 24,
            NamedSize.Subtitle => 16, _ => 14,
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Ui.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }
    }

    sealed class HostTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => HostPlatformServices.Ui.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen stays a 360 by 640 portrait phone at scale 3; the orientation never changes
        /// here.
        /// </summary>
        public HostDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                d[key] = new Style(typeof(Label));
            return d;
        }
    }

    /// <summary>The app's private storage (image caches and the like), under the temp folder.</summary>
    sealed class AppStore : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "SaisieFrais", "appstore");
        static string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// <summary>Application.Properties between launches: a JSON object of {"type": ..., "value": ...}
    /// per key, so a long comes back a long and a DateTime a DateTime. Answers synchronously.</summary>
    public sealed class PropertiesFile : IDeserializer
    {
        public static string Path { get; set; }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(Read(Path));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Write(Path, properties);
            return Task.CompletedTask;
        }

        public static IDictionary<string, object> Read(string path)
        {
            var result = new Dictionary<string, object>();
            if (path == null || !File.Exists(path)) return result;
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), settings) ?? new JObject();
            foreach (var p in json.Properties())
            {
                var type = Type.GetType((string)p.Value["type"] ?? "", false);
                var value = p.Value["value"];
                result[p.Name] = type == null || value == null || value.Type == JTokenType.Null ? null : value.ToObject(type);
            }
            return result;
        }

        public static void Write(string path, IDictionary<string, object> properties)
        {
            // With no Path set, properties are neither saved nor read back, so each launch starts
            // with an empty Application.Properties.
            if (path == null) return;
            var json = new JObject();
            foreach (var kv in properties.ToList())
                json[kv.Key] = new JObject
                {
                    ["type"] = kv.Value == null ? null : kv.Value.GetType().FullName + ", " + kv.Value.GetType().Assembly.GetName().Name,
                    ["value"] = kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value),
                };
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, json.ToString(Formatting.Indented));
            File.Move(tmp, path, true);
        }
    }
}
