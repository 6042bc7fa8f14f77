/*
 * Lists what a back press does; the values are explicitly numbered 0 to 3.
 */
namespace Microsoft.Xbox.Samples.Video.Services.Navigation
{
    public enum BackAction
    {
        ExitApp = 0,
        NavigateBack = 1,
        NavigateHome = 2,
        BackActionNotAllowed = 3,
    }
}
