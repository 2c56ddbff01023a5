// Stand-in for the phone platform under Xamarin.Forms: one UI thread with its own
// SynchronizationContext, timers and the animation ticker, device info, and the services
// Application needs (system resources, Application.Properties kept in a file of the data folder).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    /// <summary>The UI thread: runs posted work in order, and tells whether work is pending.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();
        readonly Thread _thread;
        readonly Action<Exception> _onError;
        int _pending;
        int _asyncOperations;

        public UiThread(Action<Exception> onError)
        {
            _onError = onError;
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        /// <summary>Runs on the UI thread each time its queue runs empty.</summary>
        public Action Drained { get; set; }
        public bool IsCurrent => Thread.CurrentThread == _thread;
        public bool Busy => Volatile.Read(ref _pending) > 0;

        /// <summary>Async void methods started on the UI thread that have not finished (waiting for I/O, a delay or the user).</summary>
        public bool Awaiting => Volatile.Read(ref _asyncOperations) > 0;

        public override void OperationStarted() => Interlocked.Increment(ref _asyncOperations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _asyncOperations);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                _queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref _pending); // stopped: the work is dropped
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Invoke(() => d(state), Timeout.InfiniteTimeSpan);
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs a function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func, TimeSpan timeout)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(timeout))
            {
                throw new TimeoutException("The UI thread did not answer within " + timeout.TotalSeconds + " s.");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action, TimeSpan timeout) => Invoke(() => { action(); return 0; }, timeout);

        public void Stop()
        {
            _queue.CompleteAdding();
            if (!IsCurrent)
            {
                _thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                    if (_queue.Count == 0)
                    {
                        Drained?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    _onError(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }
    }

    /// <summary>The animation ticker: signals on the UI thread about 60 times a second while enabled.</summary>
    sealed class UiTicker : Ticker
    {
        readonly UiThread _ui;
        Timer _timer;

        public UiTicker(UiThread ui) => _ui = ui;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class TextDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Every screen size here is fixed at 1080 by 1920 pixels, 360 by 640 scaled, with a
        /// scaling factor of 3, whatever the host; a real device's DeviceInfo reports its own
        /// screen.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>Xamarin.Forms' view of the platform.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new();
        readonly UiThread _ui;
        readonly TextDevice _device;
        readonly string _storeFolder;
        readonly ConcurrentDictionary<object, DateTime> _timers = new();

        public PlatformServices(UiThread ui, TextDevice device, string dataFolder)
        {
            _ui = ui;
            _device = device;
            _storeFolder = Path.Combine(dataFolder, "store");
        }

        public const string Platform = "TextDevice";
        public bool IsInvokeRequired => !_ui.IsCurrent;
        public string RuntimePlatform => Platform;
        /// <summary>
        /// The theme is always Light in this stub, whereas a real platform reports the theme the
        /// user has chosen on the device.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>True while a timer will fire within the given time.</summary>
        public bool TimerDueWithin(TimeSpan span) => _timers.Values.Any(due => due <= DateTime.UtcNow + span);

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var key = new object();
            Timer timer = null;
            _timers[key] = DateTime.UtcNow + interval;
            timer = new Timer(_ => _ui.Post(__ =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                    {
                        _timers[key] = DateTime.UtcNow + interval;
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        _timers.TryRemove(key, out DateTime _);
                        timer.Dispose();
                    }
                }
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new UiTicker(_ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        /// <summary>
        /// The named font sizes are fixed numbers here: targetElementType and useOldSizes are
        /// ignored, as are the device's font settings, which the real platforms take into account.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 20,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 18,
            _ => 14,
        };

        /// <summary>
        /// Every name gives Color.Default in this stub, whereas the real platforms look the name up
        /// among the system's named colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(_storeFolder);

        /// <summary>
        /// This stub only prints the address; a real platform hands it to the system to open,
        /// usually in the browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => _device.Print("OPEN URL: " + uri);

        public void QuitApplication() => _device.Print("QUIT: the app asked to close");

        /// <summary>Text views measure by their text (8 per character, 20 per line); others by nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // This stub does no native measuring: the width is 8 per character of a Label, Button
            // or Entry text, capped at the width constraint, and the height is always 20, so a
            // 10-character label asks for 80 by 20 and any other view for 0 by 20. Fonts, line
            // breaks and the height constraint are ignored, whereas a real platform measures the
            // native control.
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            return new SizeRequest(new Size(Math.Min(text.Length * 8, widthConstraint), 20));
        }
    }

    /// <summary>The app's isolated storage: a folder of the data folder.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string _root;

        public FolderStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Application.Properties in a file of the data folder; synchronous, so it never needs the UI thread.</summary>
    sealed class PropertiesFile : IDeserializer
    {
        readonly string _path;
        readonly DataContractSerializer _serializer = new(typeof(Dictionary<string, object>));

        public PropertiesFile(string dataFolder) => _path = Path.Combine(dataFolder, "properties.xml");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (this)
            {
                if (!File.Exists(_path))
                {
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                }
                using var stream = File.OpenRead(_path);
                return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)_serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (this)
            {
                var temp = _path + ".tmp";
                using (var stream = File.Create(temp))
                {
                    _serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
                File.Move(temp, _path, true);
            }
            return Task.CompletedTask;
        }
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary comes back empty in this stub, whereas the real platforms fill it with
        /// the device styles, such as the body and title text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Counts HTTP requests in flight (from any thread), so "idle" can wait for the network.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static HttpWatch _instance;
        int _inFlight;
        public static HttpWatch Instance => _instance ??= Create();
        public bool Busy => Volatile.Read(ref _inFlight) > 0;

        static HttpWatch Create()
        {
            var watch = new HttpWatch();
            DiagnosticListener.AllListeners.Subscribe(watch);
            return watch;
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref _inFlight);
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop" && Interlocked.Decrement(ref _inFlight) < 0)
            {
                Interlocked.Exchange(ref _inFlight, 0); // its start came before the watch
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
