/*
 * An MVVM Light message carrying a string-keyed parameter dictionary and an engaged user index.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    public class ApplicationStartupMessage : MessageBase
    {
        public IDictionary<string, string> InitializationParameters { get; set; }

        public int EngagedUserIndex { get; set; }
    }
}
