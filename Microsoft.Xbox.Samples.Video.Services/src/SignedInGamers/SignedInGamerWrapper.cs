using System;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xbox.Samples.Video.Common.Helpers;

namespace Microsoft.Xbox.Samples.Video.Services.SignedInGamers
{
    /// <summary>
    /// Wrapper for the signed in gamer, wins over to ISignedInGamer interface
    /// </summary>
    public class SignedInGamerWrapper : ISignedInGamer, IDoNotRegister
        {
            #region private props

            /// <summary>
            /// Most members read this without a null check; only the profile calls guard against
            /// null.
            /// </summary>
            readonly SignedInGamer realSignedInGamerSubject = null;
            private long _xuid;

            #endregion

            #region constructor
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="signedInGamer">SignedInGamer from real world</param>
            public SignedInGamerWrapper(SignedInGamer signedInGamer)
            {
                this.realSignedInGamerSubject = signedInGamer;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Returns the gamer's Gamertag
            /// </summary>
            public string Gamertag
            {
                get
                {
                    return this.realSignedInGamerSubject.Gamertag;
                }
            }

            public long Xuid
            {
                get { return _xuid;}
                // Write-once: later sets are ignored after a non-zero value. Setting 0 leaves it
                // unset, so it can still be assigned afterwards.
                set { if(_xuid == 0)_xuid = value; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Entry point for presenting the upsell. Will allow the user to sign to LIVE
            /// </summary>
            public void ShowUpSell()
            {
                if(Kinect.CurrentInputModality == InputModality.Natural)
                    this.realSignedInGamerSubject.ShowUpSell(Kinect.EngagedUserInformation.TrackingId);
                else
                {
                    this.realSignedInGamerSubject.ShowUpSell();
                }
            }

            /// <summary>
            /// Begin async call to BeginShowMarketplace
            /// </summary>
            /// <param name="purchaseOrder">Xml structured in a specified way that has information about the items that should be shown in the UI</param>
            /// <param name="callback">Callback method to call once the UI has been dismissed.</param>
            /// <param name="state">AsyncState for the call</param>
            /// <returns>IAsyncResult from the operation to support an asynchronous programming model.</returns>
            public IAsyncResult BeginShowMarketplace(string purchaseOrder, AsyncCallback callback, object state)
            {
                // With purchasing disabled, the callback runs at once with a null IAsyncResult and
                // no marketplace is shown; callers must handle a null result.
                if (!Settings.IsPurchasingEnabled)
                {
                    callback.Invoke(null);
                    return null;
                }
                else if (Kinect.CurrentInputModality == InputModality.Natural)
                {
                    return this.realSignedInGamerSubject.BeginShowMarketplace(Kinect.EngagedUserInformation.TrackingId
                        , purchaseOrder, callback, state);
                }
                else
                {
                    // A null tracking id means the marketplace is not tied to a Kinect user.
                    return this.realSignedInGamerSubject.BeginShowMarketplace(null
                    , purchaseOrder, callback, state);
                }
            }

            /// <summary>
            /// Call to end the asynchronous operation BeginShowMarketplace.
            /// </summary>
            /// <param name="result">IAsyncResult from the operation being completed</param>
            /// <returns>The receipt of the transaction initiated by BeginShowMarketplace.</returns>
            public string EndShowMarketplace(IAsyncResult result)
            {
                if (!Settings.IsPurchasingEnabled)
                {
                    // This fixed receipt text is returned without calling EndShowMarketplace, so
                    // it matches the short-circuit in BeginShowMarketplace.
                    return "receipt (purchasing disabled)";
                }
                try
                {
                    return this.realSignedInGamerSubject.EndShowMarketplace(result);
                }
                catch (InvalidOperationException)
                {
                    // An empty receipt stands for an end call the platform rejected, such as a
                    // mismatched result.
                    return string.Empty;
                }
            }

            /// <summary>
            /// Gets the start of an asynchronous operation to fetch the GamerProfile for this Gamer
            /// </summary>
            /// <param name="callback">Callback method to call when the EndGetProfile method is called.</param>
            /// <param name="asyncState">State of the asynchronous request</param>
            /// <returns> An <see cref="T:System.IAsyncResult" /> that references the asynchronous read.</returns>
            public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
            {
                return this.realSignedInGamerSubject != null
                    ? this.realSignedInGamerSubject.BeginGetProfile(callback, asyncState) : null;
            }

            /// <summary>
            /// Ends the asynchronous operation to fetch the GamerProfile for this Gamer
            /// </summary>
            /// <param name="result">IAsyncResult that references the asynchronous operation</param>
            /// <returns>Returns the profile of the Gamer which is used to personalize the user experience.
            /// For example, if the Gamer owns the appropriate licenses, you can check the profile for additional privileges.</returns>
            public GamerProfile EndGetProfile(IAsyncResult result)
            {
                return this.realSignedInGamerSubject != null
                    ? this.realSignedInGamerSubject.EndGetProfile(result) : null;
            }

            #endregion
            #region Properties

            /// <summary>
            /// Indicates whether the gamer is currently signed in to a Live account.
            /// </summary>
            public bool IsSignedInToLive
            {
                get { return this.realSignedInGamerSubject.IsSignedInToLive; }
            }

            /// <summary>
            /// Indicates whether the gamer has explicit content privileges.
            /// </summary>
            public bool AllowExplicitContent { get { return this.realSignedInGamerSubject.Privileges.AllowExplicitContent; } }

            /// <summary>
            /// Real Subject
            /// </summary>
            public SignedInGamer RealSubject
            {
                get { return this.realSignedInGamerSubject; }
            }

            /// <summary>
            /// The text that the current off-box service sends to represent its actual or desired mode.
            /// </summary>
            public string PresenceMode
            {
                get
                {
                    return this.realSignedInGamerSubject.Presence.PresenceModeString;
                }
                set
                {
                    this.realSignedInGamerSubject.Presence.PresenceModeString = value;
                }
            }

            /// <summary>
            /// Shortcut to write to the Presence property bag
            /// </summary>
            /// <param name="key">Presence key</param>
            /// <param name="value">Presence value</param>
            public void SetPresenceProperty(string key, string value)
            {
                this.realSignedInGamerSubject.Presence.Properties[key] = value;
            }

            /// <summary>
            /// Shortcut to read a Presence property
            /// </summary>
            /// <param name="key">Key to read</param>
            /// <returns>Presence Value</returns>
            public string GetPresenceProperty(string key)
            {
                // Reading a key that is not in the bag fails inside the property bag, as does
                // calling ToString on a null value.
                return this.realSignedInGamerSubject.Presence.Properties[key].ToString();
            }

            /// <summary>
            /// Alias for SignedInGamer Privilege - AllowPremiumVideo
            /// </summary>
            public bool AllowPremiumVideo { get { return this.realSignedInGamerSubject.Privileges.AllowPremiumVideo; } }
        
            public int PlayerIndex { get { return (int)this.realSignedInGamerSubject.PlayerIndex; } }

            /// <summary>
            /// Alias for SignedInGamer Privilege - AllowUnsafeProgramming
            /// </summary>
            public bool AllowUnsafeProgramming { get { return this.realSignedInGamerSubject.Privileges.AllowUnsafeProgramming; } }

            /// <summary>
            /// Alias for SignedInGamer Privilege - AllowSocialNetworkAccess
            /// </summary>
            public bool AllowSocialNetworkAccess { get { return this.realSignedInGamerSubject.Privileges.AllowSocialNetworkAccess; } }

            /// <summary>
            /// Alias for SignedInGamer Privilege - AllowPurchaseContent
            /// </summary>
            public bool AllowPurchaseContent { get { return this.realSignedInGamerSubject.Privileges.AllowPurchaseContent; } }
        
            public void ShowParentalControlPasscodeAsync(Action<bool> callback)
            {

                // The completion handler is attached before the screen is shown so a fast
                // completion is not missed; the handler detaches itself after one call.
                RealSubject.ShowParentControlPasscodeCompleted += RealSubjectShowParentControlPasscodeCompleted;

                if (Kinect.CurrentInputModality == InputModality.Natural)
                {
                    // The call is deferred until the Guide is hidden. The caller's callback
                    // travels as the user state and comes back in e.UserState.
                    NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<int, object>(RealSubject.ShowParentalControlPasscodeAsync), new object[] { Kinect.EngagedUserInformation.TrackingId, callback });
                }
                else
                {
                    NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action<object>(RealSubject.ShowParentalControlPasscodeAsync), new object[] { callback });
                }

            }

            protected void RealSubjectShowParentControlPasscodeCompleted(object sender, ShowParentControlPasscodeCompletedEventArgs e)
            {
                RealSubject.ShowParentControlPasscodeCompleted -= RealSubjectShowParentControlPasscodeCompleted;

                // This cast assumes every completion was started by this method with an
                // Action<bool> as its state.
                var callback = (Action<bool>)e.UserState;
                callback(e.PassCodeEntered);
            }
        #endregion
    }
}
