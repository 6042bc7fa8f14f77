using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    public static class QuickJumpHelper
    {
        public static AspectRatio GetCurrentAspectRatio
        {
            get
            {
                // Stays Unknown when there is no root visual or it has no size yet.
                AspectRatio ratio = AspectRatio.Unknown;
                FrameworkElement visualRoot = Application.Current.RootVisual as FrameworkElement;
                if (visualRoot != null && visualRoot.ActualWidth > 0 && visualRoot.ActualHeight > 0)
                {
                    // The ratio is scaled by 1000 and floored so near-equal sizes compare as whole
                    // numbers: 1920 by 1080 gives 1777, the same as 16 divided by 9.
                    int value = (int)Math.Floor((visualRoot.ActualWidth / visualRoot.ActualHeight) * 1000);
                    
                    if (value.Equals((int)Math.Floor((16.0 / 9.0) * 1000)))
                    {
                        ratio = AspectRatio.SixteenByNine;
                    }
                    else if (value.Equals((int)Math.Floor((4.0 / 3.0) * 1000)))
                    {
                        ratio = AspectRatio.FourByThree;
                    }
                    else
                    {
                        ratio = AspectRatio.Other;
                    }
                }

                return ratio;
            }
        }

        public static bool IsDesignMode()
        {
            // A plain Application type or no application at all is treated as running in a
            // designer.
            return Application.Current == null ||
                    Application.Current.GetType() == typeof(Application) ||
                    DesignerProperties.IsInDesignTool;
        }

        /// <summary>
        /// Gets a list of items that can be assigned to the QuickJumpSliderItemsControl.Items listing.
        /// These items are half-hour increments within the context of a 24-hour period.
        /// The list of Items, when combined with a converter and bound to the appropriate DataTemplates
        /// can be used to create a 24-hr time slider.
        /// </summary>
        /// <param name="startDateTime">The start date time. The first node on the time slider is the start
        /// of the hour containing this time. Subsequent items are generated in half hour blocks up to the
        /// last half hour of the day on which the duration ends.
        /// </param>
        /// <param name="duration">the total available duration that needs to be accounted for in the listing.</param>
        /// <returns>a list of items that can be assigned to the QuickJumpSliderItemsControl.Items, to produce
        /// a half-hourly segmental time-slider.</returns>
        public static List<object> GetDateTimeItemsList(DateTime startDateTime, TimeSpan duration)
        {
            List<object> itemsList = new List<object>();

            // Normalize the first item to the start of the hour containing the start time.
            // DateTimes are immutable. Hence each result needs to be captured.
            DateTime startTime = startDateTime.Date;
            startTime = startTime.AddHours(startDateTime.Hour);

            // Extend the last item to the final half hour of the day on which the duration ends.
            DateTime endTime = startDateTime.Add(duration).Date.AddHours(23).AddMinutes(30);

            // Generate the displayed items in half-hour blocks.
            for (DateTime time = startTime; time <= endTime; time = time.Add(TimeSpan.FromMinutes(30)))
            {
                itemsList.Add(time);
            }

            return itemsList;
        }

        /// <summary>
        /// Gets a list of indices of the items in the GetDateTimeItemsList method factory that should
        /// show segment markers in the slider. This method should be used in conjuction with the the factory
        /// method QuickJumpHelper.GetDateTimeItemsList.
        /// </summary>
        /// <param name="itemsList">the list of "center" DateTime items used when factoring the List of DateTime
        /// for Slider Items.</param>
        /// <returns>a list of indices where each index points to an item in the itemsList parameter that
        /// should be accented with a segment marker.</returns>
        public static List<int> GetSegmentMarkerItemsIndiciesForDateTimeItemsList(List<object> itemsList)
        {
            List<int> indices = new List<int>();
            if (itemsList != null)
            {
                int itemsListCount = itemsList.Count;
                for (int i = 0; i < itemsListCount; i++)
                {
                    // Items other than DateTime are skipped, so a mixed list keeps its indices.
                    if (itemsList[i] is DateTime)
                    {
                        DateTime dateTime = (DateTime)itemsList[i];
                        // Only midnight items are marked, one per day boundary in the list.
                        if (dateTime.Hour == 0 && dateTime.Minute == 0)
                        {
                            indices.Add(i);
                        }
                    }
                }
            }

            return indices;
        }
    }
}
