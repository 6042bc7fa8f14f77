/*
 * Lets a navigable item declare its back behavior and its legend type; NavigationItemType lists
 * the legend variants with explicit values 0 to 5.
 */
using Microsoft.Xbox.Samples.Video.Common;

namespace Microsoft.Xbox.Samples.Video.Services.Navigation
{
    public interface IRefAppNavigationItem : IDoNotRegister
    {
        BackAction BackActionValue { get; }

        NavigationItemType LegendType { get; }
    }

    public enum NavigationItemType
    {
        Default = 0,
        Endpoint = 1,
        ModalDialog = 2,
        Search = 3,
        Home = 4,
        NoSearch = 5,
    }
}
