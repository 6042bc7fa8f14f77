using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using Ensemble.Xbox.Support;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the dispatcher, the way the console runs the app's thread, with a bounded wait.
    /// </summary>
    public static class Dispatch
    {
        public static T Wait<T>(Action<ResultHandler<T>> start, double seconds = 20)
        {
            T result = default(T);
            bool done = false;
            start(value =>
            {
                result = value;
                done = true;
            });
            Until(() => done, seconds);
            Assert.True(done, "no result within " + seconds + " s");
            return result;
        }

        /// <summary>
        /// Runs queued work and timers until the condition holds or the time is up.
        /// </summary>
        public static void Until(Func<bool> condition, double seconds = 20)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Stopwatch watch = Stopwatch.StartNew();
            // Mono's DispatcherTimer starts only through Start(), not through its constructor
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(10) };
            timer.Tick += (sender, e) =>
            {
                if (condition() || watch.Elapsed.TotalSeconds > seconds)
                {
                    frame.Continue = false;
                }
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        /// <summary>
        /// Runs queued work for the given time.
        /// </summary>
        public static void For(double seconds)
        {
            Until(() => false, seconds);
        }
    }

    /// <summary>
    /// Collects what is written to the trace under a category, e.g. the global error handler's "Error".
    /// </summary>
    public class TraceLog : TraceListener
    {
        public readonly List<string> Lines = new List<string>();
        private readonly string category;

        public TraceLog(string category)
        {
            this.category = category;
            Trace.Listeners.Add(this);
        }

        public override void Write(string message) { }

        public override void WriteLine(string message) { }

        public override void WriteLine(string message, string category)
        {
            if (category == this.category)
            {
                Lines.Add(message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
