using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ensemble.Xbox.Support;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Common.Exceptions;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Models;
using Microsoft.Xbox.Samples.Video.Services;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.DeepLinking;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.Presence;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;
using Microsoft.Xbox.Samples.Video.Services.XboxAuthorization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Valraria.Server;
using ValrariaXbox;
using ValrariaXbox.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the app's services as App does, on the SDK stand-ins and against the Valraria server
    /// stand-in, with its user settings in a file of the test's own.
    /// </summary>
    public abstract class AppTestBase : ConsoleTestBase
    {
        protected ValrariaServer.ValrariaServer Server;
        protected AppServices Services;
        /// <summary>
        /// A GUID in the name gives each test instance its own settings file, so no test reads
        /// settings saved by another; Dispose deletes it.
        /// </summary>
        protected readonly string SettingsFile = Path.Combine(Path.GetTempPath(), "ValrariaXbox-" + Guid.NewGuid().ToString("N") + ".xml");
        /// <summary>
        /// xUnit builds a new test instance for every test, so these gamers are new each time, and
        /// a change such as AgeGroup = Child stays in the one test that makes it. The tests expect
        /// Ada to be linked on the server (app token "/users/101") and Guest to be unlinked.
        /// </summary>
        protected readonly SignedInGamer Ada = new SignedInGamer("Ada", 2533274800000001, PlayerIndex.One);
        protected readonly SignedInGamer Guest = new SignedInGamer("Guest", 2533274800000002, PlayerIndex.Two);

        protected AppTestBase()
        {
            // Each test gets its own server; the unreachable-server test disposes it and starts a
            // new one on the same port.
            Server = ValrariaTestBase.StartServer();
        }

        protected void StartApp(IDictionary<string, string> initializationParameters = null)
        {
            Services = new AppServices();
            Services.Register();
            ((UserSettingsDataRepository)IoC.Get<IUserSettingsDataRepository>()).FilePath = SettingsFile;
            Services.Start();
            // Null becomes an empty dictionary, which is a normal launch with no deep link.
            Services.SendStartup(initializationParameters ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// Stops the app and clears what it registered, as when the console closes it.
        /// </summary>
        protected void StopApp()
        {
            Services.Stop();
            // Clearing the container and then declaring it ready again means that Get calls in the
            // next run don't wait for an init thread (see
            // IoCMakesOtherThreadsWaitUntilStartUpIsReady).
            IoC.Clear();
            IoC.DeclareReady();
            // Reset drops every registration, including this class's capture. Sent is emptied and
            // the capture is registered again, so AskedPages after the next StartApp holds only
            // that run's pages.
            Messenger.Reset();
            Sent.Clear();
            Messenger.Default.Register<MessageBase>(this, true, message => Sent.Add(message));
        }

        protected List<Uri> AskedPages
        {
            // Pages come in the order their NavigateToMessages were sent, which is why tests
            // compare whole sequences or use First and Last.
            get { return SentOf<NavigateToMessage>().Select(message => message.PageSourceUri).ToList(); }
        }

        protected IAuthenticatedUser AuthenticatedUser
        {
            get { return IoC.Get<IAuthenticatedUserRepository>().AuthenticatedUser; }
        }

        public override void Dispose()
        {
            // Services is null when a test never called StartApp.
            if (Services != null)
            {
                Services.Stop();
            }
            Server.Dispose();
            File.Delete(SettingsFile);
            base.Dispose();
        }
    }

    public class AppStartTests : AppTestBase
    {
        [Fact]
        public void ALinkedGamerIsAuthenticatedAndAskedForUsageSettingsOnlyOnTheFirstRun()
        {
            SignedInGamer.SignIn(Ada);
            StartApp();
            // On the first run a linked gamer is asked for the landing page and then the usage
            // settings page.
            Dispatch.Until(() => AskedPages.Contains(Pages.UsageSettingPage));
            Assert.Equal(new[] { Pages.VodLandingPage, Pages.UsageSettingPage }, AskedPages);
            Assert.Equal("Ada", AuthenticatedUser.GamerTag);
            Assert.Equal("/users/101", AuthenticatedUser.AppToken);
            Assert.Equal(2533274800000001, AuthenticatedUser.XboxUserId);

            // the usage settings page records the choice
            IUserSettingsDataRepository settings = IoC.Get<IUserSettingsDataRepository>();
            // Marking the user as prompted should keep the usage page from being asked on the next
            // run. The caption language is set to check that it was saved to SettingsFile.
            settings.PromptedUserForUsageData = true;
            settings.ClosedCaptionLanguage = "fra";
            StopApp();

            StartApp();
            // The second run asks for no usage page, so the test waits for UserInitializedMessage
            // instead.
            Dispatch.Until(() => SentOf<UserInitializedMessage>().Any());
            Assert.Equal(new[] { Pages.VodLandingPage }, AskedPages);
            Assert.Equal("fra", IoC.Get<IUserSettingsDataRepository>().ClosedCaptionLanguage);
        }

        [Fact]
        public void AGamerSigningInLaterShowsBrowsingAndLeavesTheAuthenticatedUsersSettings()
        {
            SignedInGamer.SignIn(Ada);
            StartApp();
            Dispatch.Until(() => AskedPages.Contains(Pages.UsageSettingPage));
            IUserSettingsDataRepository settings = IoC.Get<IUserSettingsDataRepository>();
            settings.ClosedCaptionLanguage = "fra";

            SignedInGamer bo = new SignedInGamer("Bo", 2533274800000003, PlayerIndex.Two);
            SignedInGamer.SignIn(bo);
            // Presence is checked right after SignIn, with no dispatching, so the app sets it
            // while handling the SignedIn event.
            Assert.Equal(PresenceService.PresenceModeString, bo.Presence.PresenceModeString);
            Assert.Equal("Browsing videos", bo.Presence.Properties[PresenceService.PresenceStatus]);
            Dispatch.Until(() => SentOf<UserAuthenticatedMessage>().Any(message => message.GamerTag == "Bo"));
            // This extra wait gives any late change of user a chance to show; Bo being
            // authenticated must not replace Ada or her settings.
            Dispatch.For(0.3);
            Assert.Equal("Ada", AuthenticatedUser.GamerTag);
            Assert.Equal("fra", settings.ClosedCaptionLanguage);
        }

        [Fact]
        public void AnUnlinkedGamerGoesToTheLandingPageUnauthenticated()
        {
            SignedInGamer.SignIn(Guest);
            StartApp();
            Dispatch.Until(() => AskedPages.Any());
            // The wait after the first page makes sure that no further page follows for an
            // unlinked gamer.
            Dispatch.For(0.3);
            Assert.Equal(new[] { Pages.VodLandingPage }, AskedPages);
            Assert.Null(AuthenticatedUser);
        }

        [Fact]
        public void AnUnreachableServerAsksForTheErrorPageWhoseRetryAuthenticates()
        {
            // The port is kept so that the restarted server answers at the URL the app already
            // uses.
            int port = new Uri(Server.BaseUrl).Port;
            Server.Dispose();
            SignedInGamer.SignIn(Ada);
            StartApp();
            Dispatch.Until(() => SentOf<NavigateToErrorMessage>().Any());
            ErrorData error = SentOf<NavigateToErrorMessage>().Single().Data;
            Assert.Equal(ErrorOptions.Retry, error.ErrorOptionsProvided);
            Assert.Equal(Microsoft.Xbox.Samples.Video.Common.Resources.Localization.GetByLocalizationKey("ErrorPromptUnableToRetrieveApplicationToken"), error.Message);
            Assert.Null(AuthenticatedUser);

            Server = ValrariaTestBase.StartServer(port);
            // The error data carries the retry action; running it after the server is back
            // authenticates Ada and reaches the landing page.
            error.ActionOnRetry();
            Dispatch.Until(() => AskedPages.Contains(Pages.VodLandingPage));
            Assert.Equal("Ada", AuthenticatedUser.GamerTag);
        }

        [Fact]
        public void AnUnderAgeGamerIsStoppedAtTheUnderAgePage()
        {
            Ada.AgeGroup = AgeGroup.Child;
            SignedInGamer.SignIn(Ada);
            StartApp();
            Dispatch.Until(() => AskedPages.Any());
            Assert.Equal(Pages.UnderAgePage, AskedPages.First());
            Assert.DoesNotContain(Pages.VodLandingPage, AskedPages);
        }

        [Fact]
        public void ADeepLinkedLaunchOpensThePlayerUntilTheLinkIsCancelled()
        {
            SignedInGamer.SignIn(Ada);
            StartApp(new Dictionary<string, string>() { { DeepLinkLaunchService.VideoParameter, "/videos/1003" } });
            Dispatch.Until(() => AskedPages.Any());
            NavigateToMessage player = SentOf<NavigateToMessage>().First();
            Assert.Equal(Pages.PlayerPage, player.PageSourceUri);
            Assert.Equal("/videos/1003", player.Data);

            IDeepLinkLaunchService deepLink = IoC.Get<IDeepLinkLaunchService>();
            // The cancel message clears the deep link, so a later LaunchDeepLink has nothing to
            // open and returns false.
            Messenger.Default.Send(new DeepLinkCanceledMessage());
            Assert.False(deepLink.IsApplicationLaunchedDeepLinked);
            Assert.False(deepLink.LaunchDeepLink());
        }

        [Fact]
        public void SigningOutSendsThePlayerToSignIn()
        {
            SignedInGamer.SignIn(Ada);
            StartApp();
            Dispatch.Until(() => AuthenticatedUser != null && AskedPages.Any());
            SignedInGamer.SignOut(Ada);
            // These asserts come right after SignOut with no dispatching, so sign-out is handled
            // during the SignedOut event.
            Assert.Null(AuthenticatedUser);
            Assert.Equal(Pages.SignInPage, AskedPages.Last());
        }

        [Fact]
        public void RegistrationSharesOneInstancePerServiceAndSkipsPerUseClasses()
        {
            // No gamer is signed in: the test only looks at what registration put in the
            // container.
            StartApp();
            // The interface and the concrete provider resolve to one shared instance.
            Assert.Same(IoC.Get<IAuthenticationProvider>(), IoC.Get<ValrariaAuthenticationProvider>());
            Assert.Same(Messenger.Default, IoC.Get<IMessenger>());
            Assert.False(IoC.IsRegistered(typeof(ISignedInGamer)));
            Assert.False(IoC.IsRegistered(typeof(IBroadcastPresenceAction)));
        }
    }

    public class AppAccountTests : AppTestBase
    {
        /// <summary>
        /// Linking answers through a callback. The status is nullable so that "no answer yet"
        /// differs from every result, and the loop pumps until the callback has set it.
        /// </summary>
        private AssociationResultsStatus? Associate(string email, string password)
        {
            AssociationResultsStatus? status = null;
            IoC.Get<IAuthenticationService>().AssociateActiveUser(email, password, result => status = result);
            Dispatch.Until(() => status != null);
            return status;
        }

        [Fact]
        public void LinkingAnAccountAuthenticatesTheGamer()
        {
            SignedInGamer.SignIn(Guest);
            StartApp();
            Dispatch.Until(() => AskedPages.Any());

            // A wrong password and, further down, a stopped server both give
            // UnableToRetrieveApplicationToken.
            Assert.Equal(AssociationResultsStatus.UnableToRetrieveApplicationToken, Associate("bo@example.com", "wrong"));
            Assert.Null(AuthenticatedUser);

            Assert.Equal(AssociationResultsStatus.Success, Associate("bo@example.com", "reyes-102"));
            Dispatch.Until(() => AskedPages.Contains(Pages.AssociateSucceededPage));
            Assert.Equal("Guest", AuthenticatedUser.GamerTag);
            Assert.Equal("/users/102", AuthenticatedUser.AppToken);

            Server.Dispose();
            Assert.Equal(AssociationResultsStatus.UnableToRetrieveApplicationToken, Associate("bo@example.com", "reyes-102"));
        }

        [Fact]
        public void PlaybackPresenceAsksToShareAndGivesItsNoticeOnce()
        {
            SignedInGamer.SignIn(Ada);
            StartApp();
            Dispatch.Until(() => AskedPages.Contains(Pages.UsageSettingPage));
            IPresenceService presence = IoC.Get<IPresenceService>();

            presence.BroadcastVideoPresence(new EpisodeModel() { Title = "Pilot", SeriesName = "Ocean Life" });
            Dispatch.Until(() => VideoSharing.PendingGamer != null);
            Assert.Same(Ada, VideoSharing.PendingGamer);
            // Once sharing is enabled the app shows a notice box with the gamer's tag. Presence is
            // set only after the box is closed.
            VideoSharing.Complete(true);
            Dispatch.Until(() => MessageBox.Open != null);
            Assert.Equal("Sharing what you watch", MessageBox.Open.Title);
            Assert.StartsWith("Ada, ", MessageBox.Open.Text);
            MessageBox.Open.Close(false);
            Dispatch.Until(() => Ada.Presence.Properties.ContainsKey(PresenceService.PresenceStatus));
            Assert.Equal("Watching Ocean Life", Ada.Presence.Properties[PresenceService.PresenceStatus]);
            // The notice is recorded per gamer tag, which is why the second broadcast shows no
            // box.
            Assert.True(IoC.Get<IUserSettingsDataRepository>().GetNotifiedPresenceSharingForGamer("Ada"));

            // An episode gives "Watching Ocean Life" from its series name; this MediaContentModel,
            // with sharing declined, gives "Watching a video".
            presence.BroadcastVideoPresence(new MediaContentModel() { Title = "Forest Walk" });
            Dispatch.Until(() => VideoSharing.PendingGamer != null);
            VideoSharing.Complete(false);
            Dispatch.Until(() => (string)Ada.Presence.Properties[PresenceService.PresenceStatus] == "Watching a video");
            Assert.Null(MessageBox.Open);
            Assert.Equal(PresenceService.PresenceModeString, Ada.Presence.PresenceModeString);
        }
    }
}
