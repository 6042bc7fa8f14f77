/*
 * Shows system dialogs about presence and video sharing and reports each result back on the UI
 * thread. Each method subscribes a completion handler, then opens its dialog through
 * NuiGuideHelper once the guide is hidden, passing the Kinect engaged user's tracking id only when
 * Kinect is the input modality. The caller's callback travels as the async user state: directly
 * for the message box, and wrapped with the caller's state in VideoSharingAsyncStruct for video
 * sharing. Completion handlers unsubscribe themselves and queue the callback at the end of the UI
 * dispatcher queue.
 */
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    public class BroadcastPresenceDialogProvider : IBroadcastPresenceDialogProvider
    {
        public void NotifyRichPresenceSharing(string title, string message, List<ISignedInGamer> gamers, Action<bool> callback)
        {
            var dialogBox = new MessageBox
            {
                Title = title,
                Text = message,
                Buttons = new List<string>() {"OK"}
            };

            dialogBox.Completed += MessageBoxCompleted;
 
            if (Microsoft.Xbox.Input.Kinect.CurrentInputModality == Microsoft.Xbox.Input.InputModality.Kinect)
            {
                // The Action<int, object> overload takes the tracking id first, then the callback
                // as user state.
                NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<int, object>(dialogBox.OpenAsync), new object[] { Microsoft.Xbox.Input.Kinect.EngagedUserInformation.TrackingId, callback });
            }
            else
            {
                NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<object>(dialogBox.OpenAsync), new object[] { callback });
            }
        }

        private void MessageBoxCompleted(object sender, MessageBoxCompletedEventArgs e)
        {
            var dialogBox = (MessageBox)sender;
            dialogBox.Completed -= MessageBoxCompleted;
            
            // UserState is the Action<bool> passed as the last OpenAsync argument. It is invoked
            // with e.Cancelled, so true means the box was cancelled, not confirmed.
            DispatcherHelper.BeginInvokeAtEndOfUiQueue(() => ((Action<bool>)e.UserState).Invoke(e.Cancelled));
        }
        
        /// <summary>
        /// Bundles the caller's callback and state so both survive the round trip as one user-state
        /// object.
        /// </summary>
        private class VideoSharingAsyncStruct
        {
            public VideoSharingConfirmUserState UserState { get; set; }
            public Action<bool, VideoSharingConfirmUserState> Callback { get; set; }
        }

        public void ConfirmVideoSharing(ISignedInGamer gamer, VideoSharingConfirmUserState userState, Action<bool, VideoSharingConfirmUserState> callback)
        {
            VideoSharing.ConfirmationCompleted += VideoSharing_ConfirmationCompleted;

            object[] tupleArray;
            if( Microsoft.Xbox.Input.Kinect.CurrentInputModality == Microsoft.Xbox.Input.InputModality.Kinect)
            {
                tupleArray = new object[]{gamer.RealSubject, Microsoft.Xbox.Input.Kinect.EngagedUserInformation.TrackingId, new VideoSharingAsyncStruct {Callback = callback, UserState = userState}};
                NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<SignedInGamer, int, VideoSharingAsyncStruct>(VideoSharing.ConfirmAsync), tupleArray);
            }
            else
            {
                tupleArray = new object[]{gamer.RealSubject, new VideoSharingAsyncStruct {Callback = callback, UserState = userState}};
                NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<SignedInGamer, VideoSharingAsyncStruct>(VideoSharing.ConfirmAsync), tupleArray);
            }
        }

        private void VideoSharing_ConfirmationCompleted(object sender, VideoSharingConfirmationCompletedEventArgs e)
        {
            var userStateStruct = e.UserState as VideoSharingAsyncStruct;
            // A completion whose user state is not this struct is ignored and leaves the handler
            // subscribed.
            if (userStateStruct != null)
            {
                VideoSharing.ConfirmationCompleted -= VideoSharing_ConfirmationCompleted;

                DispatcherHelper.BeginInvokeAtEndOfUiQueue(
                    () =>
                        {
                            userStateStruct.Callback(e.IsEnabled, userStateStruct.UserState);
                        });
            }
        }
    }
}
