namespace Microsoft.Xbox.Samples.Video.Controls.GamePad
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Xbox.Samples.Video.Common.Helpers;

    /// <summary>
    /// Moves gamepad focus: remembers which tile of a control had it, and puts it on an element or
    /// on the start of a page.
    /// </summary>
    public static class GamePadFocusManager
    {
        /// <summary>
        /// The index of the tile that last had focus inside the element, 0 until one is saved.
        /// </summary>
        public static readonly DependencyProperty FocusIndexProperty =
            DependencyProperty.RegisterAttached("FocusIndex", typeof(int), typeof(GamePadFocusManager), new PropertyMetadata(0));

        public static int GetFocusIndex(DependencyObject element)
        {
            return (int)element.GetValue(FocusIndexProperty);
        }

        public static void SetFocusIndex(DependencyObject element, int value)
        {
            element.SetValue(FocusIndexProperty, value);
        }

        /// <summary>
        /// Focuses the element when it is a control, otherwise the first control inside it, such
        /// as the content of a presenter.
        /// </summary>
        public static void FocusOn(DependencyObject element)
        {
            var control = element as Control ?? element.FindFirstChild<Control>();
            if (control != null)
            {
                control.Focus();
            }
        }

        /// <summary>
        /// Focuses the first element of the page's tab order.
        /// </summary>
        public static void SetFocusOnStartFocus(Page page)
        {
            page.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }
    }
}
