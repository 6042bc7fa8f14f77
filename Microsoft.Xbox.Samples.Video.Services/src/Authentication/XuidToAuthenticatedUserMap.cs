/*
 * Gives a name to a dictionary from Xbox user id to authenticated user.
 */
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.Authentication
{
    public class XuidToAuthenticatedUserMap : Dictionary<long, IAuthenticatedUser>
    {
    }
}
