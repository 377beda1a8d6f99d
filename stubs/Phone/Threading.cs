// Stand-in for Silverlight's System.Windows.Threading: one UI thread that runs a queue of work, with a
// SynchronizationContext for it, and DispatcherTimer ticking on that thread.
using System.Collections.Concurrent;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;

        internal Dispatcher()
        {
            SynchronizationContext = new DispatcherSynchronizationContext(this);
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public SynchronizationContext SynchronizationContext { get; }

        public bool CheckAccess() => Thread.CurrentThread == thread;

        public void BeginInvoke(Action a) => queue.Add(a);

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // As on the phone, the application sees it first; unhandled, it is reported and the queue goes on.
                    if (Application.Current?.OnUnhandledException(ex) != true)
                        Console.WriteLine("Unhandled exception: " + ex);
                }
            }
        }
    }

    sealed class DispatcherSynchronizationContext(Dispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
    }

    public class DispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer t = null;
            t = timer = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (timer == t) Tick?.Invoke(this, EventArgs.Empty);
            }));
            t.Change(Interval, Interval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
