namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    using System;
    using System.Linq;
    using Authentication;
    using Common.DependencyInjection;
    using Common.Exceptions;
    using Common.InversionOfControl;
    using Common.Resources;
    using DeepLinking;
    using GalaSoft.MvvmLight.Messaging;
    using Messages;
    using SignedInGamers;

    /// <summary>
    /// Provides Authentication Services to the views and view models.
    /// </summary>
    public class AuthenticationService : IAuthenticationService, IAppServiceEarlyStart
    {
        /// <summary>
        /// User's settings repository
        /// </summary>
        private IUserSettingsDataRepository userSettingsDataRepository;

        /// <summary>
        /// Flag that indicates if this is the first time association. If so, we will navigate to the special association success page.
        /// </summary>
        private bool firstTimeAssociation;

        /// <summary>
        /// Gets or sets the authentication provider.
        /// </summary>
        /// <value>The authentication provider.</value>
        [Inject]
        public IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// Gets or sets the signed in gamer provider.
        /// </summary>
        /// <value>The signed in gamer provider.</value>
        [Inject]
        public ISignedInGamersProvider SignedInGamerProvider { get; set; }

        /// <summary>
        /// Gets or sets the authenticated user repository.
        /// </summary>
        /// <value>The authenticated user repository.</value>
        [Inject]
        public IAuthenticatedUserRepository AuthenticatedUserRepository { get; set; }

        /// <summary>
        /// Gets or sets the xbox authorization request.
        /// </summary>
        /// <value>The xbox authorization request.</value>
        [Inject]
        public IXboxAuthTokenRequestMaker XboxAuthorizationRequest { get; set; }

        /// <summary>
        /// Gets or sets the launch service.
        /// </summary>
        /// <value>The launch service.</value>
        [Inject]
        public IDeepLinkLaunchService LaunchService { get; set; }

        /// <summary>
        /// Gets or sets the network web request maker.
        /// </summary>
        /// <value>The network web request maker.</value>
        [Inject]
        public Microsoft.Xbox.Samples.Video.Services.Network.INetworkWebRequestMaker NetworkWebRequestMaker { get; set; }

        /// <summary>
        /// Gets or sets the server settings.
        /// </summary>
        /// <value>The server settings.</value>
        [Inject]
        public IServerSettings ServerSettings { get; set; }

        /// <summary>
        /// Gets or sets the last redirected user.
        /// </summary>
        /// <value>The last redirected user.</value>
        private IAuthenticatedUser LastRedirectedUser { get; set; }

        /// <summary>
        /// Authenticates the signed in gamer.
        /// </summary>
        /// <param name="gamerTag">The gamer tag.</param>
        private void AuthenticateSignedInGamer(string gamerTag)
        {
            ISignedInGamer currentSignedInGamer = this.SignedInGamerProvider.GetSignedInGamer(gamerTag);

            if (currentSignedInGamer != null && currentSignedInGamer.IsSignedInToLive)
            {
                this.GetAuthenticatedUser(currentSignedInGamer.PlayerIndex, (success, authenticatedUser) =>
                {
                    // If the server is able to authenticate and return an authenticated user type
                    if (authenticatedUser != null)
                    {
                        // If the current gamer does not contain a XUID, set it equal to the authenticated user's XUID.
                        if (currentSignedInGamer.Xuid == 0)
                        {
                            currentSignedInGamer.Xuid = authenticatedUser.XboxUserId;
                        }

                        // The server result has no gamer tag or player index, so they are copied
                        // from the console gamer before storing.
                        authenticatedUser.GamerTag = currentSignedInGamer.Gamertag;
                        authenticatedUser.PlayerIndex = currentSignedInGamer.PlayerIndex;

                        this.AuthenticatedUserRepository.AddAuthenticatedUser(authenticatedUser);

                        this.HandleSignedInGamerStatusChange();
                    }
                    else
                    {
                        // The server was reached but refused sign-in, so no user is stored and the
                        // status change sends the player on to linking or sign-in.
                        if (success)
                        {
                            this.HandleSignedInGamerStatusChange();
                        }
                        else
                        {
                            // Remove this object from messenger as the view is not going to use the service further
                            Messenger.Default.Unregister<XboxLiveUserSignedOutMessage>(this, this.OnGamerSignedOut);
                            Messenger.Default.Unregister<XboxLiveUserSignedInMessage>(this, this.OnGamerSignedIn);

                            Messenger.Default.Send(new NavigateToErrorMessage(
                                new ErrorData
                                {
                                    Title = Microsoft.Xbox.Samples.Video.Common.Resources.Localization.GetByLocalizationKey("ErrorPromptServerErrorTitle"),
                                        Message = Microsoft.Xbox.Samples.Video.Common.Resources.Localization.GetByLocalizationKey("ErrorPromptUnableToRetrieveApplicationToken"),
                                        ErrorOptionsProvided = ErrorOptions.Ok
                                }));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Removes the authenticated users when there is no entry for them.
        /// </summary>
        private void RemoveAuthenticatedUsers()
        {
            // We cannot remove gamers unless we know all of them
            if (this.SignedInGamerProvider.SignedInGamersHaveXboxLiveAccess())
            {
                var validXuids = this.SignedInGamerProvider.SignedInGamers.Select(g => g.Xuid).ToList();

                var xuidsToRemove = this.AuthenticatedUserRepository.AuthenticatedUserXuids().Except(validXuids);
                foreach (var xuid in xuidsToRemove)
                {
                    this.AuthenticatedUserRepository.RemoveAuthenticatedUser(xuid);
                }
            }
            else
            {
                foreach (var gamer in this.SignedInGamerProvider.SignedInGamers)
                {
                    this.AuthenticatedUserRepository.RemoveAuthenticatedUser(gamer.Xuid);
                }
            }
        }

        /// <summary>
        /// Gets the authenticated user.
        /// </summary>
        /// <param name="playerIndex">Number of the player index.</param>
        /// <param name="callback">The callback.</param>
        private void GetAuthenticatedUser(int playerIndex, Action<bool, AuthenticatedUser> callback)
        {
            // This can be null if no gamer holds that index, and it is passed on to GetAppToken
            // unchecked.
            var gamer = this.SignedInGamerProvider.SignedInGamers.Where(g => g.PlayerIndex == playerIndex).FirstOrDefault();

            this.GetSamlToken(playerIndex, xboxAuthorizationToken =>
            {
                if (xboxAuthorizationToken != null)
                {
                    // The app token is asked for with the SAML token issued for this player index.
                    this.AuthenticationProvider.GetAppToken(gamer, xboxAuthorizationToken.SamlToken, (serverReached, signInSuccess, token) =>
                     {
                         if (serverReached)
                         {
                             // A null user with a true flag means the server answered but refused
                             // sign-in; callers treat this differently from a missing SAML token.
                             AuthenticatedUser authenticatedUser = null;

                             if (signInSuccess)
                             {
                                 // Populate with the data that we have at hand.
                                 authenticatedUser = new AuthenticatedUser()
                                 {
                                     XboxUserId = xboxAuthorizationToken.Xuid,
                                         AppToken = token
                                 };
                             }

                             callback.Invoke(true, authenticatedUser);
                         }
                         else
                         {
                             // An unreachable server never calls back; the player chooses Retry,
                             // which runs the whole lookup again with the same callback.
                             Messenger.Default.Send(new NavigateToErrorMessage(
                                 new ErrorData
                                 {
                                     Title = Microsoft.Xbox.Samples.Video.Common.Resources.Localization.GetByLocalizationKey("ErrorPromptServerErrorTitle"),
                                         Message = Microsoft.Xbox.Samples.Video.Common.Resources.Localization.GetByLocalizationKey("ErrorPromptUnableToRetrieveApplicationToken"),
                                         ErrorOptionsProvided = ErrorOptions.Retry,
                                         ActionOnRetry = () => { this.GetAuthenticatedUser(playerIndex, callback); }
                                 }));
                         }
                     });
                }
                else
                {
                    // False with a null user means no Xbox authorization token was obtained, and
                    // the caller shows the error page.
                    callback.Invoke(false, null);
                }
            });
        }

        /// <summary>
        /// Gets the authenticated user.
        /// </summary>
        /// <param name="playerIndex">Number of the player index.</param>
        /// <param name="callback">The callback.</param>
        public void GetSamlToken(int playerIndex, Action<XboxAuthorizationToken> callback)
        {
            XboxAuthorizationRequest.GetTokenAsync(playerIndex, this.ServerSettings.ContentProvider, callback);
        }

        /// <summary>
        /// Associates the user. Invoked when the user credentials are provided during association page.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="callback">The callback.</param>
        public void AssociateActiveUser(string userName, string password, Action<AssociationResultsStatus> callback)
        {
            // Cleared before the request so a failed attempt does not leave an earlier success
            // flagged.
            this.firstTimeAssociation = false;
            this.GetSamlToken(this.SignedInGamerProvider.ApplicationOwnerUser.PlayerIndex, xboxAuthorizationToken =>
            {
                if (xboxAuthorizationToken != null)
                {
                    this.AuthenticationProvider.AssociateUser(xboxAuthorizationToken.SamlToken, userName, password, (success, response) =>
                    {
                        if (success)
                        {
                            // Set before the token fetch so the settings handler and
                            // RedirectToView see it and show the link success page instead of the
                            // landing page; the fetch clears it again when it fails.
                            this.firstTimeAssociation = true;
                            this.GetApplicationTokenFromContentProvider(this.SignedInGamerProvider.ApplicationOwnerUser.Gamertag, xboxAuthorizationToken, callback);
                        }
                        else
                        {
                            // A failed link is reported as a token failure, not as a bad user name
                            // or password.
                            callback.Invoke(AssociationResultsStatus.UnableToRetrieveApplicationToken);
                        }
                    });
                }
                else
                {
                    callback.Invoke(AssociationResultsStatus.UnableToRetrieveApplicationToken);
                }
            });
        }

        /// <summary>
        /// Gets an application token.
        /// </summary>
        /// <param name="gamerTag">The gamer tag for the associated Xbox Live user account.</param>
        /// <param name="xboxAuthorizationToken">The Xbox Live Authorization Infomation for the gamer.</param>
        /// <param name="callback">Call back function for reporting progress.</param>
        public void GetApplicationTokenFromContentProvider(string gamerTag, XboxAuthorizationToken xboxAuthorizationToken, Action<AssociationResultsStatus> callback)
        {
            ISignedInGamer signedInGamer = this.SignedInGamerProvider.GetSignedInGamer(gamerTag);

            // A refused sign-in here is reported as a bad user name or password, because it runs
            // right after the link with those credentials.
            this.AuthenticationProvider.GetAppToken(signedInGamer, xboxAuthorizationToken.SamlToken, (serverReached, signInSuccess, token) =>
            {
                if (serverReached)
                {
                    if (signInSuccess)
                    {
                        // Started before Success is reported, but it is asynchronous, so the user
                        // may not be stored yet when the callback runs.
                        this.AuthenticateSignedInGamer(gamerTag);

                        callback.Invoke(AssociationResultsStatus.Success);
                    }
                    else
                    {
                        this.firstTimeAssociation = false;
                        callback.Invoke(AssociationResultsStatus.InvalidUserNamePassword);
                    }
                }
                else
                {
                    this.firstTimeAssociation = false;
                    callback.Invoke(AssociationResultsStatus.UnableToRetrieveApplicationToken);
                }
            });
        }

        /// <summary>
        /// Starts the service rigging up the event listeners for all change messages. Called by the runtime infrastructure
        /// after all services are registered.
        /// </summary>
        public void StartService()
        {
            Messenger.Default.Register<XboxLiveUserSignedOutMessage>(this, this.OnGamerSignedOut);
            Messenger.Default.Register<XboxLiveUserSignedInMessage>(this, this.OnGamerSignedIn);

            // Sent when usage settings are done, and also sent by this service itself once
            // settings load for a user already prompted.
            Messenger.Default.Register<UserInitializedMessage>(this, this.OnUserInitialized);

            Messenger.Default.Register<ApplicationStartupMessage>(this, this.OnApplicationStartupMessage);
        }

        /// <summary>
        /// Handler for the signed-in user successfully enables his usage flag.
        /// </summary>
        /// <param name="msg">message sent from UsageSettingViewModel class</param>
        public void OnUserInitialized(UserInitializedMessage msg)
        {
            // The second argument is always true, so this always follows the successful path:
            // under-age, deep link or landing page.
            this.RedirectToView(msg.AlwaysNavigate, true);
        }

        /// <summary>
        /// Handler for gamer signed in event.
        /// </summary>
        /// <param name="msg">The XboxLiveUserSignedInMessage.</param>
        public void OnGamerSignedIn(XboxLiveUserSignedInMessage msg)
        {
            // A null message is ignored and causes no navigation, unlike a null sign-out message.
            if (null != msg)
            {
                this.OnGamerSignedIn(msg.GamerTag);
            }
        }

        /// <summary>
        /// Handler for gamer signed in event.
        /// </summary>
        /// <param name="gamerTag">The gamer tag for the associated Xbox Live user account</param>
        private void OnGamerSignedIn(string gamerTag)
        {
            // The settings repository is fetched on the first sign-in, not at start-up, and
            // subscribed once, because the null check keeps the handler from being added twice.
            if (this.userSettingsDataRepository == null)
            {
                this.userSettingsDataRepository = IoC.Get<IUserSettingsDataRepository>();
                this.userSettingsDataRepository.UserSettingsAvailable += this.UserSettingsDataRepository_UserSettingsAvailable;
            }

            if (this.ServerSettings.IsAuthenticationEnabled)
            {
                this.AuthenticateSignedInGamer(gamerTag);
            }
            else
            {
                // With authentication off no token is asked for, and the player is routed straight
                // away.
                this.HandleSignedInGamerStatusChange();
            }
        }

        /// <summary>
        /// Handles application changes to the signed in gamer
        /// </summary>
        private void HandleSignedInGamerStatusChange()
        {
            if (this.ServerSettings.IsAuthenticationEnabled)
            {
                // Routing needs at least one signed-in gamer and Xbox Live access; otherwise the
                // player goes back to sign-in.
                if (this.SignedInGamerProvider.SignedInGamers.Count > 0 && this.SignedInGamerProvider.SignedInGamersHaveXboxLiveAccess())
                {
                    this.RedirectToView(true, true);
                }
                else
                {
                    Messenger.Default.Send(new NavigateToMessage(Pages.SignInPage));
                }
            }
            else
            {
                // When authenticate is disabled in server side, this is a hack solution, by manully adding authenticatedUser into the
                // authenticatedUserRepository and passing it to the UI to change the UI layer behavior
                this.AuthenticatedUserRepository.AddAuthenticatedUser(new AuthenticatedUser()
                {
                    XboxUserId = 0,
                        AppToken = "NO TOKEN"
                });
                // Passing false means the else path is taken, so the player goes to linking or
                // sign-in, never the landing page.
                this.RedirectToView(false, true);
            }
        }

        /// <summary>
        /// Handler for gamer signed out event.
        /// </summary>
        /// <param name="msg">The XboxLiveUserSignedOutMessage.</param>
        public void OnGamerSignedOut(XboxLiveUserSignedOutMessage msg)
        {
            if (null != msg)
            {
                // The remembered user is cleared so that the next redirect for a different user
                // always navigates.
                if (this.LastRedirectedUser != null && this.LastRedirectedUser.GamerTag == msg.GamerTag)
                {
                    this.LastRedirectedUser = null;
                }

                this.AuthenticatedUserRepository.RemoveAuthenticatedUser(msg.GamerTag);
            }

            // This runs even for a null message, so the player is still routed again.
            this.HandleSignedInGamerStatusChange();
        }

        /// <summary>
        /// Reload event of user's settings data.
        /// </summary>
        /// <param name="sender">The user setting repository that invoke this event.</param>
        /// <param name="e">The event data with the gamer whose settings are available.</param>
        private void UserSettingsDataRepository_UserSettingsAvailable(object sender, UserSettingsAvailableEventArgs e)
        {
            // Only the application owner's settings cause navigation; settings loaded for other
            // gamers are ignored.
            if ((e.Gamer != null)
                && (e.Gamer.Gamertag == this.SignedInGamerProvider.ApplicationOwnerUser.Gamertag))
            {
                // Just associated - skip Under Age check, do not attempt to play DeepLink or navigate to VodLandingPage
                if (this.firstTimeAssociation)
                {
                    Messenger.Default.Send(new NavigateToMessage(Pages.AssociateSucceededPage));
                    // Cleared after navigating so a later settings reload follows the normal
                    // usage-settings path.
                    this.firstTimeAssociation = false;
                }
                else if (this.userSettingsDataRepository.PromptedUserForUsageData)
                {
                    // A user who was already prompted skips the settings page; this message calls
                    // RedirectToView through OnUserInitialized.
                    Messenger.Default.Send(new UserInitializedMessage(false));
                }
                else
                {
                    Messenger.Default.Send(new NavigateToMessage(Pages.UsageSettingPage));
                }
            }
        }

        /// <summary>
        /// Redirects to view.
        /// </summary>
        /// <param name="alwaysNavigate">if set to <c>true</c> [always navigate].</param>
        /// <param name="success">if set to <c>true</c> [success].</param>
        public void RedirectToView(bool alwaysNavigate, bool success)
        {
            // Check to see if the last redirected user is different then the current authenticated user. If so we always navigate.
            if (this.LastRedirectedUser == null || this.LastRedirectedUser != this.AuthenticatedUserRepository.AuthenticatedUser)
            {
                this.LastRedirectedUser = this.AuthenticatedUserRepository.AuthenticatedUser;
                alwaysNavigate = true;
            }

            // we only want to change the current view if one of these is true or forced to navigate
            if (alwaysNavigate)
            {
                if (success)
                {
                    // The under-age check runs first, so an under-age gamer never reaches a deep
                    // link or the landing page.
                    bool hasUnderAgeGamers = this.SignedInGamerProvider.HasUnderAgeGamers();

                    if (hasUnderAgeGamers)
                    {
                        Messenger.Default.Send(new NavigateToMessage(Pages.UnderAgePage));
                    }
                    else if (this.firstTimeAssociation)
                    {
                        // not a VOD LandingPage launch, just associated, do not do a VOD landingpage navigate
                    }
                    else
                    {
                        // Do DeepLink steps (which will navigate to VOD landing page eventually.
                        this.LaunchService = IoC.Get<IDeepLinkLaunchService>();
                        if (this.LaunchService.IsApplicationLaunchedDeepLinked)
                        {
                            this.LaunchService.LaunchDeepLink();
                        }
                        else
                        {
                            Messenger.Default.Send(new NavigateToMessage(Pages.VodLandingPage));
                        }
                    }
                }
                else
                {
                    // maybe this is not the first time, we just association
                    if (this.SignedInGamerProvider.SignedInGamersHaveXboxLiveAccess())
                    {
                        Messenger.Default.Send(new NavigateToMessage(Pages.AssociateUserPage));
                    }
                    else
                    {
                        Messenger.Default.Send(new NavigateToMessage(Pages.SignInPage));
                    }
                }
            }
        }

        /// <summary>
        /// Stops the service removing the event listeners for all change messages. Called by the runtime infrastructure
        /// before the services are about to be shut down.
        /// </summary>
        public void StopService()
        {
            Messenger.Default.Unregister<XboxLiveUserSignedOutMessage>(this, this.OnGamerSignedOut);
            Messenger.Default.Unregister<XboxLiveUserSignedInMessage>(this, this.OnGamerSignedIn);

            Messenger.Default.Unregister<UserInitializedMessage>(this, this.OnUserInitialized);

            Messenger.Default.Unregister<ApplicationStartupMessage>(this, this.OnApplicationStartupMessage);

            // Cleared too, so the next sign-in after a restart subscribes again.
            if (this.userSettingsDataRepository != null)
            {
                this.userSettingsDataRepository.UserSettingsAvailable -= this.UserSettingsDataRepository_UserSettingsAvailable;
                this.userSettingsDataRepository = null;
            }
        }

        /// <summary>
        /// Handler for application engagement count
        /// </summary>
        /// <param name="msg">The Application engagement count.</param>
        private void OnApplicationStartupMessage(ApplicationStartupMessage msg)
        {
            // The engaged user index is stored before any sign-in handling, so repository lookups
            // during authentication can use it.
            this.AuthenticatedUserRepository.EngagedUserIndex = msg.EngagedUserIndex;

            // Gamers signed in before start-up send no sign-in message, so each one is
            // authenticated here.
            foreach (var signedInGamer in this.SignedInGamerProvider.SignedInGamers)
            {
                this.OnGamerSignedIn(signedInGamer.Gamertag);
            }
        }
    }
}
