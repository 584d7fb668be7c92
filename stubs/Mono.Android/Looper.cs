// Stand-in for the Android device (Mono.Android): the main thread's message loop.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main looper runs posted actions one at a time, in order, on the thread that called Loop.
    /// While it runs, that thread's SynchronizationContext posts here, so awaits resume on it.
    /// </summary>
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        private Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => _thread == Thread.CurrentThread;

        public Thread Thread => _thread;

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the loop on the calling thread until Quit.</summary>
        public void Loop()
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Written out and the loop goes on, as in a device's crash log.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                }
            }
        }

        public void Quit() => _queue.CompleteAdding();

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) { _looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

}
