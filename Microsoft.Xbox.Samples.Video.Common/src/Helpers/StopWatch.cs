/*
 * Debug timing hooks with empty bodies; [Conditional("DEBUG")] removes every call from builds
 * without the DEBUG symbol.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System.Diagnostics;

    public static class StopWatch
    {
        [Conditional("DEBUG")]
        public static void Start()
        {
        }

        [Conditional("DEBUG")]
        public static void Stop()
        {
        }

        [Conditional("DEBUG")]
        public static void Lap(string label)
        {
        }
    }
}
