// Stand-in for the Windows Phone 7.1 platform: the UI thread, its dispatcher and DispatcherTimer.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>The phone's one UI thread: work queued by BeginInvoke runs on it, in order.</summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<KeyValuePair<int, Action>> mQueue = new BlockingCollection<KeyValuePair<int, Action>>();
        private readonly Thread mThread;
        private int mBusy;

        /// <summary>Which run of the app the work belongs to: work of an app that has ended is dropped.</summary>
        internal int Generation;
        private const int Always = -1;

        internal Dispatcher()
        {
            mThread = new Thread(Run) { IsBackground = true, Name = "UI" };
            mThread.Start();
        }

        public bool CheckAccess() { return Thread.CurrentThread == mThread; }

        public void BeginInvoke(Action a) { BeginInvoke(a, Stale(a) ? -2 : Generation); }

        /// <summary>The app assembly of the run now going: work whose code is of an ended run is dropped.</summary>
        internal static System.Reflection.Assembly CurrentApp;

        internal static bool Stale(Delegate d)
        {
            System.Reflection.Assembly a = d.Method.Module.Assembly;
            return CurrentApp != null && a != CurrentApp && System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(a) != System.Runtime.Loader.AssemblyLoadContext.Default;
        }

        internal void BeginInvoke(Action a, int generation)
        {
            Interlocked.Increment(ref mBusy);
            if (!mQueue.TryAdd(new KeyValuePair<int, Action>(generation, a))) Interlocked.Decrement(ref mBusy);
        }

        /// <summary>Runs the work on the UI thread and waits for it (the phone's own touches come this way).</summary>
        internal T Invoke<T>(Func<T> f)
        {
            if (CheckAccess()) return f();
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                BeginInvoke(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } }, Always);
                if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("the UI thread did not answer");
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }

        internal void Invoke(Action a) { Invoke<object>(() => { a(); return null; }); }

        /// <summary>True when no queued work is waiting or running.</summary>
        internal bool IsIdle { get { return Volatile.Read(ref mBusy) == 0; } }

        internal void Shutdown() { mQueue.CompleteAdding(); }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (KeyValuePair<int, Action> a in mQueue.GetConsumingEnumerable())
            {
                try { if (a.Key == Generation || a.Key == Always) a.Value(); }
                catch (Exception e) { Application.RaiseUnhandled(e); }
                finally { Interlocked.Decrement(ref mBusy); }
            }
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher mDispatcher;
        public DispatcherSynchronizationContext(Dispatcher d) { mDispatcher = d; }
        public override void Post(SendOrPostCallback d, object state) { mDispatcher.BeginInvoke(() => d(state), Dispatcher.Stale(d) ? -2 : mDispatcher.Generation); }
        public override void Send(SendOrPostCallback d, object state) { mDispatcher.Invoke(() => d(state)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    /// <summary>A timer whose Tick runs on the UI thread.</summary>
    public class DispatcherTimer
    {
        private Timer mTimer;
        private readonly Dispatcher mDispatcher = Deployment.Current.Dispatcher;
        private readonly int mGeneration = Deployment.Current.Dispatcher.Generation;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return mTimer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            long ms = Math.Max(1, (long)Interval.TotalMilliseconds);
            Timer t = null;
            t = new Timer(_ => mDispatcher.BeginInvoke(() => { if (mTimer == t && Tick != null) Tick(this, EventArgs.Empty); }, mGeneration), null, ms, ms);
            mTimer = t;
        }

        public void Stop()
        {
            if (mTimer != null) { mTimer.Dispose(); mTimer = null; }
        }
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    public class Deployment : DependencyObject
    {
        private static Deployment sCurrent;
        public static Deployment Current
        {
            get { if (sCurrent == null) sCurrent = new Deployment(new Dispatcher()); return sCurrent; }
        }
        private readonly Dispatcher mDispatcher;
        private Deployment(Dispatcher d) { mDispatcher = d; }
        internal Dispatcher UIDispatcher { get { return mDispatcher; } }
    }
}
