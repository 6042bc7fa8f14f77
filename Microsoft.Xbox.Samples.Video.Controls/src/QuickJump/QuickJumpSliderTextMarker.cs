namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    using System;
    using Microsoft.Xbox.Controls;
    using System.Windows;

    /// <summary>
    /// Quick Jump Slider Text Marker
    /// </summary>
    public class QuickJumpSliderTextMarker : NuiTimelineMarker
    {
        /// <summary>
        /// Gets or sets Text displayed the the Quick Jump marker
        /// </summary>
        public string Text { get { return (string)this.GetValue(TextProperty); } set { this.SetValue(TextProperty, value); } }

        /// <summary>
        /// Initializes a new instance of the QuickJumpSliderTextMarker class with a time of 0
        /// </summary>
        public QuickJumpSliderTextMarker()
            : this(TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initializes a new instance of the QuickJumpSliderTextMarker class with a time of the parameter
        /// </summary>
        /// <param name="time">Time to set</param>
        public QuickJumpSliderTextMarker(TimeSpan time)
        {
            // DefaultStyleKey selects this type's default style instead of the base marker's.
            this.DefaultStyleKey = typeof(QuickJumpSliderTextMarker);
            this.Time = time;
            // Text markers are display labels only and must not pull the slider thumb to their
            // time.
            this.IsSnappable = false;
        }

        /// <summary>
        /// The DependencyProperty for TextProperty.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(QuickJumpSliderTextMarker),
            new PropertyMetadata(string.Empty));
    }
}
