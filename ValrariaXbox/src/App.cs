namespace ValrariaXbox
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Xbox.Controls;
    using Microsoft.Xbox.Samples.Video.Services.Messages;

    /// <summary>
    /// The application the console starts: it starts the services, shows the application frame
    /// and tells the services when the frame has loaded and that the app has started.
    /// </summary>
    public class App : Application
    {
        private readonly AppServices services = new AppServices();

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            services.Register();
            services.Start();

            // Start-up parameters come as name=value arguments.
            IDictionary<string, string> initializationParameters = e.Args
                .Select(arg => arg.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => (pair.Length > 1) ? pair[1] : string.Empty);

            XboxApplicationFrame frame = new XboxApplicationFrame();
            frame.Loaded += (s, args) => services.SendStartup(initializationParameters);
            this.RootVisual = frame;

            // Sent before the frame loads: the services hook its Loaded event on this message.
            Messenger.Default.Send(new XboxApplicationFrameLoadedMessage());
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            services.Stop();
        }
    }
}
