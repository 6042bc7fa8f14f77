/*
 * Tells whether the focused element is the given element or lies inside it, by walking up the
 * visual tree from the focused element.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System.Windows;
    using System.Windows.Input;

    public static class FocusHelper
    {
        public static bool ContainsFocus(this FrameworkElement element)
        {
            var containsFocus = false;
            var focusedElement = FocusManager.GetFocusedElement() as FrameworkElement;
            if (focusedElement != null)
            {
                focusedElement.ClimbVisualTree(e => 
                {
                    if (e == element)
                    {
                        containsFocus = true;
                        // Returning false ends the climb once the element is found.
                        return false;
                    }

                    return true; 
                });
            }

            return containsFocus;
        }
    }
}
