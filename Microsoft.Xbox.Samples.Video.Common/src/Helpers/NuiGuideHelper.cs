namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System;
    using System.Windows.Threading;
    using Microsoft.Xna.Framework.GamerServices;

    /// <summary>
    /// Helper to work with NUI Guide.
    /// </summary>
    public static class NuiGuideHelper
    {
        /// <summary>
        /// With the 500 ms interval, 1200 polls is 600 seconds. If the guide stays visible for
        /// about ten minutes, the action is dropped and never called.
        /// </summary>
        public const int BeginInvokeWhenGuideNotVisibleMax = 1200;
        public const int BeginInvokeWhenGuideNotVisibleIntervalInMilliseconds = 500;
        private static DispatcherTimer timerHelper;

        /// <summary>
        /// Show the NuiGuide troubleshooting page.
        /// </summary>
        public static void ShowTroubleshooting()
        {
            NuiGuide.ShowTroubleShooting();
        }

        /// <summary>
        /// Used to determine if the guide is visible.
        /// </summary>
        /// <returns>True if visible, otherwise false.</returns>
        public static bool GuideIsVisible()
        {
            return Microsoft.Xna.Framework.GamerServices.Guide.IsVisible;
        }

        /// <summary>
        /// This uses the <see cref="Guide"/> class to begin invoking the action specified when the "NUI Guide" is not visible.
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke when UiGuide is not visible.</param>
        /// <param name="args">Argument to pass to action.</param>
        public static void BeginInvokeWhenGuideNotVisible(Delegate actionToInvoke, object[] args)
        {
            // The first check happens one interval (500 ms) after this call, even if the guide is
            // already hidden. The count starts at 1.
            DispatcherTimerHelper.On(
                TimeSpan.FromMilliseconds(BeginInvokeWhenGuideNotVisibleIntervalInMilliseconds),
                new Action<Delegate, object[], int>(BeginInvokeWhenGuideNotVisible),
                new object[] { actionToInvoke, args, 1 });
        }

        /// <summary>
        /// Private recursive call to BeginInvokeWhenGuideNotVisible
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke when UiGuide is not visible.</param>
        /// <param name="args">Argument to pass to action.</param>
        /// <param name="callCount">The count of call to timer function.</param>
        private static void BeginInvokeWhenGuideNotVisible(Delegate actionToInvoke, object[] args, int callCount)
        {
            // Past the cap the action is discarded, and the caller gets no notice.
            if (callCount > BeginInvokeWhenGuideNotVisibleMax)
            {
                // don't call actionToInvoke
                return;
            }

            if (GuideIsVisible())
            {
                // Each poll schedules a fresh one-shot timer, so a request has only one pending
                // check at a time. The count rises by one per poll.
                DispatcherTimerHelper.On(
                    TimeSpan.FromMilliseconds(BeginInvokeWhenGuideNotVisibleIntervalInMilliseconds),
                    new Action<Delegate, object[], int>(BeginInvokeWhenGuideNotVisible),
                    new object[] { actionToInvoke, args, callCount + 1 });
            }
            else
            {
                if (timerHelper != null)
                {
                    timerHelper.Stop();
                    timerHelper = null;
                }

                // The action is queued at the end of the UI queue rather than called here, so it
                // runs after work already waiting on the dispatcher.
                DispatcherHelper.BeginInvokeAtEndOfUiQueue(actionToInvoke, args);
            }
        }
    }
}
