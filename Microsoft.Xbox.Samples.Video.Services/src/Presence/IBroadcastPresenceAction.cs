/*
 * A presence update that can be broadcast; BroadcastBrowingPresenceAction implements it.
 */
using Microsoft.Xbox.Samples.Video.Common;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    public interface IBroadcastPresenceAction : IDoNotRegister
    {
        void Broadcast();
    }
}
