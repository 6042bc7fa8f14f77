namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public static partial class VisualTreeQueryHelper
    {
        /// <summary>
        /// Adds every descendant of type T to the results, depth first, in child order. The start
        /// element itself is not tested.
        /// </summary>
        private static void FindChildrenOfTypeImpl<T>(DependencyObject parent, List<T> searchResults) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    searchResults.Add((T)child);
                }

                FindChildrenOfTypeImpl(child, searchResults);
            }
        }
    }
}
