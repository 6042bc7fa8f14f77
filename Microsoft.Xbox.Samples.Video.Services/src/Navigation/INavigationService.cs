/*
 * Attaches an arbitrary object to a NavigationContext and reads it back later, carrying data
 * across navigation.
 */
using System.Windows.Navigation;

namespace Microsoft.Xbox.Samples.Video.Services.Navigation
{
    public interface INavigationService
    {
        object GetPostNavigationData(NavigationContext ctxt);

        void SetPostNavigationData(NavigationContext ctxt, object data);
    }
}
