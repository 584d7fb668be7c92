/*
 * Runs a callback once after a delay and then again after each period until cancelled. It is built
 * on Task.Delay and on the class's own cancellation token. The constructor starts the schedule at
 * once, and Dispose cancels that token.
 */
using System;
using System.Threading.Tasks;

namespace DorteTia.Mobile.Threading
{
    public sealed class Timer : System.Threading.CancellationTokenSource, IDisposable
    {
        TimerCallback _callback;
        object _state;
        int _dueTime;
        int _period;
        bool _waitForCallbackBeforeNextPeriod;

        public Timer(TimerCallback callback, object state, int dueTime, int period = -1, bool waitForCallbackBeforeNextPeriod = true)
        {
            _callback = callback;
            _state = state;
            _dueTime = dueTime;
            _period = period;
            _waitForCallbackBeforeNextPeriod = waitForCallbackBeforeNextPeriod;

            // If Dispose comes before dueTime, the delay is cancelled and OnlyOnRanToCompletion
            // skips this continuation, so the callback never runs. The callback and state are
            // passed in as the continuation's tuple state.
            Task.Delay(_dueTime, Token).ContinueWith(async (t, s) =>
            {
                var tuple = (Tuple<TimerCallback, object>)s;

                while (!IsCancellationRequested)
                {
                    // When true, each wait starts only after the callback returns. Otherwise the
                    // callback runs on the pool and the wait starts at once.
                    if (_waitForCallbackBeforeNextPeriod)
                        tuple.Item1(tuple.Item2);
                    else
                        _ = Task.Run(() => tuple.Item1(tuple.Item2));

                    // With the default period of -1, Task.Delay waits until cancellation, so the
                    // callback runs once and the loop then idles.
                    await Task.Delay(_period, Token).ConfigureAwait(false);
                }

                // This line is reached only when the while check sees cancellation, for example
                // after a Dispose during a synchronous callback. A cancel during the period delay
                // ends the lambda at the await instead.
                tuple.Item1(tuple.Item2);
            },
            Tuple.Create(_callback, _state), System.Threading.CancellationToken.None,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
