/*
 * Broadcasts the user's presence as either browsing or playing a given media item, and keeps the
 * last broadcast action. After StartService registers for XboxLiveUserSignedInMessage, each such
 * message broadcasts that action again. If nothing has been broadcast yet, browsing presence is
 * sent instead. StopService removes the registration.
 */
using System.Windows;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.Messages;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    public class PresenceService : IPresenceService, IAppService
    {
        public static readonly string PresenceStatus = "PRESENCESTATUS";
        public static readonly string PresenceModeString = "UsageMode";

        /// <summary>
        /// Keep the reference of the last presence action, so that presence can be
        /// broadcast upon Kinect Sign-in.
        /// </summary>
        private IBroadcastPresenceAction lastPresenceAction;

        #region IAppService
        public void StartService()
        {
            // The true flag also delivers messages of types derived from
            // XboxLiveUserSignedInMessage.
            MessengerInstance.Register<XboxLiveUserSignedInMessage>(this, true, OnXboxLiveUserSignedInMessage);
        }

        public void StopService()
        {
            MessengerInstance.Unregister<XboxLiveUserSignedInMessage>(this, OnXboxLiveUserSignedInMessage);
        }
        #endregion IAppService

        public void BroadcastBrowsingPresence()
        {
            // The action is stored before it is broadcast, so a later sign-in can repeat it.
            lastPresenceAction = new BroadcastBrowingPresenceAction();
            lastPresenceAction.Broadcast();
        }

        public void BroadcastVideoPresence(Models.MediaContentModel mediaContentModel)
        {
            lastPresenceAction = new BroadcastPlaybackPresenceAction(mediaContentModel);
            lastPresenceAction.Broadcast();
        }

        /// <summary>
        /// This always returns the default messenger, so registering and unregistering target the
        /// same instance.
        /// </summary>
        public IMessenger MessengerInstance
        {
            get
            {
                return Messenger.Default;
            }
        }

        private void OnXboxLiveUserSignedInMessage(XboxLiveUserSignedInMessage msg)
        {
            if (this.lastPresenceAction != null)
            {
                this.lastPresenceAction.Broadcast();
            }
            else
            {
                this.BroadcastBrowsingPresence();
            }
        }

    }
}
