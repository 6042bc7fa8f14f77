/*
 * Outcomes of associating a user, reported to callers of
 * IAuthenticationService.AssociateActiveUser.
 */
namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    public enum AssociationResultsStatus
    {
        Success,
        InvalidUserName,
        InvalidUserNamePassword,
        UnableToRetrieveApplicationToken
    }
}
