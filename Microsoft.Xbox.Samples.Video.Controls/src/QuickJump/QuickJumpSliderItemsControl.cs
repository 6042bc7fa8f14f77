using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    /// <summary>
    /// ItemsControl template for the QuickJump time slider. Used with the QuickJumpSliderItemsDataTemplateSelector
    /// and the associated QuickJumSlider style.
    /// </summary>
    public class QuickJumpSliderItemsControl : ItemsControl
    {
        /// <summary>
        /// Dependency Property for the Duration.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(QuickJumpSliderItemsControl), new PropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// Duration defaults to TimeSpan.Zero until it is set.
        /// </summary>
        public QuickJumpSliderItemsControl() : base() { }

        /// <summary>
        /// Gets or sets the total duration of an entire set of QuickJump Time Slider items.
        /// </summary>
        /// <value>TimeSpan</value>
        /// The time span for the entire set of Quick Jump Time Slider items.
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
    }
}
