/*
 * Runs ValrariaAPI end to end against a local test server loaded from data.json: console and email
 * sign-in, collections, the catalogue, paging, search, video detail, and likes, follows, reports
 * and ad timing. Every test class derives from ValrariaTestBase, which starts a fresh server for
 * each test, points the API at it, clears any earlier token and captures error traces. The Wait
 * helpers turn the API's callback calls into blocking calls through Dispatch.Wait, so each result
 * is checked in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using Ensemble.Xbox.Support;
using Newtonsoft.Json.Linq;
using Valraria.Model;
using Valraria.Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs ValrariaAPI against the server stand-in, started on a free loopback port for each test.
    /// </summary>
    public abstract class ValrariaTestBase : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new server; Dispose stops it, and one test stops it early to
        /// see the fallbacks.
        /// </summary>
        protected readonly ValrariaServer.ValrariaServer Server;
        /// <summary>
        /// Tests inspect its Lines for reported errors, and many of them assert that it stays
        /// empty.
        /// </summary>
        protected readonly TraceLog Errors = new TraceLog("Error");

        protected ValrariaTestBase()
        {
            Server = StartServer();
        }

        /// <summary>
        /// Starts the server stand-in on the port (a free one for 0) and points ValrariaAPI at it.
        /// </summary>
        public static ValrariaServer.ValrariaServer StartServer(int port = 0)
        {
            // The data file is read from the folder the test binaries run from.
            ValrariaServer.ValrariaServer server = new ValrariaServer.ValrariaServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port);
            // Both the plain and the secure base URL point at this server, so no call leaves the
            // machine.
            ValrariaAPI.API_SERVER = ValrariaAPI.SECURE_SERVER = server.BaseUrl;
            // the token of an earlier test's server means nothing to this one
            ((OAuth1)typeof(ValrariaAPI).GetField("oauth", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).SetToken(null, null);
            return server;
        }

        protected UserData SignIn()
        {
            // Signs in the seeded email account and returns its UserData, which is the /users/101
            // user.
            return Dispatch.Wait<UserData>(done => ValrariaAPI.LoginValrariaUser("ada@example.com", "lumen-101", done));
        }

        protected static T Wait<T>(Action<ResultHandler<T>> start)
        {
            return Dispatch.Wait(start);
        }

        protected static T Wait<T>(Func<ResultHandler<T>, ServerRequest> start)
        {
            // Adapts API calls that return a ServerRequest; the request object is discarded, and
            // only the callback's result is awaited.
            return Dispatch.Wait<T>(done => start(done));
        }

        protected static void Wait(Func<Action, ServerRequest> start)
        {
            // For calls whose completion carries no result, the completion is mapped to true so
            // Dispatch.Wait has a value to return.
            Dispatch.Wait<bool>(done => start(() => done(true)));
        }

        public void Dispose()
        {
            // Stops the server before closing the trace log.
            Server.Dispose();
            Errors.Dispose();
        }
    }

    public class ValrariaSessionTests : ValrariaTestBase
    {
        private static byte[] Saml(long xuid)
        {
            // Builds a minimal SAML assertion whose NameID is the xuid, the console identity that
            // the login and verify calls take.
            return Encoding.UTF8.GetBytes("<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"><saml:Subject><saml:NameID>" + xuid + "</saml:NameID></saml:Subject></saml:Assertion>");
        }

        [Fact]
        public void ConsoleSignInLinksTheConsoleAndIsRefusedForWrongCredentials()
        {
            // A wrong password yields null rather than an error, and the console stays unlinked,
            // so verifying xuid 42 also yields null.
            Assert.Null(Wait<UserData>(done => ValrariaAPI.LoginXboxUser(Saml(42), "bo@example.com", "wrong", done)));
            Assert.Null(Wait<UserData>(done => ValrariaAPI.VerifyXboxUser(42, done)));

            // The right credentials link console 42, after which both the SAML verify call and the
            // current-user call return that account.
            UserData user = Wait<UserData>(done => ValrariaAPI.LoginXboxUser(Saml(42), "bo@example.com", "reyes-102", done));
            Assert.Equal("Bo Reyes", user.Name);
            Assert.Equal("Bo Reyes", Wait<UserData>(done => ValrariaAPI.VerifyXboxUser(Saml(42), done)).Name);
            Assert.Equal("Bo Reyes", Wait<UserData>(done => ValrariaAPI.GetCurrentUser(done)).Name);
            // The overload that takes a bare xuid also signs in, here for a second console, 43.
            Assert.Equal("Bo Reyes", Wait<UserData>(done => ValrariaAPI.LoginXboxUser(43, "bo@example.com", "reyes-102", done)).Name);
            // The refusals above come back as null results, not as error traces.
            Assert.Empty(Errors.Lines);
        }

        [Fact]
        public void EmailSignInGivesTheCurrentUserAndWrongPasswordGivesNone()
        {
            // A wrong email password also gives null.
            Assert.Null(Wait<UserData>(done => ValrariaAPI.LoginValrariaUser("ada@example.com", "wrong", done)));

            UserData user = SignIn();
            Assert.Equal("/users/101", user.Uri);
            Assert.True(user.HasProAccount);
            Assert.Equal(2, user.FollowersCount);
            Assert.Empty(Errors.Lines);
        }

        [Fact]
        public void SignOutLeavesLaterCallsUnauthenticated()
        {
            SignIn();
            // Logging out drops the session, so the next current-user call is answered with 401.
            Wait(done => ValrariaAPI.LogoutXboxUser(done));

            ValrariaAPI.GetCurrentUser(user => Assert.Fail("no user is signed in"));
            Dispatch.Until(() => Errors.Lines.Count > 0);
            Assert.Contains("401", Errors.Lines.Single());
            // With no one signed in, the parameterless overload throws.
            Assert.Throws<Ensemble.Xbox.Support.ApplicationException>(() => ValrariaAPI.LogoutXboxUser());
        }
    }

    public class ValrariaBrowsingTests : ValrariaTestBase
    {
        [Fact]
        public void OwnCollectionsFollowTheSignedInUser()
        {
            SignIn();
            // Each collection call uses the user that SignIn signed in.
            Assert.Equal(new[] { "Best of 2012" }, Wait<PagedData<AlbumData>>(ValrariaAPI.GetUserAlbums).Data.Select(album => album.Name));
            Assert.Equal(new[] { "Nature" }, Wait<PagedData<ChannelData>>(ValrariaAPI.GetUserChannels).Data.Select(channel => channel.Name));
            Assert.Equal(new[] { "Makers" }, Wait<PagedData<GroupData>>(ValrariaAPI.GetUserGroups).Data.Select(group => group.Name));
            Assert.Equal(5, Wait<PagedData<VideoData>>(ValrariaAPI.GetUserVideos).Total);
            // The feed holds only the followed account's videos plus three named entries.
            Assert.True(Wait<PagedData<VideoData>>(ValrariaAPI.GetUserVideoFeed).Data.All(video => video.UserName == "Bo Reyes" || video.Uri == "/videos/1005" || video.Uri == "/videos/1009" || video.Uri == "/videos/1013"));
            Assert.Equal(new[] { "Bo Reyes", "Cy Marsh" }, Wait<PagedData<UserData>>(ValrariaAPI.GetUserFollowers).Data.Select(user => user.Name));
            Assert.Equal(new[] { "/videos/1003" }, Wait<PagedData<VideoData>>(ValrariaAPI.GetUserLikedVideos).Data.Select(video => video.Uri));
            PagedData<VideoData> watchLater = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetUserWatchLaterVideos(done, 7));
            Assert.Empty(watchLater.Data);
            // The requested page size of 7 is echoed as PerPage even when the page is empty.
            Assert.Equal(7, watchLater.PerPage);
            Assert.Equal(new[] { "/videos/1001", "/videos/1010" }, Wait<PagedData<VideoData>>(ValrariaAPI.GetUserVideoAppearances).Data.Select(video => video.Uri));
        }

        [Fact]
        public void CatalogueListsChannelsStaffPicksAndCategories()
        {
            Assert.Equal(3, Wait<PagedData<ChannelData>>(ValrariaAPI.GetAllChannels).Total);
            Assert.Equal(new[] { "Staff Picks", "Nature" }, Wait<PagedData<ChannelData>>(ValrariaAPI.GetFeaturedChannels).Data.Select(channel => channel.Name));
            ChannelData staffPicks = Wait<ChannelData>(ValrariaAPI.GetStaffPicksChannel);
            Assert.Equal("http://i.valraria.com/channel/staffpicks_header.jpg", staffPicks.BannerLink);
            Assert.Equal(5, Wait<PagedData<VideoData>>(ValrariaAPI.GetStaffPicks).Total);

            PagedData<CategoryData> categories = Wait<PagedData<CategoryData>>(ValrariaAPI.GetAllCategories);
            Assert.Equal(new[] { "Outdoors", "Music" }, categories.Data.Select(category => category.Name));
            Assert.Equal("Water", categories.Data[0].SubCategories.Single().Name);
        }

        [Fact]
        public void AnItemsVideosAndUsers()
        {
            // With a page size of 2 on a channel that has 3 videos, Total counts all three and
            // ActualPageSize counts the two returned.
            PagedData<VideoData> videos = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetVideosFor("/channels/nature", done, 2));
            Assert.Equal(3, videos.Total);
            Assert.Equal(2, videos.ActualPageSize);
            // Each item links back to the page object that holds it.
            Assert.Same(videos, videos.Data[0].OwningPage);

            ChannelData nature = new ChannelData() { Uri = "/channels/nature" };
            // GetUsersFor needs only the item's Uri.
            Assert.Equal(new[] { "Ada Lumen" }, Wait<PagedData<UserData>>(done => ValrariaAPI.GetUsersFor(nature, done)).Data.Select(user => user.Name));
        }

        [Fact]
        public void SearchMatchesTheQueryAndHonoursSort()
        {
            PagedData<VideoData> found = Wait<PagedData<VideoData>>(done => ValrariaAPI.SearchVideos("timelapse", ValrariaSortKind.alphabetical, done));
            // Alphabetical sort orders the three matches by name, while relevant sort puts the
            // title match first.
            Assert.Equal(new[] { "Desert Stars", "Garden Bloom", "Mountain Timelapse" }, found.Data.Select(video => video.Name));

            found = Wait<PagedData<VideoData>>(done => ValrariaAPI.SearchVideos("timelapse", ValrariaSortKind.relevant, done));
            Assert.Equal("Mountain Timelapse", found.FirstItem.Name);

            // the query's own & and = reach the server as part of the value
            Assert.Equal(0, Wait<PagedData<VideoData>>(done => ValrariaAPI.SearchVideos("ocean&sort=date", ValrariaSortKind.relevant, done)).Total);
        }

        [Fact]
        public void PagingNextPageAndSortAndTheEmptyPageOnNotFound()
        {
            // Requesting page 0 of a path that already has a query yields Page 1 of 3 with 2
            // items.
            PagedData<VideoData> page = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetPage<VideoData>("/videos?query=ocean", 0, 2, done));
            Assert.Equal(new[] { 3, 1, 2 }, new[] { page.Total, page.Page, page.ActualPageSize });

            PagedData<VideoData> next = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetNextPage(page, done));
            // The next page is Page 2, holding the last item and starting at index 2.
            Assert.Equal(new[] { 2, 1, 2 }, new[] { next.Page, next.ActualPageSize, next.PageStartIndex });
            // On the last page, GetNextPage returns null and never calls back.
            Assert.Null(ValrariaAPI.GetNextPage(next, result => Assert.Fail("there is no next page")));

            PagedData<VideoData> sorted = Wait<PagedData<VideoData>>(done => ValrariaAPI.SortPages(next, ValrariaSortKind.alphabetical, done));
            // Sorting the second page returns all three items in name order.
            Assert.Equal(new[] { "Harbor Morning", "Ocean Drone", "Ocean Waves at Dawn" }, sorted.Data.Select(video => video.Name));

            // An unknown path gives an empty page, not an error.
            PagedData<VideoData> empty = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetPage<VideoData>("/channels/none/videos", 0, 12, done));
            Assert.Equal(0, empty.Total);
            Assert.Empty(empty.Data);
            Assert.Empty(Errors.Lines);
        }

        [Fact]
        public void VideoDetailWithCreditsLikesAndRelated()
        {
            VideoData video = Wait<VideoData>(done => ValrariaAPI.GetVideo("/videos/1001", done));
            Assert.Equal("Ocean Waves at Dawn", video.Name);
            Assert.Equal("Ada Lumen", video.UserName);

            // Credits list their users in order, and a video without credits gives an empty page.
            Assert.Equal(new[] { "Ada Lumen", "Cy Marsh" }, Wait<PagedData<VideoCreditData>>(done => ValrariaAPI.GetVideoCredits(video, done)).Data.Select(credit => credit.User.Name));
            Assert.Empty(Wait<PagedData<VideoCreditData>>(done => ValrariaAPI.GetVideoCredits(new VideoData() { Uri = "/videos/1003" }, done)).Data);
            Assert.Equal(new[] { "Bo Reyes" }, Wait<PagedData<UserData>>(done => ValrariaAPI.GetVideoLikes(video, done)).Data.Select(user => user.Name));
            Assert.Contains("Ocean Drone", Wait<PagedData<VideoData>>(done => ValrariaAPI.GetRelatedVideos(video, done)).Data.Select(related => related.Name));
            Assert.Empty(Errors.Lines);
        }
    }

    public class ValrariaActionTests : ValrariaTestBase
    {
        [Fact]
        public void LikeWatchLaterAndFollowChangeWhatLaterReadsShow()
        {
            SignIn();
            VideoData video = Wait<VideoData>(done => ValrariaAPI.GetVideo("/videos/1002", done));
            Assert.False(video.UserLikes);

            // Each write waits for its completion before the next one starts, and the later reads
            // show the new state.
            Wait(done => ValrariaAPI.SetVideoLikes(video, true, done));
            Wait(done => ValrariaAPI.SetVideoWatchLater(video, true, done));
            ChannelData channel = Wait<ChannelData>(ValrariaAPI.GetStaffPicksChannel);
            Wait(done => ValrariaAPI.SetFollows(channel, true, done));
            // Following needs only the Uri, for a user or a group, and passing false leaves the
            // group.
            Wait(done => ValrariaAPI.SetFollows(new UserData() { Uri = "/users/103" }, true, done));
            Wait(done => ValrariaAPI.SetFollows(new GroupData() { Uri = "/groups/makers" }, false, done));

            video = Wait<VideoData>(done => ValrariaAPI.GetVideo("/videos/1002", done));
            Assert.True(video.UserLikes);
            Assert.True(video.UserWatchingLater);
            Assert.Equal(1, video.LikesCount);
            Assert.True(Wait<ChannelData>(ValrariaAPI.GetStaffPicksChannel).UserIsFollowing);
            // Following adds one to the channel's user count.
            Assert.Equal(2, Wait<ChannelData>(ValrariaAPI.GetStaffPicksChannel).UsersCount);
            Assert.Contains("Cy Marsh", Wait<PagedData<VideoData>>(ValrariaAPI.GetUserVideoFeed).Data.Select(feed => feed.UserName));
            Assert.Empty(Wait<PagedData<GroupData>>(ValrariaAPI.GetUserGroups).Data);

            // a failure is dropped with no completion
            ValrariaAPI.SetVideoLikes(new VideoData() { Uri = "/videos/9999" }, true, () => Assert.Fail("the video does not exist"));
            // Waits half a second so that a wrongly fired completion would fail the test; no error
            // is traced either.
            Dispatch.For(0.5);
            Assert.Empty(Errors.Lines);
        }

        [Fact]
        public void ReportReasonsFallBackToTheDefaultsAndReportsAreKept()
        {
            // Reasons can be read before signing in, and the server's list ends with spam.
            List<VideoReportReason> reasons = Wait<List<VideoReportReason>>(ValrariaAPI.GetVideoReportReasons);
            Assert.Equal("spam", reasons.Last().Code);

            SignIn();
            VideoData video = new VideoData() { Uri = "/videos/1004" };
            Wait(done => ValrariaAPI.ReportVideo(video, reasons.Last(), done));
            // Each kept report records the reporting user, the video and the reason code.
            Assert.Equal(new[] { "/users/101", "/videos/1004", "spam" }, Server.Reports.Single());

            // a refused report still completes
            Wait(done => ValrariaAPI.ReportVideo(video, new VideoReportReason() { Code = "unknown" }, done));
            // The unknown code is refused, so no report is added.
            Assert.Single(Server.Reports);

            // With the server gone, the reasons request falls back to DefaultReasons, and no error
            // is traced.
            Server.Dispose();
            reasons = Wait<List<VideoReportReason>>(ValrariaAPI.GetVideoReportReasons);
            Assert.Equal(VideoReportReason.DefaultReasons.Select(reason => reason.Code), reasons.Select(reason => reason.Code));
            Assert.Empty(Errors.Lines);
        }

        [Fact]
        public void AdRefreshPeriod()
        {
            // The server gives the ad refresh period as 90 seconds.
            Assert.Equal(TimeSpan.FromSeconds(90), Wait<TimeSpan>(ValrariaAPI.GetAdRefreshPeriod));
        }
    }
}
