/*
 * Controls the button legend: it sets the A button text by localization key for an element and
 * toggles back navigation.
 */
using System.Windows;

namespace Microsoft.Xbox.Samples.Video.Services.Legend
{
    public interface ILegendService
    {
        void SetAButtonTextLocalizationKey(FrameworkElement frameworkElement, string legendTextLocalizationKey);

        bool IsNavigateBackEnabled { get; set; }
    }
}
