/*
 * Adds an extension method that reads a stream's remaining content as one string.
 */
using System.IO;

namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    public static class StreamHelper
    {
        public static string ReadString(this Stream stream)
        {
            // Disposing the reader also disposes the stream, so the caller cannot use the stream
            // afterwards.
            using (var streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
