using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Sent when we initialize the application to the first signed in gamer
    /// </summary>
    public class UserInitializedMessage : MessageBase
    {
        /// <summary>
        /// Blocks construction without a navigation flag.
        /// </summary>
        private UserInitializedMessage()
        {
        }

        /// <summary>
        /// The flag is set only here and is read-only afterwards.
        /// </summary>
        public UserInitializedMessage(bool alwaysNavigate)
        {
            this.AlwaysNavigate = alwaysNavigate;
        }

        /// <summary>
        /// Flag denoting if this is the first time launching the application
        /// </summary>
        public bool AlwaysNavigate
        {
            get;
            private set;
        }
    }
}
