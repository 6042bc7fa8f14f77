/*
 * Adds an extension method that copies a List into a new ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    public static class CollectionsHelper
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this List<T> list)
        {
            ObservableCollection<T> collection = new ObservableCollection<T>();

            // Items are added one at a time in list order, and an empty list gives an empty
            // collection.
            foreach (T item in list)
            {
                collection.Add(item);
            }

            return collection;
        }
    }
}
