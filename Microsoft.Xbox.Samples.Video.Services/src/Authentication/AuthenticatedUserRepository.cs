/*
 * Keeps the signed-in users in a dictionary keyed by Xbox user id and picks which one acts for the
 * application. Adding a new user happens under a lock and publishes a UserAuthenticatedMessage on
 * the default messenger, while a duplicate id is ignored without notice. Removing a user by id or
 * by gamer tag also clears the engaged player index when that user held it. The AuthenticatedUser
 * getter picks by engaged index, then by the remembered id, then by owner flag, then any user, and
 * records its choice.
 */
using Microsoft.Xbox.Samples.Video.Services.Presence;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;

using Microsoft.Xbox.Samples.Video.Services.Messages;

namespace Microsoft.Xbox.Samples.Video.Services.Authentication
{
    public class AuthenticatedUserRepository : IAuthenticatedUserRepository
    {
        /// <summary>
        /// Marks that no player is engaged. Both removal methods reset EngagedUserIndex to this
        /// value, and while it is set the AuthenticatedUser getter skips the index lookup.
        /// </summary>
        private const int InvalidUserIndex = 254;

        /// <summary>
        /// Zero means no current user. The AuthenticatedUser getter sets this to each user it
        /// picks, or back to zero when the map is empty.
        /// </summary>
        private long currentlyAuthenticatedUserXuid = 0;

        private XuidToAuthenticatedUserMap authenticatedUsers = new XuidToAuthenticatedUserMap();

        private int engagedUserIndex = InvalidUserIndex;

        public int EngagedUserIndex
        {
            get
            {
                return engagedUserIndex;
            }
            set
            {
                engagedUserIndex = value;
            }
        }

        public XuidToAuthenticatedUserMap Users
        {
            get
            {
                return this.authenticatedUsers;
            }
            set
            {
                this.authenticatedUsers = value;
            }
        }

        public long CurrentlyAuthenticatedUserXuid
        {
            get
            {
                return this.currentlyAuthenticatedUserXuid;
            }

            set
            {
                this.currentlyAuthenticatedUserXuid = value;
            }
        }

        /// <summary>
        /// Add authenticatedUser
        /// </summary>
        /// <param name="authenticatedUser"></param>
        public void AddAuthenticatedUser(IAuthenticatedUser authenticatedUser)
        {
            // The check and the add happen under one lock, so two threads adding the same id
            // cannot both insert. Dictionary.Add would throw on the second insert.
            lock(this.authenticatedUsers)
            {
                long xuid = authenticatedUser.XboxUserId;
                IAuthenticatedUser existing;
                if (!this.authenticatedUsers.TryGetValue(xuid, out existing))
                {
                    this.authenticatedUsers.Add(xuid, authenticatedUser);

                    // The message is sent only for an id not already present. Re-adding an id
                    // neither replaces the stored user nor notifies again.
                    Messenger.Default.Send<UserAuthenticatedMessage>(
                        new UserAuthenticatedMessage {
                            AppToken = authenticatedUser.AppToken,
                            XboxLiveId = authenticatedUser.XboxUserId,
                            GamerTag = authenticatedUser.GamerTag
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Remove the AuthenticatedUser with specified Xuid
        /// </summary>
        /// <param name="xuid"></param>
        public void RemoveAuthenticatedUser(long xuid)
        {
            // An unknown id does nothing. If the removed user's PlayerIndex equals the engaged
            // index, the index falls back to InvalidUserIndex so the getter stops choosing by it.
            if (this.authenticatedUsers.ContainsKey(xuid))
            {
                if (this.EngagedUserIndex != InvalidUserIndex)
                {
                    IAuthenticatedUser removeUser = this.GetAuthenticatedUserByXuid(xuid);
                    if (removeUser != null && removeUser.PlayerIndex == this.EngagedUserIndex)
                    {
                        this.EngagedUserIndex = InvalidUserIndex;
                    }
                }

                this.authenticatedUsers.Remove(xuid);
            }
        }

        /// <summary>
        /// Remove the AuthenticatedUser with specified gamerTag ,but the method not recommended.
        /// </summary>
        /// <param name="gamerTag"></param>
        public void RemoveAuthenticatedUser(string gamerTag)
        {
            // The loop stops at the first user whose gamer tag matches, so if two users share a
            // tag only one entry is removed.
            foreach (KeyValuePair<long, IAuthenticatedUser> user in this.authenticatedUsers)
            {
                if (user.Value.GamerTag != gamerTag)
                {
                    continue;
                }

                if (this.EngagedUserIndex != InvalidUserIndex)
                {
                    IAuthenticatedUser removeUser = user.Value;
                    if (removeUser != null && removeUser.PlayerIndex == this.EngagedUserIndex)
                    {
                        this.EngagedUserIndex = InvalidUserIndex;
                    }
                }

                this.authenticatedUsers.Remove(user.Key);
                // The loop must end right after Remove, because moving on in an enumeration of a
                // modified Dictionary throws InvalidOperationException.
                break;
            }
        }

        /// <summary>
        /// Get the AuthenticatedUser with specified Xuid
        /// </summary>
        public IAuthenticatedUser GetAuthenticatedUserByXuid(long xuid)
        {
            IAuthenticatedUser user = null;
            // For an unknown id, TryGetValue leaves user null, so this returns null instead of
            // throwing.
            this.Users.TryGetValue(xuid, out user);

            return user;
        }

        /// <summary>
        /// Get all the Xuids of current authenticated users
        /// </summary>
        public List<long> AuthenticatedUserXuids()
        {
            // Returns a copy of the keys, so callers may change the map while iterating the
            // result.
            return authenticatedUsers.Keys.ToList();
        }

        /// <summary>
        /// Return A authenticatedUser
        /// </summary>
        public IAuthenticatedUser AuthenticatedUser
        {
            get
            {
                IAuthenticatedUser user = null;

                // First choice is the user whose PlayerIndex equals the engaged index. For
                // example, engaged index 1 with users at indexes 0 and 1 picks the second user.
                if (this.EngagedUserIndex != InvalidUserIndex && this.Users.Values.Any(u => u.PlayerIndex == this.EngagedUserIndex))
                {
                    user = this.Users.Values.Where(u => u.PlayerIndex == this.EngagedUserIndex).FirstOrDefault();
                }

                // Second choice is the user returned last time, found by its remembered id, if
                // that user is still in the map.
                if (user == null && this.currentlyAuthenticatedUserXuid != 0 && authenticatedUsers.ContainsKey(this.currentlyAuthenticatedUserXuid))
                {
                    user = this.Users[this.currentlyAuthenticatedUserXuid];
                }

                // Third choice is a user flagged as application owner. Failing that, the first
                // user in the dictionary's enumeration order is taken.
                if (null == user)
                {
                    user = this.Users.Values.Where(u => u.IsApplicationOwnerUser).FirstOrDefault();
                }

                if (null == user)
                {
                    user = this.Users.Values.FirstOrDefault();
                }

                // Reading this property changes state. The chosen user becomes current and is
                // marked as application owner, so later reads keep returning it through the
                // remembered id.
                if (user != null)
                {
                    this.currentlyAuthenticatedUserXuid = user.XboxUserId;
                    user.IsApplicationOwnerUser = true;
                }
                else
                {
                    this.currentlyAuthenticatedUserXuid = 0;
                }

                return user;
            }
        }
    }
}
