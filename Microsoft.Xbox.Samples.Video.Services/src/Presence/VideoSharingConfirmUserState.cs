/*
 * Holds state with no logic of its own: a list of signed-in gamers, a presence status text per
 * integer key, a current gamer index and a media item. Callers fill and read these directly.
 */
using System.Collections.Generic;

using Microsoft.Xbox.Samples.Video.Models;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

namespace Microsoft.Xbox.Samples.Video.Services.Presence
{
    /// <summary>
    /// Social display user state.
    /// </summary>
    public sealed class VideoSharingConfirmUserState
    {
        /// <summary>
        /// GamerPresenceStatus
        /// </summary>
        Dictionary<int, string> gamerPresenceStatusSet = new Dictionary<int, string>();

        /// <summary>
        /// The setter swaps in a whole dictionary, so references taken earlier keep pointing at the
        /// old one.
        /// </summary>
        public Dictionary<int, string> GamerPresenceStatusSet
        {
            get
            {
                return this.gamerPresenceStatusSet;
            }

            set
            {
                this.gamerPresenceStatusSet = value;
            }
        }

        /// <summary>
        /// Current Gamer Index
        /// </summary>
        public int CurrentGamerIndex { get; set; }

        List<ISignedInGamer> gamers = new List<ISignedInGamer>();

        /// <summary>
        /// The list starts empty, not null, so callers can add to it without setting it first.
        /// </summary>
        public List<ISignedInGamer> Gamers
        {
            get
            {
                return this.gamers;
            }

            set
            {
                this.gamers = value;
            }
        }

        public MediaContentModel MediaContentModel { get; set; }
    }
}
