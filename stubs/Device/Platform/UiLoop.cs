// Stands in for the phone's UI thread: one thread that runs queued work in order, with a
// SynchronizationContext so that an await on this thread comes back to it, as on a phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Mobile.Stubs.Phone
{
    /// <summary>
    /// The main (UI) thread of the stand-in phone. Work is posted to it and runs one item at a time.
    /// </summary>
    public sealed class UiLoop
    {
        struct WorkItem
        {
            public Action Action;
            public bool CountsAsActivity;
        }

        readonly object _lock = new object();
        readonly Queue<WorkItem> _queue = new Queue<WorkItem>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Thread _thread;
        long _lastActivityMs;
        bool _running;

        /// <summary>Raised on the loop thread when an exception escapes a work item.</summary>
        public event Action<Exception> UnhandledException;

        /// <summary>Raised on the loop thread each time the queue has run empty.</summary>
        public event Action Idle;

        public UiLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        public bool IsLoopThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        /// <summary>Work items waiting or running.</summary>
        public int Pending
        {
            get { lock (_lock) return _queue.Count + (_running ? 1 : 0); }
        }

        /// <summary>Milliseconds since the last work item that counts as activity ran or was posted.</summary>
        public long QuietMilliseconds
        {
            get { return _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivityMs); }
        }

        /// <summary>
        /// Queues work for the UI thread. Timer ticks pass countsAsActivity false, so a page that
        /// ticks a clock does not keep the screen from settling.
        /// </summary>
        public void Post(Action action, bool countsAsActivity = true)
        {
            if (action == null)
                return;
            lock (_lock)
            {
                _queue.Enqueue(new WorkItem { Action = action, CountsAsActivity = countsAsActivity });
                if (countsAsActivity)
                    Interlocked.Exchange(ref _lastActivityMs, _clock.ElapsedMilliseconds);
                Monitor.Pulse(_lock);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; exceptions come back to the caller.</summary>
        public void Invoke(Action action, bool countsAsActivity = true)
        {
            Invoke<object>(() => { action(); return null; }, countsAsActivity);
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for its result. A look that changes nothing
        /// passes countsAsActivity false, so it doesn't delay the screen's settling.
        /// </summary>
        public T Invoke<T>(Func<T> func, bool countsAsActivity = true)
        {
            if (IsLoopThread)
                return func();

            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                }, countsAsActivity);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            while (true)
            {
                WorkItem item;
                bool idle = false;
                lock (_lock)
                {
                    while (_queue.Count == 0)
                        Monitor.Wait(_lock);
                    item = _queue.Dequeue();
                    _running = true;
                }

                Execute(item.Action);
                if (item.CountsAsActivity)
                    Interlocked.Exchange(ref _lastActivityMs, _clock.ElapsedMilliseconds);

                lock (_lock)
                {
                    _running = false;
                    idle = _queue.Count == 0;
                }
                if (idle && Idle != null)
                    Execute(() => Idle());
            }
        }

        void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var handler = UnhandledException;
                if (handler != null)
                {
                    try { handler(ex); } catch { }
                }
            }
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            readonly UiLoop _loop;

            public UiSynchronizationContext(UiLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _loop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _loop.Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
