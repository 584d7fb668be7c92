using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MideTec.Tests
{
    /// <summary>
    /// The device's main thread for the tests: the looper runs on its own thread, and the tests
    /// hand it work and wait for the screen to reach a state.
    /// </summary>
    public static class Ui
    {
        static Ui()
        {
            Fleet.Start();
            new Thread(() => Looper.MainLooper.Loop()) { IsBackground = true, Name = "main" }.Start();
            while (Looper.MainLooper.Thread == null) Thread.Sleep(1);
            Run(() => Forms.Init(null, null));
        }

        public static T Run<T>(Func<T> func)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return func();
            var result = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action action) => Run(() => { action(); return true; });

        /// <summary>Checks the condition on the main thread until it holds; fails after the timeout.</summary>
        public static void WaitUntil(Func<bool> condition, int timeoutMs = 15000, string what = null)
        {
            Poll(() => Run(condition), timeoutMs, what);
        }

        /// <summary>Checks the condition off the main thread until it holds; fails after the timeout.</summary>
        public static void Poll(Func<bool> condition, int timeoutMs = 15000, string what = null)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Timed out waiting for " + (what ?? "the condition"));
                Thread.Sleep(20);
            }
        }
    }
}
