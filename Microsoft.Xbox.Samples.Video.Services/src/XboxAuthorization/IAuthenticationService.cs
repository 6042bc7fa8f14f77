/*
 * Associates the active user using a user name and password, reporting an
 * AssociationResultsStatus.
 */
using System;

namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    public interface IAuthenticationService
    {
        void AssociateActiveUser(string userName, string password, Action<AssociationResultsStatus> callback);
    }
}
