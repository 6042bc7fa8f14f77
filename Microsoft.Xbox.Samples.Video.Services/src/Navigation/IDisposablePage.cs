/*
 * Page contract for explicit cleanup through DisposePage; the interface is also marked
 * IDoNotRegister.
 */
using Microsoft.Xbox.Samples.Video.Common;

namespace Microsoft.Xbox.Samples.Video.Services.Navigation
{
    public interface IDisposablePage : IDoNotRegister
    {
        void DisposePage();
    }
}
