/*
 * An MVVM Light message carrying the gamer tag given at construction, which its setter can later
 * replace.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Services.Authentication;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    public class XboxLiveUserSignedOutMessage : MessageBase
    {
        public XboxLiveUserSignedOutMessage(string gamerTag)
        {
            this.GamerTag = gamerTag;
        }

        public string GamerTag { get; set; }
    }
}
