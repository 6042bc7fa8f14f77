/*
 * Requests an Xbox authorization token for a player index and URN, delivered through a callback.
 */
using System;

namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    public interface IXboxAuthTokenRequestMaker
    {
        void GetTokenAsync(int playerIndex, Uri urn, Action<XboxAuthorizationToken> callback);
    }
}
