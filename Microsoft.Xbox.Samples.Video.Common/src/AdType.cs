/*
 * Enumerates the ad playback modes: none, progressive, or smooth.
 */
namespace Microsoft.Xbox.Samples.Video.Common
{
    public enum AdType
    {
        Off,
        Progressive,
        Smooth
    }
}
