/*
 * Checks how ValrariaAPI reports failures to the error trace, whether they come from the test
 * server or from a hand-run listener giving fixed replies. Also checks model rules: thumbnail and
 * video file choice, the secure HLS link, and counters that move only when a state flips. FreePort
 * finds an unused loopback port for every server these tests start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Valraria.Model;
using Valraria.Server;
using Xunit;

namespace Tests
{
    public class ValrariaRuleTests : ValrariaTestBase
    {
        [Fact]
        public void ErrorsReachTheGlobalHandlerWithTheServersMessage()
        {
            // The success callbacks fail the test if they are called; a 404 and an exception
            // thrown inside a handler must both end up as error lines instead.
            ValrariaAPI.GetVideo("/videos/9999", video => Assert.Fail("there is no such video"));
            ValrariaAPI.GetVideo("/videos/1001", video => { throw new InvalidOperationException("handler failed"); });
            Dispatch.Until(() => Errors.Lines.Count == 2);

            // The 404 line carries the server's message and the reply's Content-Type header.
            string notFound = Errors.Lines.Single(line => line.Contains("404"));
            Assert.Contains("server message: not found: /videos/9999", notFound);
            Assert.Contains("header Content-Type: application/json", notFound);
            Assert.Contains("handler failed", Errors.Lines.Single(line => !line.Contains("404")));
        }

        [Fact]
        public void AnErrorFieldInASuccessfulReplyIsAFailureNotAUser()
        {
            using (HttpListener listener = new HttpListener())
            {
                // Swapping the port digits in the server's base URL gives the same address on a
                // free port, which this listener serves instead.
                string url = Server.BaseUrl.Replace(new Uri(Server.BaseUrl).Port.ToString(), FreePort().ToString());
                listener.Prefixes.Add(url + "/");
                listener.Start();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // The worker answers exactly two requests, in order: a successful reply
                    // holding an error field, then an empty body.
                    foreach (string reply in new[] { "{\"error\": \"account suspended\"}", "" })
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
                // Pointing API_SERVER at the listener sends the next two calls to these fixed
                // replies.
                ValrariaAPI.API_SERVER = url;

                ValrariaAPI.LoginXboxUser(1, "ada@example.com", "lumen-101", user => Assert.Fail("the account is suspended"));
                Dispatch.Until(() => Errors.Lines.Count == 1);
                ValrariaAPI.GetCurrentUser(user => Assert.Fail("the reply is empty"));
                Dispatch.Until(() => Errors.Lines.Count == 2);
            }
            // The error field's text becomes the error line itself, and the empty reply is
            // reported as a null result.
            Assert.Equal("account suspended", Errors.Lines[0]);
            Assert.Equal("the valraria server returned a null result!", Errors.Lines[1]);
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for any free port; the port is read back and released at once, so
            // it stays free only until someone else binds it.
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    public class ValrariaModelTests
    {
        private static ImageData Image(int width, int height, string link)
        {
            return new ImageData() { Width = width, Height = height, Link = link };
        }

        [Fact]
        public void ThumbnailsPreferDefaultImagesThenTheClosestSize()
        {
            VideoData video = new VideoData() { Thumbnails = new List<ImageData>() { Image(100, 75, "a.jpg"), Image(640, 360, "b/default.jpg"), Image(220, 160, "c.jpg") } };
            // A link ending in default.jpg wins over sizes that are closer to the target.
            Assert.Equal("b/default.jpg", video.ThumbnailLink);
            video.Thumbnails.RemoveAt(1);
            // Without the default image, c.jpg is chosen over a.jpg for both the normal and the
            // large link.
            Assert.Equal("c.jpg", video.ThumbnailLink);
            Assert.Equal("c.jpg", video.LargeThumbnailLink);

            Assert.Null(new VideoData().ThumbnailLink);
            // A user with no thumbnails falls back to the default portrait, while a video with
            // none has no link.
            Assert.Equal(UserData.DEFAULT_PORTRAIT_LINK, new UserData().ThumbnailLink);
            VideoCreditData credit = new VideoCreditData() { User = new UserData() { Thumbnails = video.Thumbnails } };
            // A credit's thumbnail is its user's thumbnail.
            Assert.Equal("c.jpg", credit.ThumbnailLink);

            ImageData secure = JsonConvert.DeserializeObject<ImageData>("{\"link\": \"https://secure-i.valraria.com/x.jpg\"}");
            // Deserializing rewrites a link on the secure image host to the plain http image host.
            Assert.Equal("http://i.valraria.com/x.jpg", secure.Link);
        }

        [Fact]
        public void TheBestFileIsTheClosestInSizeAndHlsIsTheSecureLink()
        {
            VideoData video = new VideoData()
            {
                VideoFiles = new List<VideoFileData>()
                {
                    new VideoFileData() { Quality = "sd", Width = 640, Height = 360 },
                    new VideoFileData() { Quality = "hd", Width = 1280, Height = 720 },
                    new VideoFileData() { Quality = "hls", Width = 1280, Height = 720, Link = "http://x/m.m3u8", LinkSecure = "https://x/m.m3u8" }
                }
            };
            // For 1920x1080 the 1280x720 hd file is nearest, and for 480x270 the 640x360 sd file
            // is; the hls entry, the same size as hd, is not the one returned.
            Assert.Equal("hd", video.GetBestVideoFile(new Size(1920, 1080)).Quality);
            Assert.Equal("sd", video.GetBestVideoFile(new Size(480, 270)).Quality);
            // The HLS link is the hls file's LinkSecure, not its Link.
            Assert.Equal("https://x/m.m3u8", video.HLSVideoLink);
            Assert.Null(new VideoData().GetBestVideoFile(new Size(640, 360)));
        }

        [Fact]
        public void CountersChangeOnlyWhenTheStateFlips()
        {
            VideoData video = new VideoData();
            video.ChangeLikes(true);
            video.ChangeLikes(true);
            // Liking twice counts once, and unliking brings the count back to zero.
            Assert.Equal(1, video.LikesCount);
            video.ChangeLikes(false);
            Assert.Equal(0, video.LikesCount);

            UserData user = new UserData();
            user.ChangeFollows(false);
            // Unfollowing a user who was not followed leaves the count at zero rather than below
            // it.
            Assert.Equal(0, user.FollowersCount);
            user.ChangeFollows(true);
            Assert.Equal(1, user.FollowersCount);

            ChannelData channel = new ChannelData();
            channel.ChangeFollows(true);
            GroupData group = new GroupData();
            group.ChangeJoined(true);
            group.ChangeJoined(true);
            // Channel follows and group joins follow the same rule, with joining twice counting
            // once.
            Assert.Equal(new[] { 1, 1 }, new[] { channel.UsersCount, group.UsersCount });
            Assert.True(channel.UserIsFollowing && group.UserHasJoined);
        }
    }
}
