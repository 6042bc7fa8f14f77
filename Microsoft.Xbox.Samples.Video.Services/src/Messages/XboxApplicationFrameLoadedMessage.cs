using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Application frame is loaded event
    /// </summary>
    public class XboxApplicationFrameLoadedMessage : MessageBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public XboxApplicationFrameLoadedMessage()
        {
        }
    }
}
