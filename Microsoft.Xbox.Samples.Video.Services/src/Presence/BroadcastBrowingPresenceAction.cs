/*
 * Sets every signed-in gamer's presence to the browsing state. The constructor builds itself up
 * through the IoC container, so the injected SignedInGamersProvider is filled before Broadcast
 * runs. Broadcast then sets each gamer's presence mode and status property, looking up the status
 * text by localization key.
 */
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    public class BroadcastBrowingPresenceAction : IBroadcastPresenceAction, IDoNotRegister
    {
        public static readonly string PresenceBrowseCatalogueStatusKey = "PresenceBrowseCatalogueStatus";

        public BroadcastBrowingPresenceAction()
        {
            // Fills the [Inject] property on this instance; Broadcast reads that property, so it
            // must be set before Broadcast is called.
            Common.InversionOfControl.IoC.Buildup<BroadcastBrowingPresenceAction>(this);
        }

        [Inject]
        public ISignedInGamersProvider SignedInGamersProvider { get; set; }

        public void Broadcast()
        {
            // With no signed-in gamers the loop does nothing and no presence is set.
            foreach (var nextGamer in  SignedInGamersProvider.SignedInGamers)
            {
                nextGamer.PresenceMode = PresenceService.PresenceModeString;

                nextGamer.SetPresenceProperty(
                    PresenceService.PresenceStatus,
                    Localization.GetByLocalizationKey(PresenceBrowseCatalogueStatusKey));
            }
        }
    }
}
