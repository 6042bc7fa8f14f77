/*
 * Shows an HD or SD icon by moving the control's template to the HighDef or StandardDef visual
 * state, according to IsHighDef. The state is applied when the template is applied and again
 * whenever IsHighDef changes, always without transitions.
 */
using Microsoft.Xbox.Samples.Video.Common.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Xbox.Samples.Video.Controls.VideoQuality
{
    public class VideoQualityIcon : Control
    {
        const string HighDefStateName = "HighDef";
        const string StandardDefStateName = "StandardDef";

        /// <summary>
        /// When set to true, switches the icon to an HD icon.
        /// </summary>
        public bool IsHighDef
        {
            get { return (bool)GetValue(IsHighDefProperty); }
            set { SetValue(IsHighDefProperty, value); }
        }

        /// <summary>
        /// The metadata holds only the change callback, so the default is false and the icon starts
        /// as standard definition.
        /// </summary>
        public static readonly DependencyProperty IsHighDefProperty =
            DependencyProperty.Register("IsHighDef", typeof(bool), typeof(VideoQualityIcon), new PropertyMetadata(IsHighDefChanged));

        public VideoQualityIcon()
        {
            this.DefaultStyleKey = typeof(VideoQualityIcon);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Bind();
        }

        static void IsHighDefChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as VideoQualityIcon;
            if (viewer != null)
            {
                viewer.Bind();
            }
        }

        /// <summary>
        /// Before a template is applied there are no states to move to, which is why
        /// OnApplyTemplate calls this again.
        /// </summary>
        public void Bind()
        {
            VisualStateManager.GoToState(this, IsHighDef ? HighDefStateName : StandardDefStateName, false);
         }
    }
}
