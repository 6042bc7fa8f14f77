/*
 * Tests the app services without a UI: the authenticated-user repository, the network request
 * maker against a loopback HTTP server, the signed-in gamers provider, locale and voice support,
 * global and per-view voice commands, and Kinect status relaying. Services are wired through IoC
 * and talk through Messenger messages, which the tests read back with SentOf. XmlServer answers on
 * its own thread while the tests wait with Dispatch, so requests, PUT bodies and callbacks are
 * checked only after a Dispatch wait returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common.Exceptions;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Common.Serialization;
using Microsoft.Xbox.Samples.Video.Services;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.Legend;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.Navigation;
using Microsoft.Xbox.Samples.Video.Services.Network;
using Microsoft.Xbox.Samples.Video.Services.Presence;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;
using Microsoft.Xbox.Samples.Video.Services.VuiApp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A loopback server for the network request maker: "/preferences" answers an XML document,
    /// "/fails" fails until it is set to answer, and a PUT is kept.
    /// </summary>
    public class XmlServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Each entry is the method, the raw URL and the Authorization header, joined by spaces;
        /// Serve appends to the list under a lock on it.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// A test sets this on its own thread and the Serve thread reads it; while it is false,
        /// /fails answers 503.
        /// </summary>
        public volatile bool FailingPathAnswers;
        /// <summary>
        /// Holds the body of the last PUT, read to the end as text.
        /// </summary>
        public string Put;

        public XmlServer()
        {
            // FreePort picks a loopback port that no one holds at that moment, so repeated servers
            // do not collide.
            BaseUrl = "http://127.0.0.1:" + ValrariaRuleTests.FreePort();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // The thread is a background thread, so a server left open cannot keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; once Dispose closes the listener, this
                    // throws and the thread exits.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                lock (Requests)
                {
                    // The raw URL keeps the escaped query, so a test can assert on %20 exactly as
                    // it was sent.
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.RawUrl + " " + context.Request.Headers["Authorization"]);
                }
                // Every answer starts as a serialized Preferences document, which typed fetches
                // deserialize back into an object.
                string body = XmlSerialization.Serialize(new Preferences() { Name = "Ada", Numbers = new List<int>() { 7 } });
                if (context.Request.HttpMethod == "PUT")
                {
                    // A PUT's body is kept, and the PUT is answered with a plain text
                    // acknowledgement instead of XML.
                    Put = new StreamReader(context.Request.InputStream).ReadToEnd();
                    body = "stored";
                }
                else if (path == "/fails" && !FailingPathAnswers)
                {
                    // The 503 reply still carries the XML body, so only the status code marks the
                    // failure.
                    context.Response.StatusCode = 503;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response is what sends it; until then the client waits for the rest
                // of the reply.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// A settable navigation item, so tests can send NavigatedMessage with any legend type and back
    /// action.
    /// </summary>
    public class TestNavigationItem : IRefAppNavigationItem
    {
        public BackAction BackActionValue { get; set; }

        public NavigationItemType LegendType { get; set; }
    }

    public class ServicesTests : ConsoleTestBase
    {
        private static AuthenticatedUser User(long xuid, string gamertag, int playerIndex)
        {
            // AppToken is token- followed by the xuid, which is how the request test recognises
            // user 5's Authorization header.
            return new AuthenticatedUser() { XboxUserId = xuid, GamerTag = gamertag, PlayerIndex = playerIndex, AppToken = "token-" + xuid };
        }

        [Fact]
        public void TheAuthenticatedUserIsTheEngagedThenTheRememberedThenTheOwner()
        {
            AuthenticatedUserRepository repository = new AuthenticatedUserRepository();
            Assert.Null(repository.AuthenticatedUser);
            repository.AddAuthenticatedUser(User(1, "One", 0));
            repository.AddAuthenticatedUser(User(2, "Two", 1));
            repository.AddAuthenticatedUser(User(2, "Again", 1));
            // Adding xuid 2 a second time sends no second UserAuthenticatedMessage, so each xuid
            // is announced only once.
            Assert.Equal(new long[] { 1, 2 }, SentOf<UserAuthenticatedMessage>().Select(message => message.XboxLiveId));

            // With no engaged index set, the first user added is the authenticated one; setting
            // the engaged index to 1 picks the user on player index 1.
            Assert.Equal(1, repository.AuthenticatedUser.XboxUserId);
            repository.EngagedUserIndex = 1;
            Assert.Equal(2, repository.AuthenticatedUser.XboxUserId);

            repository.RemoveAuthenticatedUser("Two");
            // Removing the engaged user resets EngagedUserIndex to 254, and the authenticated user
            // falls back to the one that remains.
            Assert.Equal(254, repository.EngagedUserIndex);
            Assert.Equal(1, repository.AuthenticatedUser.XboxUserId);
            repository.RemoveAuthenticatedUser(1);
            Assert.Null(repository.AuthenticatedUser);
            // With nobody left, the user reads as null and the xuid reads as 0.
            Assert.Equal(0, repository.CurrentlyAuthenticatedUserXuid);
        }

        private INetworkWebRequestMaker StartRequestMaker(out IAuthenticatedUserRepository repository)
        {
            // Both are registered as singletons, so each IoC.Get returns one shared instance;
            // adding a user to the returned repository is what lets held requests go out in the
            // tests below.
            IoC.RegisterAsSingleton<IAuthenticatedUserRepository, AuthenticatedUserRepository>();
            IoC.RegisterAsSingleton<INetworkWebRequestMaker, NetworkWebRequestMaker>();
            INetworkWebRequestMaker maker = IoC.Get<INetworkWebRequestMaker>();
            ((IAppService)maker).StartService();
            repository = IoC.Get<IAuthenticatedUserRepository>();
            return maker;
        }

        [Fact]
        public void RequestsWaitForAnAuthenticatedUserAndCarryItsToken()
        {
            using (XmlServer server = new XmlServer())
            {
                IAuthenticatedUserRepository repository;
                INetworkWebRequestMaker maker = StartRequestMaker(out repository);
                object result = null;
                maker.FetchUrl(new Uri(server.BaseUrl + "/preferences?name=Ada%20Lovelace"), typeof(Preferences), (content, fetched) => result = fetched);
                // After a pause with no authenticated user, the server must still have seen
                // nothing, which shows the fetch is being held back.
                Dispatch.For(0.3);
                Assert.Empty(server.Requests);

                // Authenticating user 5 releases the held fetch, which then goes out carrying that
                // user's token in the Authorization header.
                repository.AddAuthenticatedUser(User(5, "Five", 0));
                Dispatch.Until(() => result != null, 10);
                // Passing typeof(Preferences) makes the callback receive the deserialized object
                // rather than text.
                Assert.Equal("Ada", ((Preferences)result).Name);
                Assert.Equal("GET /preferences?name=Ada%20Lovelace token-5", server.Requests.Single());

                bool? stored = null;
                maker.PutContentToUrl("watched", new Uri(server.BaseUrl + "/history"), (success, text) => stored = success);
                Dispatch.Until(() => stored != null, 10);
                Assert.True(stored);
                Assert.Equal("watched", server.Put);

                stored = null;
                // A fresh free port has no listener, so the PUT fails and the callback reports
                // false instead of throwing.
                maker.PutContentToUrl("watched", new Uri("http://127.0.0.1:" + ValrariaRuleTests.FreePort() + "/history"), (success, text) => stored = success);
                Dispatch.Until(() => stored != null, 10);
                Assert.False(stored);
            }
        }

        [Fact]
        public void AFailedRequestGoesToTheErrorPageWhoseRetryReplaysIt()
        {
            using (XmlServer server = new XmlServer())
            {
                IAuthenticatedUserRepository repository;
                INetworkWebRequestMaker maker = StartRequestMaker(out repository);
                Exception failure = null;
                // Because a failure callback is supplied, the 503 reaches it as a WebException;
                // the user is added after the call, so the request is held until then.
                maker.FetchUrlWithFailure(new Uri(server.BaseUrl + "/fails"), null, (content, fetched) => { }, error => failure = error);
                repository.AddAuthenticatedUser(User(5, "Five", 0));
                Dispatch.Until(() => failure != null, 10);
                Assert.IsType<WebException>(failure);

                string content = null;
                // Plain FetchUrl has no failure callback, so its failure becomes a
                // NavigateToErrorMessage instead.
                maker.FetchUrl(new Uri(server.BaseUrl + "/fails"), null, (text, fetched) => content = text);
                Dispatch.Until(() => SentOf<NavigateToErrorMessage>().Any(), 10);
                ErrorData error = SentOf<NavigateToErrorMessage>().Single().Data;
                Assert.Equal(ErrorOptions.Retry, error.ErrorOptionsProvided);
                Assert.Equal("Server error", error.Title);
                Assert.Equal("Valraria can't be reached right now. Please try again later.", error.Message);

                server.FailingPathAnswers = true;
                // Once /fails answers, ActionOnRetry sends the same request again, and the
                // original content callback gets the XML as text because no type was given.
                error.ActionOnRetry();
                Dispatch.Until(() => content != null, 10);
                Assert.Contains("<Name>Ada</Name>", content);
            }
        }

        private SignedInGamersProvider StartGamers(out AuthenticatedUserRepository repository)
        {
            repository = new AuthenticatedUserRepository();
            // The repository is registered as an instance before the provider starts, and the test
            // later authenticates users on this same object.
            IoC.Register<IAuthenticatedUserRepository>(repository);
            SignedInGamersProvider provider = new SignedInGamersProvider();
            IoC.Register<ISignedInGamersProvider>(provider);
            provider.StartService();
            return provider;
        }

        [Fact]
        public void TheOwnerIsTheAuthenticatedGamerElseTheFirstOnLive()
        {
            AuthenticatedUserRepository repository;
            SignedInGamersProvider provider = StartGamers(out repository);
            // No one is signed in yet, so there is no owner.
            Assert.Null(provider.ApplicationOwnerUser);

            SignedInGamer local = new SignedInGamer("Local", 11, PlayerIndex.One) { IsSignedInToLive = false };
            SignedInGamer first = new SignedInGamer("First", 12, PlayerIndex.Two);
            SignedInGamer second = new SignedInGamer("Second", 13, PlayerIndex.Three);
            first.Privileges.AllowPurchaseContent = false;
            second.Privileges.AllowUnsafeProgramming = false;
            SignedInGamer.SignIn(local);
            SignedInGamer.SignIn(first);
            SignedInGamer.SignIn(second);

            // Local is not on Live and is skipped, so the first Live gamer in sign-in order owns
            // the app.
            Assert.Equal("First", provider.ApplicationOwnerUser.Gamertag);
            repository.AddAuthenticatedUser(User(13, "Second", 2));
            // An authenticated user that matches a signed-in gamer takes ownership over sign-in
            // order.
            Assert.Equal("Second", provider.ApplicationOwnerUser.Gamertag);
            // The owner comes first, and the other gamers keep their sign-in order.
            Assert.Equal(new[] { "Second", "Local", "First" }, provider.SignedInGamersAppOwnerFirst.Select(gamer => gamer.Gamertag));
            // This stays true even though First is barred from purchasing.
            Assert.True(provider.SignedInGamersHavePurchasingEnabled());
            Assert.False(provider.SignedInGamersHavePremiumVideoAccess());
            first.Privileges.AllowPremiumVideo = true;
            // Privileges are read from the gamers at call time, so granting premium video to First
            // alone flips the answer.
            Assert.True(provider.SignedInGamersHavePremiumVideoAccess());
            // Second, the owner, has unsafe programming turned off.
            Assert.False(provider.AllowUnsafeProgramming());
            // The XNA PlayerIndex enum is zero-based, so PlayerIndex.Three reads as 2.
            Assert.Equal(2, provider.GetSignedInGamer("Second").PlayerIndex);
            Assert.Contains("Second", SentOf<XboxLiveUserSignedInMessage>().Select(message => message.GamerTag));

            Assert.False(provider.HasUnderAgeGamers());
            local.AgeGroup = AgeGroup.Child;
            // Age group is also read at call time, and one child among the gamers is enough to
            // make this true.
            Assert.True(provider.HasUnderAgeGamers());

            SignedInGamer.SignOut(second);
            Assert.Contains("Second", SentOf<XboxLiveUserSignedOutMessage>().Select(message => message.GamerTag));
            // Signing out sends XboxLiveUserSignedOutMessage and removes the gamer from lookups.
            Assert.Null(provider.GetSignedInGamer("Second"));
        }

        [Fact]
        public void TheOwnersLiveLocaleSetsTheAppLanguageAndVoiceSupport()
        {
            AuthenticatedUserRepository repository;
            SignedInGamersProvider provider = StartGamers(out repository);
            try
            {
                SignedInGamer.SignIn(new SignedInGamer("Pierre", 21, PlayerIndex.One) { LiveLocale = "fr-FR" });
                // An owner with the fr-FR locale is flagged unsupported, turns voice off, and
                // leaves the controls culture at en-US.
                Assert.True(Microsoft.Xbox.Samples.Video.Common.Resources.Localization.UnsupportedUserLanguage);
                Assert.False(GlobalVuiAppService.VuiIsSupported);
                Assert.Equal("en-US", Microsoft.Xbox.Controls.Localization.Culture.Name);

                SignedInGamer.SignOut(SignedInGamer.SignedInGamers.Single());
                // Signing the first gamer out before signing in an en-US gamer leaves the new
                // gamer as the only one, and that locale is supported.
                SignedInGamer.SignIn(new SignedInGamer("Ada", 22, PlayerIndex.One) { LiveLocale = "en-US" });
                Assert.False(Microsoft.Xbox.Samples.Video.Common.Resources.Localization.UnsupportedUserLanguage);
                Assert.True(GlobalVuiAppService.VuiIsSupported);
                Assert.Equal("en-US", Microsoft.Xbox.Controls.Localization.Culture.Name);
            }
            finally
            {
                // Localization is static state, so it is reset for later tests whether or not the
                // asserts passed.
                Microsoft.Xbox.Samples.Video.Common.Resources.Localization.InitializeCultureInfo("en-us");
            }
        }

        [Fact]
        public void GlobalVoiceCommandsFollowThePageType()
        {
            GlobalVuiAppService vui = new GlobalVuiAppService();
            vui.StartService();
            // The Home and Search commands are expected only after the app frame has loaded.
            Messenger.Default.Send(new XboxApplicationFrameLoadedMessage());
            Assert.True(vui.HomeCommand != null && vui.SearchCommand != null);

            Messenger.Default.Send(new NavigatedMessage(new TestNavigationItem() { LegendType = NavigationItemType.Home }));
            // On the home page, GoBack is the only primary command, and Home is left off the
            // secondary list.
            Assert.Equal(new[] { VuiCommands.GoBack }, VuiBar.Current.PrimaryCommands);
            Assert.Equal(new[] { vui.SearchCommand }, VuiBar.Current.SecondaryCommands);

            Messenger.Default.Send(new NavigatedMessage(new TestNavigationItem() { LegendType = NavigationItemType.Default }));
            // Other page types get both Home and Search.
            Assert.Equal(new[] { vui.HomeCommand, vui.SearchCommand }, VuiBar.Current.SecondaryCommands);

            VuiBar.Current.StartRecognition();
            Assert.True(VuiBar.Current.Recognize("search"));
            // Recognizing search and then home sends NavigateToMessage for the search page and
            // then the landing page.
            Assert.Equal(Pages.SearchPage, SentOf<NavigateToMessage>().Single().PageSourceUri);
            Assert.True(VuiBar.Current.Recognize("home"));
            Assert.Equal(Pages.VodLandingPage, SentOf<NavigateToMessage>().Last().PageSourceUri);

            Messenger.Default.Send(new NavigatedMessage(new TestNavigationItem() { LegendType = NavigationItemType.ModalDialog, BackActionValue = BackAction.BackActionNotAllowed }));
            // A modal dialog that forbids going back clears both lists.
            Assert.Empty(VuiBar.Current.PrimaryCommands);
            Assert.Empty(VuiBar.Current.SecondaryCommands);
            Exception refused = Assert.ThrowsAny<Exception>(() => Messenger.Default.Send(new NavigatedMessage(null)));
            // A navigation message without an item is refused, and the exception that reaches the
            // sender wraps an InvalidOperationException.
            Assert.IsType<InvalidOperationException>(refused.InnerException);
            vui.StopService();
        }

        [Fact]
        public void AViewsOwnVoiceCommandsAreAddedAndRemoved()
        {
            int played = 0;
            VuiViewService view = new VuiViewService();
            VuiBar.Current.StartRecognition();
            view.AddAllCustomVuiCommands(new List<KeyValuePair<string, ICommand>>()
            {
                new KeyValuePair<string, ICommand>("play", new RelayCommand(() => played++)),
                new KeyValuePair<string, ICommand>("pause", new RelayCommand(() => { }))
            });
            // Adding the view's commands leaves recognition running, but the commands are not on
            // the bar yet, so play is not recognized.
            Assert.True(VuiBar.Current.IsRecognitionStarted);
            Assert.False(VuiBar.Current.Recognize("play"));

            // Index 0 goes to the primary list and index 1 to the secondary list; index 5 lies
            // beyond the two commands and is ignored.
            view.AddCustomVuiBarCommandAt(0, true);
            view.AddCustomVuiBarCommandAt(1, false);
            view.AddCustomVuiBarCommandAt(5, false);
            Assert.True(VuiBar.Current.Recognize("play"));
            Assert.Equal(1, played);
            Assert.Equal("pause", VuiBar.Current.SecondaryCommands.Single().SemanticValue);

            // Removal empties both lists without stopping recognition.
            view.RemoveAllCustomVuiCommands();
            Assert.Empty(VuiBar.Current.PrimaryCommands);
            Assert.Empty(VuiBar.Current.SecondaryCommands);
            Assert.True(VuiBar.Current.IsRecognitionStarted);
        }

        [Fact]
        public void KinectStatusChangesAreRelayed()
        {
            List<KinectDeviceStatusChangedMessage> relayed = new List<KinectDeviceStatusChangedMessage>();
            Messenger.Default.Register<KinectDeviceStatusChangedMessage>(this, relayed.Add);
            KinectService kinect = new KinectService();
            kinect.StartService();
            Kinect.DeviceStatus = KinectDeviceStatus.Ready;
            Assert.True(kinect.IsKinectReady);
            // One status change while the service is started gives one relayed message and a ready
            // Kinect.
            Assert.Single(relayed);
            kinect.StopService();
            Kinect.DeviceStatus = KinectDeviceStatus.NotConnected;
            Assert.False(kinect.IsKinectReady);
            // After StopService, the change to NotConnected is not relayed, and IsKinectReady
            // reads false.
            Assert.Single(relayed);
        }
    }
}
