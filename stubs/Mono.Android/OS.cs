// Stand-in for Mono.Android (Android is not on this machine): the saved-state bundle and the main thread's message loop.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    // The main thread's queue: work posted from any thread runs on the thread that prepared it, one item at a time,
    // while that thread runs the loop.
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Looper(Thread thread)
        {
            this.thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        // Raised on the loop's thread when a posted item throws (Android would end the process).
        public event Action<Exception> UncaughtException;

        // Makes the calling thread the main thread, with a synchronization context that posts to this loop,
        // so awaits made on it come back to it.
        public static Looper PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new LooperContext(MainLooper));
            return MainLooper;
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        // Runs queued items until nothing arrived for `quiet`, or until `limit` has passed; returns the items run.
        public int RunUntilIdle(TimeSpan quiet, TimeSpan limit)
        {
            var run = 0;
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < limit)
            {
                var wait = limit - clock.Elapsed;
                if (!queue.TryTake(out var action, wait < quiet ? wait : quiet))
                {
                    break;
                }
                Run(action);
                run++;
            }
            return run;
        }

        // Runs queued items as they arrive until `time` has passed.
        public void RunFor(TimeSpan time)
        {
            var clock = Stopwatch.StartNew();
            TimeSpan left;
            while ((left = time - clock.Elapsed) > TimeSpan.Zero)
            {
                if (queue.TryTake(out var action, left))
                {
                    Run(action);
                }
            }
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (UncaughtException == null)
                {
                    throw;
                }
                UncaughtException(e);
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
