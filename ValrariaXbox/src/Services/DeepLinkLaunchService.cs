/*
 * Keeps an optional deep-link target taken from the app's initialization parameters and, when
 * asked, opens the player page on it. StartService subscribes this instance to the default
 * messenger: startup and parameter-change messages set the target from the "video" entry, and a
 * cancel message clears it. StopService removes all of those subscriptions. The target string is
 * the only state, with null meaning no deep link, and LaunchDeepLink sends its NavigateToMessage
 * only while the target is set.
 */
namespace ValrariaXbox.Services
{
    using System.Collections.Generic;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Xbox.Samples.Video.Services;
    using Microsoft.Xbox.Samples.Video.Services.DeepLinking;
    using Microsoft.Xbox.Samples.Video.Services.Messages;

    /// <summary>
    /// A launch whose start-up parameters name a video ("video", the video's address) is a deep
    /// link: it opens the player on that video instead of the landing page.
    /// </summary>
    public class DeepLinkLaunchService : IDeepLinkLaunchService, IAppService
    {
        public const string VideoParameter = "video";

        private string target;

        public bool IsApplicationLaunchedDeepLinked
        {
            get { return this.target != null; }
        }

        public bool LaunchDeepLink()
        {
            if (this.target == null)
            {
                return false;
            }
            Messenger.Default.Send(new NavigateToMessage(Pages.PlayerPage, this.target));
            return true;
        }

        public void SetDeepLinkTargetParameters(string inputParameters)
        {
            // An empty value is stored as null, so an empty "video" parameter leaves the app not
            // deep-linked.
            this.target = string.IsNullOrEmpty(inputParameters) ? null : inputParameters;
        }

        public void CancelDeepLink()
        {
            this.target = null;
        }

        public void StartService()
        {
            Messenger.Default.Register<ApplicationStartupMessage>(this, message => this.SetTarget(message.InitializationParameters));
            Messenger.Default.Register<InitParamsChangedMessage>(this, message => this.SetTarget(message.InitializationParameters));
            Messenger.Default.Register<DeepLinkCanceledMessage>(this, message => this.CancelDeepLink());
        }

        public void StopService()
        {
            Messenger.Default.Unregister(this);
        }

        private void SetTarget(IDictionary<string, string> initializationParameters)
        {
            string video = null;
            if (initializationParameters != null)
            {
                // TryGetValue leaves video null when the key is missing, so a later parameter
                // change without "video" clears a target set earlier.
                initializationParameters.TryGetValue(VideoParameter, out video);
            }
            this.SetDeepLinkTargetParameters(video);
        }
    }
}
