/*
 * Broadcasts browsing presence, or presence tied to a given MediaContentModel.
 */
using Microsoft.Xbox.Samples.Video.Models;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    public interface IPresenceService
    {
        void BroadcastBrowsingPresence();

        void BroadcastVideoPresence(MediaContentModel mediaContentModel);
    }
}
