/*
 * An MVVM Light message holding the gamer tag given to its constructor; the tag stays settable.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    public class XboxLiveUserSignedInMessage : MessageBase
    {
        public XboxLiveUserSignedInMessage(string gamerTag)
        {
            this.GamerTag = gamerTag;
        }

        public string GamerTag { get; set; }
    }
}
