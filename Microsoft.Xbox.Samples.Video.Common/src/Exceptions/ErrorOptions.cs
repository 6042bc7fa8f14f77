/*
 * Enumerates the sets of choices an error prompt can offer the user.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Exceptions
{
    public enum ErrorOptions
    {
        RetryOrExitApplication,
        ExitApplication,
        ApplicationHomeOrExitApplication,
        GoBack,
        Retry,
        Ok
    }
}
