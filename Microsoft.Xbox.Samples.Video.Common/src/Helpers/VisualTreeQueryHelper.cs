namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// The following helps with getting stuff out of a visual tree.
    /// Call e.g. myFrameworkElement.FindName("childControlName")
    /// or control.FindFirstChild
    /// </summary>
    public static partial class VisualTreeQueryHelper
    {
        /// <summary>
        /// Checks all direct children before descending, so a direct child wins over any
        /// grandchild. Deeper levels are then searched child by child, depth first. The control
        /// itself is never tested. Returns null when nothing matches.
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject control) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(control); i++)
            {
                var child = VisualTreeHelper.GetChild(control, i);
                if (child is T)
                {
                    return (T)child;
                }
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(control); i++)
            {
                var child = VisualTreeHelper.GetChild(control, i);
                var descendent = FindFirstChild<T>(child);

                if (descendent != null)
                {
                    return descendent;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Same as <see cref="FrameworkElement.FindName"/> but safe in the event
        /// the passed name isn't an object in this control's visual tree.
        /// </summary>
        /// <param name="elementToFindFrom">the visual parent to search from</param>
        /// <param name="controlName">name of the control to find</param>
        /// <returns>null if not found; otherwise the control.</returns>
        public static Control FindName(this FrameworkElement elementToFindFrom, string controlName)
        {
            // A named element that is not a Control, such as a TextBlock, also yields null.
            var control = elementToFindFrom.FindName(controlName) as Control;
            if (control == null)
            {
                return null;
            }

            return control;
        }

        /// <summary>
        /// Search up the visual tree to try to find the first <see cref="FrameworkElement"/>
        /// that searches out the name. If not found, returns null.
        /// </summary>
        /// <param name="elementToFindNameInItsParent">the element to find a name inside, via its' parent(s)</param>
        /// <param name="nameOfControl">the name passed into <see cref="FrameworkElement.FindName"/>.</param>
        /// <returns>first parent found, otherwise null.</returns>
        public static FrameworkElement FindNameFromParent(this UIElement elementToFindNameInItsParent, string nameOfControl)
        {
            // A null or empty name returns null without walking the tree.
            if (string.IsNullOrEmpty(nameOfControl))
            {
                return null;
            }

            // Only a Control is queried on itself; any other UIElement goes straight to its
            // parent.
            var currentControl = elementToFindNameInItsParent as Control;

            if (currentControl != null && currentControl.FindName(nameOfControl) != null)
            {
                return (FrameworkElement)currentControl.FindName(nameOfControl);
            }

            // Reached the visual root without finding the name.
            if (VisualTreeHelper.GetParent(elementToFindNameInItsParent) == null)
            {
                return null;
            }

            var parentElement = VisualTreeHelper.GetParent(elementToFindNameInItsParent) as FrameworkElement;
            if (parentElement.FindName(nameOfControl) != null)
            {
                return parentElement.FindName(nameOfControl) as FrameworkElement;
            }

            // Recursing up the tree tries each ancestor's name scope in turn, nearest first.
            return FindNameFromParent(parentElement, nameOfControl);
        }

        /// <summary>
        /// Go up the visual tree to get to the parent of a max type T.
        /// </summary>
        /// <typeparam name="T">the known known type to query for</typeparam>
        /// <param name="objectInParentTreeToSearchFor">element to find the parent of type T for</param>
        /// <returns>the parent, type casted to T. NEVER throws exceptions.</returns>
        public static T FindParentOfType<T>(DependencyObject objectInParentTreeToSearchFor) where T : DependencyObject
        {
            // The starting object counts, so it is returned as is when it is already a T.
            if (objectInParentTreeToSearchFor is T)
            {
                return (T)objectInParentTreeToSearchFor;
            }

            DependencyObject potentialParentObject = VisualTreeHelper.GetParent(objectInParentTreeToSearchFor);

            if (potentialParentObject == null)
            {
                // Reached the visual root without meeting a T.
                return null;
            }

            return FindParentOfType<T>(potentialParentObject);
        }

        public static IEnumerable<T> FindChildrenOfType<T>(DependencyObject objectInParentTreeToStartFrom) where T : DependencyObject
        {
            // A new list is built on every call, so callers get an empty list rather than null
            // when nothing matches.
            var searchResults = new List<T>();
            FindChildrenOfTypeImpl(objectInParentTreeToStartFrom, searchResults);
            return searchResults;
        }

        public static void ClimbVisualTree(
            this DependencyObject element,
            System.Func<DependencyObject, bool> shouldContinue)
        {
            // Visits the element itself, then each ancestor. It stops when the callback returns
            // false or after the root. A null element visits nothing.
            while (element != null)
            {
                if (!shouldContinue(element))
                {
                    return;
                }

                element = VisualTreeHelper.GetParent(element);
            }
        }
    }
}
