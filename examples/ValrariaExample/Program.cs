// The Valraria client's example: runs each of its jobs against the server whose URL is given
// (the stand-in in stubs/ValrariaServer) and prints the results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Ensemble.Xbox.Support;
using Valraria.Model;
using Valraria.Server;

namespace ValrariaExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both the plain and the secure server get the one address, so every request goes to
            // the same place. Without an argument, port 8765 on loopback is used, which is also
            // the default port of ValrariaServer.Main.
            ValrariaAPI.API_SERVER = ValrariaAPI.SECURE_SERVER = (args.Length > 0) ? args[0] : "http://127.0.0.1:8765";
            ValrariaAPI.Debug = false;
            // Trace output written during the run goes to the console too, interleaved with the
            // printed results.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));

            // Wait gives default(T), here null, when the handler has not run within 20 seconds.
            // The next line therefore prints "no user" both when the handler passes null and when
            // no answer comes.
            UserData user = Wait<UserData>(done => ValrariaAPI.LoginValrariaUser("ada@example.com", "wrong password", done));
            Console.WriteLine("Sign-in with a wrong password: " + ((user == null) ? "no user" : user.Name));
            user = Wait<UserData>(done => ValrariaAPI.LoginValrariaUser("ada@example.com", "lumen-101", done));
            Console.WriteLine("Signed in: " + user);

            // Each result from here on is used directly. These steps therefore need the second
            // sign-in to have succeeded and every request to answer within Wait's 20 seconds.
            user = Wait<UserData>(done => ValrariaAPI.GetCurrentUser(done));
            Console.WriteLine("Current user: {0}, {1}, pro account: {2}, followers: {3}", user.Name, user.Location, user.HasProAccount, user.FollowersCount);

            // The last argument asks for two videos a page, so the next-page and sort calls below
            // have pages to move through once more than two videos match.
            PagedData<VideoData> page = Wait<PagedData<VideoData>>(done => ValrariaAPI.SearchVideos("ocean", ValrariaSortKind.relevant, done, 2));
            Print("Search 'ocean', 2 a page", page);
            // GetNextPage and SortPages each take the page returned by the step before, so the
            // order of these three calls matters.
            page = Wait<PagedData<VideoData>>(done => ValrariaAPI.GetNextPage(page, done));
            Print("Next page", page);
            page = Wait<PagedData<VideoData>>(done => ValrariaAPI.SortPages(page, ValrariaSortKind.alphabetical, done));
            Print("Sorted alphabetically", page);

            VideoData video = Wait<VideoData>(done => ValrariaAPI.GetVideo("/videos/1001", done));
            VideoFileData file = video.GetBestVideoFile(new Size(640, 360));
            Console.WriteLine("Video: {0}; best file for 640x360: {1} {2}x{3}; HLS: {4}", video.Name, file.Quality, file.Width, file.Height, video.HLSVideoLink);
            Console.WriteLine("Thumbnail: {0}; large thumbnail: {1}", video.ThumbnailLink, video.LargeThumbnailLink);

            Console.WriteLine("Likes before: {0}, liked: {1}, watch later: {2}", video.LikesCount, video.UserLikes, video.UserWatchingLater);
            // SetVideoLikes and SetVideoWatchLater take a callback without a value. Each is
            // wrapped in a handler that reports true, and Wait uses that only as the signal to
            // stop waiting.
            Wait<bool>(done => ValrariaAPI.SetVideoLikes(video, true, () => done(true)));
            Wait<bool>(done => ValrariaAPI.SetVideoWatchLater(video, true, () => done(true)));
            // The video is fetched again, so the likes and flags printed next are those the server
            // returns after the two changes.
            video = Wait<VideoData>(done => ValrariaAPI.GetVideo("/videos/1001", done));
            Console.WriteLine("Likes after: {0}, liked: {1}, watch later: {2}", video.LikesCount, video.UserLikes, video.UserWatchingLater);
            Print("Watch later", Wait<PagedData<VideoData>>(done => ValrariaAPI.GetUserWatchLaterVideos(done)));

            ChannelData channel = Wait<ChannelData>(done => ValrariaAPI.GetStaffPicksChannel(done));
            Console.WriteLine("Channel {0}: {1} followers, following: {2}, banner {3}", channel.Name, channel.UsersCount, channel.UserIsFollowing, channel.BannerLink);
            Wait<bool>(done => ValrariaAPI.SetFollows(channel, true, () => done(true)));
            channel = Wait<ChannelData>(done => ValrariaAPI.GetStaffPicksChannel(done));
            Console.WriteLine("Followed {0}: {1} followers, following: {2}", channel.Name, channel.UsersCount, channel.UserIsFollowing);

            List<VideoReportReason> reasons = Wait<List<VideoReportReason>>(done => ValrariaAPI.GetVideoReportReasons(done));
            Console.WriteLine("Report reasons: " + string.Join(", ", reasons.Select(reason => reason.Code).ToArray()));
            // reasons[0] needs at least one report reason; an empty list throws
            // ArgumentOutOfRangeException here.
            Wait<bool>(done => ValrariaAPI.ReportVideo(video, reasons[0], () => done(true)));
            Console.WriteLine("Reported {0} as {1}", video.Name, reasons[0].Code);

            PagedData<CategoryData> categories = Wait<PagedData<CategoryData>>(done => ValrariaAPI.GetAllCategories(done));
            // A category whose SubCategories is null counts as 0 sub instead of throwing.
            Console.WriteLine("Categories: " + string.Join(", ", categories.Data.Select(category => category.Name + " (" + (category.SubCategories ?? new List<CategoryData>()).Count + " sub)").ToArray()));
            Print("Staff picks", Wait<PagedData<VideoData>>(done => ValrariaAPI.GetStaffPicks(done)));
            Console.WriteLine("Ad refresh period: " + Wait<TimeSpan>(done => ValrariaAPI.GetAdRefreshPeriod(done)));

            Wait<bool>(done => ValrariaAPI.LogoutXboxUser(() => done(true)));
            Console.WriteLine("Signed out");
        }

        private static void Print(string title, PagedData<VideoData> page)
        {
            Console.WriteLine("{0}: page {1}, {2} of {3}: {4}", title, page.Page, page.ActualPageSize, page.Total,
                string.Join(", ", page.Data.Select(video => video.Name).ToArray()));
        }

        /// <summary>
        /// Starts a request and runs the dispatcher until its result arrives, at most 20 seconds.
        /// </summary>
        private static T Wait<T>(Action<ResultHandler<T>> start)
        {
            T result = default(T);
            // The nested frame lets the dispatcher run callbacks on this thread while Main waits.
            // Setting Continue to false makes PushFrame return.
            DispatcherFrame frame = new DispatcherFrame();
            // The request starts before the frame is pushed. A handler that runs at once has
            // therefore already cleared Continue, and PushFrame returns without waiting.
            start(value =>
            {
                result = value;
                frame.Continue = false;
            });
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(20) };
            // The tick also ends the frame, so a request that never answers costs 20 seconds and
            // returns default(T). An answer arriving after that only writes result, which is no
            // longer read.
            timer.Tick += (sender, e) => frame.Continue = false;
            timer.Start();
            Dispatcher.PushFrame(frame);
            // Without Stop, the timer would keep ticking every 20 seconds after Wait returns.
            timer.Stop();
            return result;
        }
    }
}
