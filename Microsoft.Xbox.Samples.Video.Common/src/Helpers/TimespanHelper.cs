namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System;
    using Microsoft.Xbox.Samples.Video.Common.Resources;

    /// <summary>
    /// Defines a set of extension methods for the
    /// <see cref="TimeSpan"/> class.
    /// </summary>
    public static class TimeSpanHelper
    {
        /// <summary>
        /// Returns the total minutes of the timespan formatted
        /// with the localized time format.
        /// </summary>
        /// <param name="timeSpan">the timespan to format</param>
        /// <returns>the formatted string</returns>
        public static string ToFormattedString(this TimeSpan timeSpan)
        {
            // The int cast truncates toward zero, so 90.9 minutes gives 90. Hours are not split
            // out; the "TimeFormat" resource sets the layout.
            return Localization.Format("TimeFormat", (int)timeSpan.TotalMinutes);
        }
    }
}
