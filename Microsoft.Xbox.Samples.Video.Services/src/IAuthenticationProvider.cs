/*
 * Callback-based authentication contract: associating a user from a SAML token and credentials,
 * and getting an app token for a signed-in gamer.
 */
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;
using System;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface IAuthenticationProvider
    {
        void AssociateUser(byte[] samlToken, string userName, string password, Action<bool, string> callback);

        void GetAppToken(ISignedInGamer gamer, byte[] samlToken, Action<bool, bool, string> callback);
    }
}
