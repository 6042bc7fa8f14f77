/*
 * Deep-link contract: set target parameters from a string, launch (returning a bool), or cancel,
 * plus a launched-deep-linked flag.
 */
namespace Microsoft.Xbox.Samples.Video.Services.DeepLinking
{
    public interface IDeepLinkLaunchService
    {
        bool IsApplicationLaunchedDeepLinked { get; }
        bool LaunchDeepLink();
        void SetDeepLinkTargetParameters(string inputParameters);
        void CancelDeepLink();
    }
}
