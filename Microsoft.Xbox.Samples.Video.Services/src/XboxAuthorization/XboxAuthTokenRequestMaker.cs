/*
 * Fetches an XAuth token for one player and URN and converts it into an XboxAuthorizationToken
 * holding the user id and SAML bytes. The callback gets null if the request throws on start or
 * completes without a token. When it completes without a token, held tokens are released first.
 */
using Microsoft.Xbox.Security.XAuth;
using System;

namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    public class XboxAuthTokenRequestMaker : IXboxAuthTokenRequestMaker
    {
        public void GetTokenAsync(int playerIndex, Uri urn, Action<XboxAuthorizationToken> callback)
        {
            XAuthService.Start(false);
            var request = new XAuthTokenRequest();

            // The lambda captures callback so the static completion handler reports to this
            // caller.
            request.Completed += (obj, args) => OnXAuthTokenRequestCompleted(callback, args);

            try
            {
                request.GetTokenAsync(playerIndex, urn);
            }
            catch(Exception)
            {
                callback(null);
            }
        }

        private static void OnXAuthTokenRequestCompleted(Action<XboxAuthorizationToken> callback, XAuthCompletedEventArgs args)
        {
            if (callback == null)
            {
                return;
            }

            if (args.Token != null)
            {
                callback(new XboxAuthorizationToken { Xuid = (long)args.Token.UserId, SamlToken = args.Token.GetBytes() });
            }
            else
            {
                XAuthService.ReleaseTokens();
                callback(null);
            }
        }
    }
}
