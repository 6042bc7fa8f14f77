/*
 * Adds an extension method that formats a count followed by a localized singular or plural word
 * for "item".
 */
using Microsoft.Xbox.Samples.Video.Common.Resources;

namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    public static class CountHelper
    {
        public static string ToFormattedItemString(this int count)
        {
            string itemToken = "Item";
            // Only exactly 1 uses the singular key "Item". Counts of 0 and negative counts use
            // "Items", so 3 gives "3 " followed by the localized text for "Items".
            if (count != 1)
            {
                itemToken += "s";
            }

            itemToken = Localization.GetByLocalizationKey(itemToken);
            return string.Format("{0} {1}", count, itemToken);
        }
    }
}
