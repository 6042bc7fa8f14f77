/*
 * Contract for a store of authenticated users. Users are added as objects, looked up by user id,
 * and removed by user id or gamer tag. The store also tracks an engaged user index and the current
 * user's id.
 */
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.Authentication
{
    public interface IAuthenticatedUserRepository
    {
        int EngagedUserIndex { get; set;  }
        long CurrentlyAuthenticatedUserXuid { get; set; }

        void AddAuthenticatedUser(IAuthenticatedUser authenticatedUser);

        void RemoveAuthenticatedUser(long xuid);

        void RemoveAuthenticatedUser(string gamerTag);

        IAuthenticatedUser GetAuthenticatedUserByXuid(long xuid);

        List<long> AuthenticatedUserXuids();
        IAuthenticatedUser AuthenticatedUser { get; }
    }
}
