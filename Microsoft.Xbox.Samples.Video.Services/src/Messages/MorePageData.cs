/*
 * Message payload holding a title and an untyped list for a more or overflow page.
 */
using System.Collections;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    public class MorePageData
    {
        public string MoreOverflowTitle { get; set; }

        public IList List { get; set; }
    }
}
