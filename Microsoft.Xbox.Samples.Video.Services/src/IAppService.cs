/*
 * Start and stop contract for app services; KinectService uses it to attach and detach its
 * handler.
 */
namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface IAppService
    {
        void StartService();

        void StopService();
    }
}
