namespace ValrariaXbox.Services
{
    using System;
    using Ensemble.Xbox.Support;
    using Microsoft.Xbox.Samples.Video.Services;
    using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;
    using Valraria.Model;
    using Valraria.Server;

    /// <summary>
    /// Signs console users in to Valraria with the SAML token the console issued for them. The
    /// app token of a signed-in user is the address of the user's Valraria account.
    /// </summary>
    public class ValrariaAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Verifies the console user; calls back whether the server was reached, whether the user
        /// is signed in (the console id is linked to an account) and the app token.
        /// </summary>
        public void GetAppToken(ISignedInGamer gamer, byte[] samlToken, Action<bool, bool, string> callback)
        {
            bool answered = false;
            ServerRequest request = ValrariaAPI.VerifyXboxUser(samlToken, user =>
            {
                answered = true;
                callback(true, user != null, (user == null) ? null : user.Uri);
            });
            CallBackWhenNotReached(request, () => answered, () => callback(false, false, null));
        }

        /// <summary>
        /// Links the console user to the Valraria account of the e-mail and password; calls back
        /// whether it is linked and the account's name, or the reason it is not.
        /// </summary>
        public void AssociateUser(byte[] samlToken, string userName, string password, Action<bool, string> callback)
        {
            bool answered = false;
            ServerRequest request = ValrariaAPI.LoginXboxUser(samlToken, userName, password, user =>
            {
                answered = true;
                callback(user != null, (user == null) ? "wrong e-mail or password" : user.Name);
            });
            CallBackWhenNotReached(request, () => answered, () => callback(false, "the server was not reached"));
        }

        /// <summary>
        /// A refused sign-in reaches the result handler as no user; any other failure is reported
        /// by the request's own handler and then counts as the server not being reached.
        /// </summary>
        private static void CallBackWhenNotReached(ServerRequest request, Func<bool> answered, Action notReached)
        {
            ErrorHandler requestHandler = request.ErrorHandler;
            request.ErrorHandler = (errMsg, error) =>
            {
                requestHandler(errMsg, error);
                if (!answered())
                {
                    notReached();
                }
            };
        }
    }
}
