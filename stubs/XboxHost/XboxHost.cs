// Stand-in for the console that runs the app, which cannot be had here: it signs a gamer in on the
// SDK stand-in, starts the app's services as App does, sends the frame-loaded and start-up
// messages, lets the dispatcher run for a bounded time and prints what the app asked for. The
// application frame is WPF, which does not run under Mono, so navigation requests are reported,
// not performed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Common.Exceptions;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Services;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Valraria.Server;
using ValrariaXbox;
using ValrariaXbox.Services;

namespace XboxHost
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the Valraria server's address, then any of --unlinked (a gamer whose console
        /// id is linked to no account), --video ADDRESS (a deep-linked launch), --settings FILE
        /// (the user settings file; a new one unless given) and --seconds N (how long to run, 5).
        /// </summary>
        public static void Main(string[] args)
        {
            List<string> options = new List<string>(args);
            ValrariaAPI.API_SERVER = ValrariaAPI.SECURE_SERVER = (args.Length > 0 && !args[0].StartsWith("--")) ? args[0] : "http://127.0.0.1:8765";
            ValrariaAPI.Debug = false;
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            string settingsFile = Option(options, "--settings") ?? Path.Combine(Path.GetTempPath(), "ValrariaXbox-" + Guid.NewGuid().ToString("N") + ".xml");
            string video = Option(options, "--video");

            SignedInGamer gamer = options.Contains("--unlinked")
                ? new SignedInGamer("Guest", 2533274800000002, PlayerIndex.One)
                : new SignedInGamer("Ada", 2533274800000001, PlayerIndex.One);
            SignedInGamer.SignIn(gamer);
            Console.WriteLine("Console: {0} (console id {1}) signed in", gamer.Gamertag, gamer.Xuid);

            Messenger.Default.Register<NavigateToMessage>(Console.Out, message =>
                Console.WriteLine("App asks for page {0}{1}", message.PageSourceUri, (message.Data == null) ? string.Empty : " with data \"" + message.Data + "\""));
            Messenger.Default.Register<NavigateToErrorMessage>(Console.Out, message =>
                Console.WriteLine("App asks for the error page: {0}: {1} ({2})", message.Data.Title, message.Data.Message, message.Data.ErrorOptionsProvided));

            AppServices services = new AppServices();
            services.Register();
            ((UserSettingsDataRepository)IoC.Get<IUserSettingsDataRepository>()).FilePath = settingsFile;
            services.Start();
            Messenger.Default.Send(new XboxApplicationFrameLoadedMessage());
            services.SendStartup((video == null) ? new Dictionary<string, string>() : new Dictionary<string, string>() { { DeepLinkLaunchService.VideoParameter, video } });
            Run(double.Parse(Option(options, "--seconds") ?? "5"));

            IAuthenticatedUser user = IoC.Get<IAuthenticatedUserRepository>().AuthenticatedUser;
            Console.WriteLine((user == null) ? "Authenticated user: none" : string.Format("Authenticated user: {0} (console id {1}), app token {2}", user.GamerTag, user.XboxUserId, user.AppToken));
            Console.WriteLine("Presence of {0}: {1}", gamer.Gamertag, gamer.Presence.Properties.ContainsKey("PRESENCESTATUS") ? gamer.Presence.PresenceModeString + ", " + gamer.Presence.Properties["PRESENCESTATUS"] : "none");
            services.Stop();
        }

        private static string Option(List<string> options, string name)
        {
            int i = options.IndexOf(name);
            return (i < 0 || i + 1 >= options.Count) ? null : options[i + 1];
        }

        /// <summary>
        /// Runs the dispatcher, as the console runs the app's thread, for the given time.
        /// </summary>
        private static void Run(double seconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (sender, e) => frame.Continue = false;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }
    }
}
