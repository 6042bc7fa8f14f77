using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Xbox.Samples.Video.Controls.KinectHelpers
{
    /// <summary>
    /// Helper class that makes a Button behave as a small button when it is interacted with via Kinect.
    /// </summary>
    public static class KinectButtonHelper
    {
        #region IsSmallButton implementation

        public static readonly DependencyProperty IsSmallButtonProperty =
            DependencyProperty.RegisterAttached("IsSmallButton", typeof(bool), typeof(KinectButtonHelper),
            new PropertyMetadata(false, OnIsSmallButtonPropertyChanged));

        /// <summary>
        /// Getter for the IsSmallButton dependency property.
        /// </summary>
        /// <param name="element">The associated Button element.</param>
        /// <returns>True or False</returns>
        public static bool GetIsSmallButton(Button element)
        {
            if (element == null)
            {
                // The attached property applies only to Button, so a null target is rejected
                // rather than silently ignored.
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(IsSmallButtonProperty);
        }

        /// <summary>
        /// Setter for the IsSmallButton dependency property.
        /// </summary>
        /// <param name="element">The associated Button element.</param>
        /// <param name="value">True or False</param>
        public static void SetIsSmallButton(Button element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsSmallButtonProperty, value);
        }

        /// <summary>
        /// IsSmallButtonProperty property changed handler.
        /// </summary>
        private static void OnIsSmallButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Button button = d as Button;
            bool value = (bool)e.NewValue;
            // Only turning the property on has an effect; setting it back to false leaves
            // IsMagnetic as it was.
            if (value && button != null)
            {
                //Updates the button so it behaves as a small button when it is interacted via Kinect.
                ApplyAsSmallButton(button);
            }
        }

        /// <summary>
        /// Only setting IsMagnetic is done here; magnetic buttons attract the motion-sensor cursor,
        /// making small targets easier to hit.
        /// </summary>
        private static void ApplyAsSmallButton(Button button)
        {
            //IsMagnetic is the first step for a Kinect button to behave as small butron
            if (!DesignerProperties.IsInDesignTool)
                button.IsMagnetic = true;
        }
        #endregion
    }
}
