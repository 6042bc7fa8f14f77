/*
 * Gives access to signed-in gamers, including the application owner and an owner-first ordering.
 * It also offers lookup by gamer tag, sign-in and upsell prompts, and aggregate permission checks
 * over the signed-in gamers.
 */
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.SignedInGamers
{
    public interface ISignedInGamersProvider
    {
        ISignedInGamer ApplicationOwnerUser { get; }

        /// <summary>
        /// Gets the signed in gamers.
        /// </summary>
        List<ISignedInGamer> SignedInGamers { get; }

        List<ISignedInGamer> SignedInGamersAppOwnerFirst { get; }

        void ShowSignIn();

        bool SignedInGamersHaveXboxLiveAccess();

        bool SignedInGamersHavePremiumVideoAccess();

        void ShowUpsell();

        ISignedInGamer GetSignedInGamer(string gamerTag);

        bool AllowUnsafeProgramming();

        bool SignedInGamersHaveSocialNetworkAccess();

        bool SignedInGamersHavePurchasingEnabled();

        bool HasUnderAgeGamers();
    }
}
