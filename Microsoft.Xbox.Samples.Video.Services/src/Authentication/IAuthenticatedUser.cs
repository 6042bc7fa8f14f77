/*
 * Describes one authenticated user: a read-only user id plus a settable app token, owner flag,
 * gamer tag and player index.
 */
namespace Microsoft.Xbox.Samples.Video.Services.Authentication
{
    public interface IAuthenticatedUser
    {
        long XboxUserId { get; }
        string AppToken { get; set; }
        bool IsApplicationOwnerUser { get; set; }
        string GamerTag { get; set; }
        int PlayerIndex { get; set; }
    }
}
