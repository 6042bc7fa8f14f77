/*
 * Wrapper contract over an XNA SignedInGamer. It covers identity, Live and parental permission
 * flags, marketplace and profile calls in Begin/End pairs, presence properties and mode, and a
 * parental passcode prompt.
 */
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xna.Framework.GamerServices;
using System;

namespace Microsoft.Xbox.Samples.Video.Services.SignedInGamers
{
    public interface ISignedInGamer : IDoNotRegister
    {
        string Gamertag { get; }
        long Xuid { get; set; }

        void ShowUpSell();
        /// <summary>
        /// Each Begin call pairs with its End call, which takes the returned IAsyncResult.
        /// </summary>
        IAsyncResult BeginShowMarketplace(string purchaseOrder, AsyncCallback callback, object state);
        string EndShowMarketplace(IAsyncResult result);

        IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState);
        GamerProfile EndGetProfile(IAsyncResult result);
        bool IsSignedInToLive { get; }
        bool AllowPremiumVideo { get; }
        bool AllowExplicitContent { get; }
        /// <summary>
        /// BroadcastPresenceDialogProvider passes this to VideoSharing.ConfirmAsync, which takes
        /// the XNA type rather than the wrapper.
        /// </summary>
        SignedInGamer RealSubject { get; }
        void SetPresenceProperty(string key, string value);
        string GetPresenceProperty(string key);
        string PresenceMode { get; set; }
        int PlayerIndex { get; }
        bool AllowUnsafeProgramming { get; }
        bool AllowSocialNetworkAccess { get; }
        bool AllowPurchaseContent { get;  }

        void ShowParentalControlPasscodeAsync(Action<bool> callback);
    }
}
