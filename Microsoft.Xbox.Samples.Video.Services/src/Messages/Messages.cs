/*
 * Message types sent through the MVVM Light messenger. One carries a signed-in user's Xbox Live
 * id, app token and gamertag; the other carries nothing and only signals that the landing page
 * loaded.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    #region User management messages
    
    public class UserAuthenticatedMessage : MessageBase
    {
        public long XboxLiveId { get; set; }
        public string AppToken { get; set; }
        public string GamerTag { get; set; }
    }

    #endregion

    #region Navigation messages

    public class LandingPageLoadedMessage : MessageBase
    {
    }

    #endregion
}
