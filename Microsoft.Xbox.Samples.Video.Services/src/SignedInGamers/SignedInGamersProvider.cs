using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.VuiApp;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xbox.Samples.Video.Services.SignedInGamers
{
    /// <summary>
    /// Keeps the signed-in gamer list, owner choice and locale in step with console sign-in and
    /// sign-out events and with app authentication messages.
    /// </summary>
    public class SignedInGamersProvider : ISignedInGamersProvider, IAppServiceEarlyStart, IAppService
    {
        public IAuthenticatedUserRepository AuthenticatedUserRepository { get; set; }

        public ISignedInGamer ApplicationOwnerUser
        {
            get
            {
                SignedInGamerWrapper appOwner = null;
                
                // if the application has already authenticated a user and we have them then find that gamer
                if (AuthenticatedUserRepository != null && AuthenticatedUserRepository.AuthenticatedUser != null)
                {
                    // A null result here means the authenticated gamertag is not among the gamers
                    // currently signed in, so the Live fallback below is used.
                    appOwner = GetSignedInGamer(AuthenticatedUserRepository.AuthenticatedUser.GamerTag) as SignedInGamerWrapper;
                }

                // otherwise this app doesn't support invisible users, so find the first one signed into xbox live and return that
                if (appOwner == null)
                {
                    // Only gamers signed in to Live qualify; with no such gamer the owner stays
                    // null, even when local profiles are signed in.
                    foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                    {
                        if (signedInGamer.IsSignedInToLive)
                        {
                            appOwner = new SignedInGamerWrapper(signedInGamer);
                            break;
                        }
                    }
                }

                return appOwner;
            }
        }

        public List<ISignedInGamer> SignedInGamers
        {
            get
            {
                List<ISignedInGamer> gamers = new List<ISignedInGamer>();

                // Each get builds fresh wrappers, so the list reflects the gamers signed in at the
                // moment of the call, and a Xuid set on one wrapper is not carried into the next.
                SignedInGamer.SignedInGamers.Cast<SignedInGamer>().ToList().ForEach(record => gamers.Add(new SignedInGamerWrapper(record)));

                return gamers;
            }
        }

        /// <summary>
        /// The owner is first so that callers reading index 0 get the owner's locale; when there is
        /// no owner, index 0 is simply the first signed-in gamer.
        /// </summary>
        public List<ISignedInGamer> SignedInGamersAppOwnerFirst
        {
            get
            {
                List<ISignedInGamer> sortedUsers = new List<ISignedInGamer>();
                ISignedInGamer appOwner = ApplicationOwnerUser;
                string appOwnerGamertag = String.Empty;

                if (appOwner != null)
                {
                    sortedUsers.Add(appOwner);
                    appOwnerGamertag = appOwner.Gamertag;
                }

                SignedInGamerCollection gamers = SignedInGamer.SignedInGamers;
                if (gamers != null)
                {
                    foreach (SignedInGamer gamer in gamers)
                    {
                        // Matching is by gamertag because the owner object is a separate wrapper
                        // and is never reference-equal to the gamers enumerated here.
                        if (appOwnerGamertag != gamer.Gamertag)
                        {
                            sortedUsers.Add(new SignedInGamerWrapper(gamer));
                        }
                    }
                }

                return sortedUsers;
            }
        }

        public void ShowSignIn()
        {
            // Under Kinect the sign-in screen is bound to the engaged skeleton; otherwise it asks
            // for one pane, online profiles only.
            if (Kinect.CurrentInputModality == InputModality.Natural)
            {
                SignedInGamer.ShowSignInForTrackedUser(Kinect.EngagedUserInformation.TrackingId, true);
            }
            else
            {
                SignedInGamer.ShowSignIn(1, true);
            }
        }

        public bool SignedInGamersHaveXboxLiveAccess()
        {
            // This is true if any one gamer qualifies, not only the owner.
            return this.SignedInGamers.Any(g => g.IsSignedInToLive);
        }

        public bool SignedInGamersHavePremiumVideoAccess()
        {
            return SignedInGamers.Any(g => g.AllowPremiumVideo);
        }

        public void ShowUpsell()
        {
            // The owner is looked up once, so a sign-out cannot make it null between the check
            // and the call.
            ISignedInGamer appOwner = ApplicationOwnerUser;
            if (appOwner != null)
            {
                appOwner.ShowUpSell();
            }
        }

        public ISignedInGamer GetSignedInGamer(string gamerTag)
        {
            // This is an exact, case-sensitive match, and the first gamer wins if two share a tag.
            return (from g in SignedInGamers
                    where g.Gamertag.Equals(gamerTag)
                    select g).FirstOrDefault();
        }

        public void StartService()
        {
            // Console events are handled directly here and then rebroadcast as messenger messages,
            // which this service also receives.
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;

            if (AuthenticatedUserRepository == null)
            {
                AuthenticatedUserRepository = IoC.Get<IAuthenticatedUserRepository>();
            }

            // The true argument also delivers subclasses of each message type to the handler.
            Messenger.Default.Register<XboxLiveUserSignedInMessage>(this, true, GamerSignInSignOutHandler);
            Messenger.Default.Register<XboxLiveUserSignedOutMessage>(this, true, GamerSignInSignOutHandler);
            Messenger.Default.Register<UserAuthenticatedMessage>(this, true, UserAuthenticatedHandler);
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            UpdateVuiToGamerLocale();
            Messenger.Default.Send(new XboxLiveUserSignedOutMessage(e.Gamer.Gamertag));
        }

        /// <summary>
        /// Console sign-in path: refreshes voice support and culture before rebroadcasting the
        /// gamertag.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            UpdateVuiToGamerLocale();
            Messenger.Default.Send(new XboxLiveUserSignedInMessage(e.Gamer.Gamertag));
        }

        /// <summary>
        /// Like GamerSignInSignOutHandler, but it also updates voice command support, and only when
        /// the chosen gamer is signed in to Live.
        /// </summary>
        private void UpdateVuiToGamerLocale()
        {
            // Update app locale to match locale, if Xbox Live not supported in locale, then update to US locale and Vui
            string gamerLocale = string.Empty;

            var gamers = SignedInGamersAppOwnerFirst;
            var gamer = gamers != null && gamers.Count > 0 ? gamers[0]: null;

            if (gamer != null)
            {
                // GetLiveLocale may return an empty string, which falls through to the console
                // culture below.
                gamerLocale = gamer.RealSubject.GetLiveLocale().ToLowerInvariant();
            }

            // fallback to console culture if did not get a gamer locale
            if (string.IsNullOrEmpty(gamerLocale))
            {
                gamerLocale = Localization.ConsoleCultureLocale;
            }

            // always update Xbox One operating system language and Vui support status for the logged in user, reguardless of app culture support
            if (gamer != null && gamer.IsSignedInToLive)
            {
                GlobalVuiAppService.UpdateVuiSupportStatus(gamerLocale);
            }

            // only update app language if the gamer locale culture differs from our active app culture, to avoid redundant and unnecessary localization updates
            if (Localization.CultureDiffersFromActiveCulture(gamerLocale))
            {
                Localization.InitializeCultureInfo(gamerLocale);
            }
        }

        public void StopService()
        {
            Messenger.Default.Unregister<XboxLiveUserSignedInMessage>(this, GamerSignInSignOutHandler);
            Messenger.Default.Unregister<XboxLiveUserSignedOutMessage>(this, GamerSignInSignOutHandler);
            Messenger.Default.Unregister<UserAuthenticatedMessage>(this, UserAuthenticatedHandler);
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;
        }

        /// <summary>
        /// Unlike the other privilege checks, every gamer must allow this; with no gamers signed
        /// in, All returns true.
        /// </summary>
        public bool AllowUnsafeProgramming()
        {
            return this.SignedInGamers.All(gamer => gamer.AllowUnsafeProgramming);
        }

        public bool SignedInGamersHaveSocialNetworkAccess()
        {
            return this.SignedInGamers.Any(gamer => gamer.AllowSocialNetworkAccess);
        }

        /// <summary>
        /// Purchasing depends on the owner alone, and it is false when there is no owner.
        /// </summary>
        public bool SignedInGamersHavePurchasingEnabled()
        {
            ISignedInGamer appOwner = ApplicationOwnerUser;
            return appOwner != null && appOwner.AllowPurchaseContent;
        }

        /// <summary>
        /// Localization of Xbox Live UI change event handler.
        /// This event is raised by Xbox GUI and not by the user on this app
        /// </summary>
        /// <param name="msgUnused">unused message parameter</param>
        private void GamerSignInSignOutHandler(MessageBase msgUnused)
        {
            // Update app locale to match locale, if Xbox Live not supported in locale, then use default locale
            string gamerLocale = string.Empty;

            // Index 0 is the owner when one exists, so the owner's locale drives the app language.
            var gamers = SignedInGamersAppOwnerFirst;
            if (gamers != null && gamers.Count > 0)
            {
                gamerLocale = gamers[0].RealSubject.GetLiveLocale().ToLowerInvariant();
            }

            // fallback to console culture if did not get a gamer locale
            if (string.IsNullOrEmpty(gamerLocale))
            {
                gamerLocale = Localization.ConsoleCultureLocale;
            }

            // only update app language if the gamer locale culture differs from our active app culture, to avoid redundant, unnecessary localization updates
            if (Localization.CultureDiffersFromActiveCulture(gamerLocale))
            {
                Localization.InitializeCultureInfo(gamerLocale);
            }
        }

        /// <summary>
        /// Localization of Live auth callback
        /// This event is raised by this app and not Xbox GUI, so we need to do a UI dispatch to invoke controls like MessageDialog
        /// </summary>
        /// <param name="msg">message context</param>
        private void UserAuthenticatedHandler(MessageBase msg)
        {
            // Authentication messages may arrive off the UI thread, so the locale update is moved
            // onto the dispatcher.
            DispatcherHelper.BeginInvoke(() => GamerSignInSignOutHandler(msg));
        }

        /// <summary>
        /// Returns false if no gamer is a child; if reading any profile throws, the age cannot be
        /// known and the gamers count as under age.
        /// </summary>
        public bool HasUnderAgeGamers()
        {
            GamerProfile profile = null;
            try
            {
                foreach (ISignedInGamer gamer in SignedInGamers)
                {
                    profile = gamer.RealSubject.GetProfile();
                    bool underAge = profile.AgeGroup == AgeGroup.Child;
                    // The profile is disposed before any early return, but an exception thrown
                    // before this line leaves it undisposed.
                    profile.Dispose();
                    if (underAge)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }
            return false;
        }
    }
}
