/*
 * Pairs an index with a signed-in gamer as one read-only object; the private parameterless
 * constructor forces callers to supply both.
 */
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

namespace Microsoft.Xbox.Samples.Video.Controls.MasterPage
{
    class GamerAsyncState
    {
        GamerAsyncState() { }

        internal GamerAsyncState(int index, ISignedInGamer gamer)
        {
            Index = index;
            Gamer = gamer;
        }

        internal int Index { get; private set; }
        internal ISignedInGamer Gamer { get; private set; }
    }
}
