// Stand-in for the Windows head's UI thread and its dispatcher (WinUI's DispatcherQueue behind MAUI's
// IDispatcher): one thread that runs queued work in order, with a SynchronizationContext so awaits come
// back to it, installed through DispatcherProvider.SetCurrent as the platform head does.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Host;

public static class MauiThread
{
    static readonly object Gate = new();
    static UiThreadDispatcher _dispatcher;

    /// <summary>The UI thread's dispatcher (null before Start).</summary>
    public static IDispatcher Dispatcher => _dispatcher;

    /// <summary>Starts the UI thread once and makes its dispatcher MAUI's dispatcher for that thread.</summary>
    public static IDispatcher Start()
    {
        lock (Gate)
        {
            if (_dispatcher != null)
                return _dispatcher;
            _dispatcher = new UiThreadDispatcher();
            DispatcherProvider.SetCurrent(new Provider());
            return _dispatcher;
        }
    }

    /// <summary>Runs <paramref name="func"/> on the UI thread and waits for its result.</summary>
    public static T Invoke<T>(Func<T> func)
    {
        var d = (UiThreadDispatcher)Start();
        if (!d.IsDispatchRequired)
            return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        d.Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

    sealed class Provider : IDispatcherProvider
    {
        public IDispatcher GetForCurrentThread() => _dispatcher.IsDispatchRequired ? null : _dispatcher;
    }

    sealed class UiThreadDispatcher : IDispatcher
    {
        readonly BlockingCollection<Action> _queue = new();
        readonly Thread _thread;

        public UiThreadDispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "MAUI UI thread" };
            _thread.Start();
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception from queued work is only written to standard error, and the loop
                // goes on to the next item. On WinUI, such an exception reaches
                // Application.UnhandledException instead.
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine($"UI thread: unhandled exception: {e}"); }
            }
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        /// <summary>
        /// Always returns true, even for work that will never run. MAUI's Windows dispatcher
        /// instead returns whether DispatcherQueue.TryEnqueue accepted the work, and that is false
        /// once the queue has shut down.
        /// </summary>
        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);
    }

    sealed class UiContext(UiThreadDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class Timer(IDispatcher dispatcher) : IDispatcherTimer
    {
        System.Threading.Timer _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            _timer = new System.Threading.Timer(_ => dispatcher.Dispatch(OnTick), null, Interval,
                IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        void OnTick()
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
