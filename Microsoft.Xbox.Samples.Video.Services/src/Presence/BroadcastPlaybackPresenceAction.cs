using System.Collections.Generic;
using System.Globalization;

using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Models;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    /// <summary>
    /// Represents an action for broadcasting playback presence.
    /// </summary>
    public class BroadcastPlaybackPresenceAction : IBroadcastPresenceAction, IDoNotRegister
    {
        /// <summary>
        /// These are localization keys, not the displayed text.
        /// </summary>
        public static readonly string PresenceVideoWatchingStatusKey = "PresenceVideoWatchingStatus";
        public static readonly string PresenceVideoPrivateSuffixKey = "PresenceVideoPrivateSuffix";

        private readonly MediaContentModel mediaContentModel;

        /// <summary>
        /// Gets or sets the broadcast presence dialog provider.
        /// </summary>
        [Inject]
        public IBroadcastPresenceDialogProvider BroadcastPresenceDialogProvider { get; set; }

        /// <summary>
        /// Gets or sets the user settings data repository.
        /// </summary>
        [Inject]
        public IUserSettingsDataRepository UserSettingsDataRepository { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastPlaybackPresenceAction"/> class.
        /// </summary>
        public BroadcastPlaybackPresenceAction()
        {
            // Injected properties are filled here; with this constructor mediaContentModel stays
            // null, so Broadcast would fail when the title is looked up.
            IoC.Buildup(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BroadcastPlaybackPresenceAction"/> class.
        /// </summary>
        /// <param name="mediaContentModel">The media content model.</param>
        public BroadcastPlaybackPresenceAction(MediaContentModel mediaContentModel)
        {
            this.mediaContentModel = mediaContentModel;
            IoC.Buildup(this);
        }

        /// <summary>
        /// Gets the signed in gamers provider.
        /// </summary>
        /// <value>The signed in gamers provider.</value>
        [Inject]
        public ISignedInGamersProvider SignedInGamersProvider { get; set; }

        /// <summary>
        /// Broadcasts this instance.
        /// </summary>
        public void Broadcast()
        {
            // Nothing is broadcast when no application owner is signed in.
            ISignedInGamer currentGamer = this.SignedInGamersProvider.ApplicationOwnerUser;
            if (currentGamer != null)
            {
                int currentGamerIndex = currentGamer.PlayerIndex;

                // Initialize SignedInGamers
                ISignedInGamer[] signedInGamers = new ISignedInGamer[4];
                this.SignedInGamersProvider.SignedInGamers.ForEach(
                    gamer =>
                    {
                        signedInGamers[gamer.PlayerIndex] = gamer;
                    });

                VideoSharingConfirmUserState userState = new VideoSharingConfirmUserState()
                {
                    MediaContentModel = mediaContentModel, 
                    CurrentGamerIndex = currentGamerIndex, 
                    Gamers = new List<ISignedInGamer>(signedInGamers)
                };

                this.ConfirmGamerVideoSharing(userState);
            }
        }

        private void ConfirmGamerVideoSharing(VideoSharingConfirmUserState userStateInput)
        {
            // Only the application owner is asked for consent; the other signed-in gamers are set
            // without a dialog.
            if (userStateInput.CurrentGamerIndex == this.SignedInGamersProvider.ApplicationOwnerUser.PlayerIndex)
            {   // It is the application owner (current gamer), show an UI
                ISignedInGamer currentGamer = this.SignedInGamersProvider.ApplicationOwnerUser;
                this.BroadcastPresenceDialogProvider.ConfirmVideoSharing(
                    currentGamer,
                    userStateInput,
                    (isEnabled, userState) => 
                        {
                            string statusTemplate = Localization.GetByLocalizationKey(PresenceVideoWatchingStatusKey);
                            // The owner's status names the title when sharing is allowed;
                            // otherwise everyone gets the template filled with the private suffix.
                            string mySharingStatus = string.Format(CultureInfo.CurrentCulture, statusTemplate, GetMediaContentPresenceTitle(userState.MediaContentModel));
                            string otherSharingStatus = string.Format(CultureInfo.CurrentCulture, statusTemplate, Localization.GetByLocalizationKey(PresenceVideoPrivateSuffixKey));
                            string sharingStatus = isEnabled ? mySharingStatus : otherSharingStatus;

                            // Show a notification only if it's shared type and we haven't shown notification to this gamer, yet
                            bool notify = false;
                            // The one-time notice is keyed by gamertag, so each gamer sees it at
                            // most once, and only when they chose to share.
                            if (isEnabled && !this.UserSettingsDataRepository.GetNotifiedPresenceSharingForGamer(userStateInput.Gamers[userState.CurrentGamerIndex].Gamertag))
                            {
                                notify = true;
                            }

                            this.NotifyPresenceSharing(sharingStatus, userStateInput.Gamers[userState.CurrentGamerIndex], notify);

                            // Forcibly change the rest of the gamer's status (in signed in gamers)
                            for (int i = 0; i < userStateInput.Gamers.Count; i++)
                            {
                                // Don't mess with the gamer we're watching this with
                                if (i != userState.CurrentGamerIndex)
                                {
                                    if (userStateInput.Gamers[i] != null)
                                    {
                                        userStateInput.Gamers[i].PresenceMode = PresenceService.PresenceModeString;
                                        userStateInput.Gamers[i].SetPresenceProperty(PresenceService.PresenceStatus, otherSharingStatus);
                                    }
                                }
                            }
                        });
            }
        }

        /// <summary>
        /// When notifying, the status is applied only after the dialog is acknowledged; without a
        /// notice it is applied at once.
        /// </summary>
        private void NotifyPresenceSharing(string status, ISignedInGamer gamer, bool notifyUser)
        {
            if (notifyUser)
            {
                // Build the message that will be displayed
                string messageText = string.Format(
                                        CultureInfo.InvariantCulture, 
                                        Localization.GetByLocalizationKey("PresenceSharingNotificationMessage"), 
                                        gamer.Gamertag);

                this.BroadcastPresenceDialogProvider.NotifyRichPresenceSharing(
                    Localization.GetByLocalizationKey("PresenceSharingNotificationTitle"),
                    messageText,
                    new List<ISignedInGamer> { gamer },
                    (result) => // called when the user acknowledge the notification dialog
                    {   // Set the partner status.
                        gamer.PresenceMode = PresenceService.PresenceModeString;
                        gamer.SetPresenceProperty(PresenceService.PresenceStatus, status);

                        // mark that we dismissed the notification
                        if (!this.UserSettingsDataRepository.GetNotifiedPresenceSharingForGamer(gamer.Gamertag))
                        {
                            this.UserSettingsDataRepository.SetNotifiedPresenceSharingForGamer(gamer.Gamertag);
                        }
                    });
            }
            else
            {
                // Set the partner status.
                gamer.PresenceMode = PresenceService.PresenceModeString;
                gamer.SetPresenceProperty(PresenceService.PresenceStatus, status);
            }
        }

        /// <summary>
        /// Gets the media content presence title.
        /// </summary>
        /// <param name="contentModel">The media content model.</param>
        /// <returns>The media content presence title.</returns>
        public string GetMediaContentPresenceTitle(MediaContentModel contentModel)
        {
            // Episodes show the series name, so watching several episodes gives the same presence
            // text.
            EpisodeModel episode = contentModel as EpisodeModel;
            if (episode != null)
            {
                return episode.SeriesName;
            }

            return contentModel.Title;
        }
    }
}
