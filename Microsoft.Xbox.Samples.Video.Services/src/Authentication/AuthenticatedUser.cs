/*
 * Holds one signed-in user's Xbox user id, app token, owner flag, gamer tag and player index as
 * settable properties.
 */
namespace Microsoft.Xbox.Samples.Video.Services.Authentication
{
    public class AuthenticatedUser : IAuthenticatedUser
    {
        public long XboxUserId {get;set;}

        public string AppToken { get; set; }

        public bool IsApplicationOwnerUser { get; set; }

        public string GamerTag { get; set; }

        public int PlayerIndex { get; set; }
    }
}
