// Stand-in for the Xamarin.Forms Android platform: no renderer runs on this machine, so this
// headless platform gives the shared code one main thread (a queue of actions with its own
// SynchronizationContext), timers, an animation ticker and the device facts it asks for.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CajaAdicional.Start
{
    /// <summary>
    /// The main thread: runs posted actions in order until Quit. Exceptions that escape an action
    /// (as from an async void handler) are written out and kept, where a phone would crash.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();
        public Task Finished => finished.Task;
        readonly TaskCompletionSource<bool> finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public void Invoke(Action action)
        {
            try { queue.Add(action); } catch (InvalidOperationException) { }
        }

        public override void Post(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state);
            else Run(() => { d(state); return true; }).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs a function on the main thread and hands back its result.</summary>
        public Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Invoke(() =>
            {
                try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public void Quit() => queue.CompleteAdding();

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    Errors.Enqueue(e);
                    Console.WriteLine("[Unhandled] " + e);
                }
            }
            finished.TrySetResult(true);
        }
    }

    public sealed class HeadlessPlatform : IPlatformServices
    {
        readonly MainLoop loop;

        public HeadlessPlatform(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;
        /// <summary>
        /// The theme is always Light here, while the Android platform follows the device's night
        /// mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Invoke(action);

        public Ticker CreateTicker() => new HeadlessTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        /// <summary>
        /// Named sizes are fixed numbers here, whatever the element type or useOldSizes, while the
        /// Android platform derives them from the device's text sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Fetching a stream always throws here, while the Android platform downloads the URI over
        /// HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("No network on the headless platform: " + uri);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("No isolated storage on the headless platform");

        public void OpenUriAction(Uri uri) => Console.WriteLine("[OpenUri] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Invoke(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Console.WriteLine("[Quit]");
            loop.Quit();
        }

        /// <summary>
        /// Every view measures 100 by 40 here, whatever the constraints, while the Android platform
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 40));
    }

    /// <summary>Animation frames every 16 ms on the main thread, so ScaleTo and the like finish.</summary>
    sealed class HeadlessTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HeadlessTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Invoke(() => SendSignals(16)), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1280, 800);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
