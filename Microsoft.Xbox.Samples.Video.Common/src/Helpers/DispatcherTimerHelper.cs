/*
 * Schedules actions on DispatcherTimer instances, either once after a delay or repeatedly at an
 * interval, with the Tick handlers running on the timer's dispatcher. The returned timers let
 * callers stop them early.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System;
    using System.Windows.Threading;

    public static class DispatcherTimerHelper
    {
        public static DispatcherTimer On(TimeSpan fromSeconds, Action action)
        {
            var timer = new DispatcherTimer { Interval = fromSeconds };
            timer.Tick += (s, args) =>
                      {
                          action();
                          // Stopping after the first tick makes the timer one-shot; the action
                          // runs before the stop.
                          timer.Stop();
                      };
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Same one-shot delay, but the timer is not returned, so the call cannot be cancelled.
        /// </summary>
        public static void On(TimeSpan fromSeconds, Delegate action, object[] actionArgs)
        {
            var timer = new DispatcherTimer { Interval = fromSeconds };
            timer.Tick += (s, args) =>
            {
                action.DynamicInvoke(actionArgs);
                timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// Ticks until the caller stops the returned timer; nothing here stops it.
        /// </summary>
        public static DispatcherTimer RepeatEvery(TimeSpan fromSeconds, Action action)
        {
            var timer = new DispatcherTimer { Interval = fromSeconds };
            timer.Tick += (s, args) =>
            {
                action();
            };
            timer.Start();

            return timer;
        }

        public static DispatcherTimer RepeatEvery(TimeSpan fromSeconds, Delegate action, object[] actionArgs)
        {
            var timer = new DispatcherTimer { Interval = fromSeconds };
            timer.Tick += (s, args) =>
            {
                action.DynamicInvoke(actionArgs);
            };
            timer.Start();

            return timer;
        }
    }
}
