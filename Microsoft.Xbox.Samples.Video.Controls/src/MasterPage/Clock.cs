using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;

namespace Microsoft.Xbox.Samples.Video.Controls.MasterPage
{
    /// <summary>
    /// Clock shows current time.
    /// </summary>
    public class Clock : ContentControl
    {
        private const int SecondsInMinute = 60;

        public Clock()
        {
            DefaultStyleKey = typeof(Clock);
            OnUpdateContent();
        }

        #region Private Functions
        /// <summary>
        /// Start a timer tick task that updates clock content every a minute. 
        /// </summary>
        void StartTimerToUpdateContent()
        {
            // Waits until one second past the next minute boundary, so the minute has surely
            // rolled over when the text refreshes. At 10:15:42 the wait is 60 - 42 + 1 = 19
            // seconds, firing at 10:16:01.
            var duration = SecondsInMinute - DateTime.Now.Second + 1;

            DispatcherTimerHelper.On(TimeSpan.FromSeconds(duration), OnUpdateContent);
        }

        /// <summary>
        /// Update time shows on clock as content.
        /// </summary>
        private void OnUpdateContent()
        {
            // Each update schedules the next one, so the clock keeps ticking without a repeating
            // timer.
            Content = DateTime.Now.ToShortTimeString();
            
            // Start a timer to update content after next minute tick.
            StartTimerToUpdateContent();
        }
        #endregion
    }
}
