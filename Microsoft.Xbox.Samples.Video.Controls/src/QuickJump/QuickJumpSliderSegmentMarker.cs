namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    using System;
    using Microsoft.Xbox.Controls;

    /// <summary>
    /// Quick Jump Slider Segment Marker, the line that starts a segment (e.g. a day) on the slider
    /// </summary>
    public class QuickJumpSliderSegmentMarker : NuiTimelineMarker
    {
        /// <summary>
        /// Initializes a new instance of the QuickJumpSliderSegmentMarker class
        /// </summary>
        public QuickJumpSliderSegmentMarker()
        {
            this.DefaultStyleKey = typeof(QuickJumpSliderSegmentMarker);
            // Segment markers only divide the slider and must not pull the thumb to their time.
            this.IsSnappable = false;
        }
    }
}
