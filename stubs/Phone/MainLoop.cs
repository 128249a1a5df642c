// Stand-in of the phone's main (UI) thread, shared by every stand-in in stubs/: the Android looper,
// Xamarin.Forms' BeginInvokeOnMainThread and timers, Xamarin.Essentials' MainThread and the await
// continuations of UI code all run here. The launcher owns the thread and runs the queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Phone
{
    public static class MainLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Tuple<DateTime, Action>> timers = new List<Tuple<DateTime, Action>>();
        static int mainThreadId = -1;

        public static SynchronizationContext Context { get; } = new LoopContext();

        /// <summary>Makes the calling thread the phone's main thread.</summary>
        public static void Attach()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        public static void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (gate)
            {
                timers.Add(Tuple.Create(DateTime.UtcNow + delay, action));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs what is due on the main thread, waiting up to <paramref name="waitMs"/> for work to
        /// arrive. Returns false when nothing ran.
        /// </summary>
        public static bool RunPending(int waitMs)
        {
            var due = new List<Action>();
            lock (gate)
            {
                var until = DateTime.UtcNow.AddMilliseconds(waitMs);
                while (true)
                {
                    var now = DateTime.UtcNow;
                    while (queue.Count > 0) due.Add(queue.Dequeue());
                    foreach (var t in timers.FindAll(x => x.Item1 <= now))
                    {
                        timers.Remove(t);
                        due.Add(t.Item2);
                    }
                    if (due.Count > 0 || now >= until || HasQuit) break;
                    var next = until;
                    foreach (var t in timers) if (t.Item1 < next) next = t.Item1;
                    Monitor.Wait(gate, next - now);
                }
            }
            foreach (var action in due)
            {
                try { action(); }
                catch (Exception e)
                {
                    // An exception nothing catches on the main thread ends the app, as on Android.
                    Screen.Log("[la app se ha detenido] " + e);
                    Quit();
                    break;
                }
            }
            return due.Count > 0;
        }

        /// <summary>Set when the app ends its own process; the launcher stops.</summary>
        public static bool HasQuit { get; private set; }

        public static void Quit()
        {
            lock (gate)
            {
                HasQuit = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>True while timers are pending (the launcher keeps pumping while input waits).</summary>
        public static bool HasTimers { get { lock (gate) return timers.Count > 0; } }

        static int pendingOperations;

        /// <summary>
        /// UI handlers (async void) still running: they count from their start to their end, also
        /// while they wait for the network, a delay or the person.
        /// </summary>
        public static int PendingOperations => Volatile.Read(ref pendingOperations);

        class LoopContext : SynchronizationContext
        {
            public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);

            public override void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
