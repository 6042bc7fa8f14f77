/*
 * Turns gamepad B, X and Y presses into navigation messages and keeps the frame's legend hints
 * matched to the current page. StartService only subscribes to the frame-loaded message. That
 * handler wires the frame's Loaded event, which in turn hooks button presses, and subscribes to
 * navigated messages that rewrite the X and Y actions and the hint texts. IsNavigateBackEnabled is
 * a gate shared with the timer: each handled press closes it, and the 10-second timer reopens it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.Navigation;
using Microsoft.Xbox.Samples.Video.Services.Sound;

namespace Microsoft.Xbox.Samples.Video.Services.Legend
{
    using Microsoft.Xbox.Controls;
    using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;

    /// <summary>
    /// Maps controller buttons to actions for the current page and keeps the on-screen button hints
    /// in step with them; A is left to the focused control, which selects.
    /// </summary>
    public class LegendService : IAppServiceEarlyStart, ILegendService
    {
        /// <summary>
        /// B is set once when the frame loads and never changes per page; X and Y are replaced or
        /// cleared on each navigation, and a null action means that press is ignored.
        /// </summary>
        private Action gamePadActionB;
        private Action gamePadActionX;
        private Action gamePadActionY;

        /// <summary>
        /// Backing field for the gate; false blocks every button the press handler reads, not only
        /// B.
        /// </summary>
        private bool navigateBackEnabled;
        /// <summary>
        /// Created in StartService, so setting IsNavigateBackEnabled before StartService runs
        /// throws, because the setter reads this timer.
        /// </summary>
        private DispatcherTimer navigateBackTimer;

        public LegendService()
        {
        }

        /// <summary>
        /// Optional: SendGoBackMessage skips the back sound when no sound service was injected.
        /// </summary>
        [Inject]
        public ISoundService SoundService { get; set; }

        public void StartService()
        {
            // Button and navigation wiring waits for the frame-loaded message rather than
            // happening here.
            Messenger.Default.Register<XboxApplicationFrameLoadedMessage>(this, XboxApplicationFrameLoadedMessageHandler);

            this.navigateBackTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(10)
                };
            this.navigateBackTimer.Tick += this.NavigateBackTimerTick;
            // Starts open; because the value is true, the setter leaves the timer stopped.
            this.IsNavigateBackEnabled = true;
        }

        public void StopService()
        {
            Messenger.Default.Unregister<XboxApplicationFrameLoadedMessage>(this, XboxApplicationFrameLoadedMessageHandler);
            // The navigated subscription is made in the frame-loaded handler, so it is removed
            // here as well.
            Messenger.Default.Unregister<NavigatedMessage>(this, OnNavigatedMessage);
        }

        private void XboxApplicationFrameLoadedMessageHandler(XboxApplicationFrameLoadedMessage message)
        {
            // RootVisual is null unless the application's root visual is an XboxApplicationFrame;
            // in that case nothing is wired.
            if (RootVisual != null)
            {
                RootVisual.Loaded += this.OnLoaded;
                this.gamePadActionB = SendGoBackMessage;
                // Unregistering first keeps a repeated frame-loaded message from adding a second
                // navigated handler, which would run each legend update twice.
                Messenger.Default.Unregister<NavigatedMessage>(this, OnNavigatedMessage);
                Messenger.Default.Register<NavigatedMessage>(this, OnNavigatedMessage);
            }
        }

        private static XboxApplicationFrame RootVisual
        {
            get { return Application.Current.RootVisual as XboxApplicationFrame; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (RootVisual != null)
            {
                // Presses are only hooked once the frame has loaded.
                RootVisual.GamePadButtonDown += this.GamePadButtonDown;
            }
        }

        private void GamePadButtonDown(object sender, GamePadButtonEventArgs e)
        {
            // While the gate is closed, all presses are dropped, X and Y included.
            if (!this.IsNavigateBackEnabled)
            {
                return;
            }

            switch (e.Button)
            {
                case GamePadButton.B:
                    if (this.gamePadActionB != null)
                    {
                        // Closing the gate before running the action starts the 10-second timer.
                        // If nothing else changes the flag, B at 0 s works, B again at 3 s is
                        // dropped, and B at 11 s works.
                        this.IsNavigateBackEnabled = false;
                        this.gamePadActionB();
                    }

                    break;
                case GamePadButton.X:
                    if (this.gamePadActionX != null)
                    {
                        this.IsNavigateBackEnabled = false;
                        this.gamePadActionX();
                    }

                    break;
                case GamePadButton.Y:
                    if (this.gamePadActionY != null)
                    {
                        this.IsNavigateBackEnabled = false;
                        this.gamePadActionY();
                    }

                    break;
            }
        }

        private void OnNavigatedMessage(NavigatedMessage message)
        {
            // A null message or item leaves the previous hints and actions as they were.
            if (message != null)
            {
                IRefAppNavigationItem refAppNavigationItem = message.RefAppNavigationItem;
                if (refAppNavigationItem != null)
                {
                    // Only the X and Y actions and the hint texts change here; B's action stays
                    // go-back for every type. Only Home and the default case set A's text, so
                    // other types keep the last A hint.
                    switch (refAppNavigationItem.LegendType)
                    {
                        case NavigationItemType.Home:
                            Legend.SetAButtonText(RootVisual, Localization.GetByLocalizationKey("LegendDefaultA"));
                            // On Home the B hint reads exit, while its action still sends the back
                            // message.
                            Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendExit"));
                            Legend.SetXButtonText(RootVisual, string.Empty);
                            this.gamePadActionX = null;
                            Legend.SetYButtonText(RootVisual, Localization.GetByLocalizationKey("LegendSearch"));
                            this.gamePadActionY = SendGoToSearchMessage;
                            break;
                        // The search page has no search hint, since Y has no action there.
                        case NavigationItemType.Search:
                            Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendBack"));
                            Legend.SetXButtonText(RootVisual, Localization.GetByLocalizationKey("LegendAppHome"));
                            this.gamePadActionX = SendGoAppHomeMessage;
                            Legend.SetYButtonText(RootVisual, string.Empty);
                            this.gamePadActionY = null;
                            break;
                        // Same legend and actions as Search.
                        case NavigationItemType.NoSearch:
                            Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendBack"));
                            Legend.SetXButtonText(RootVisual, Localization.GetByLocalizationKey("LegendAppHome"));
                            this.gamePadActionX = SendGoAppHomeMessage;
                            Legend.SetYButtonText(RootVisual, string.Empty);
                            this.gamePadActionY = null;
                            break;
                        case NavigationItemType.Endpoint:
                        case NavigationItemType.ModalDialog:
                            // Only the B hint depends on the item's back action; X and Y are
                            // cleared.
                            if (refAppNavigationItem.BackActionValue == BackAction.ExitApp)
                            {
                                Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendExit"));
                            }
                            else
                            {
                                Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendBack"));
                            }

                            Legend.SetXButtonText(RootVisual, string.Empty);
                            this.gamePadActionX = null;
                            Legend.SetYButtonText(RootVisual, string.Empty);
                            this.gamePadActionY = null;
                            break;
                        // Any other type gets the full legend with both X and Y actions.
                        default:
                            Legend.SetAButtonText(RootVisual, Localization.GetByLocalizationKey("LegendDefaultA"));
                            Legend.SetBButtonText(RootVisual, Localization.GetByLocalizationKey("LegendBack"));
                            Legend.SetXButtonText(RootVisual, Localization.GetByLocalizationKey("LegendAppHome"));
                            this.gamePadActionX = SendGoAppHomeMessage;
                            Legend.SetYButtonText(RootVisual, Localization.GetByLocalizationKey("LegendSearch"));
                            this.gamePadActionY = SendGoToSearchMessage;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Lets a page set the A hint on any element from a localization key. When set on the
        /// frame, the next Home or default-type navigation replaces it.
        /// </summary>
        public void SetAButtonTextLocalizationKey(FrameworkElement frameworkElement, String legendTextLocalizationKey)
        {
            Legend.SetAButtonText(frameworkElement, Localization.GetByLocalizationKey(legendTextLocalizationKey));
        }

        public bool IsNavigateBackEnabled
        {
            get
            {
                return this.navigateBackEnabled;
            }
            set
            {
                this.navigateBackEnabled = value;
                // Stopping first makes each false restart a full 10-second wait instead of keeping
                // the earlier deadline, and setting true cancels any pending tick.
                if (this.navigateBackTimer.IsEnabled)
                {
                    this.navigateBackTimer.Stop();
                }

                if (!this.navigateBackEnabled)
                {
                    this.navigateBackTimer.Start();
                }
            }
        }

        private void NavigateBackTimerTick(object sender, EventArgs e)
        {
            // Setting true also stops the timer, so it ticks once per closing.
            this.IsNavigateBackEnabled = true;
        }

        /// <summary>
        /// X action: goes to the landing page, where NavigationService also clears its stored
        /// navigation data.
        /// </summary>
        private static void SendGoAppHomeMessage()
        {
            Messenger.Default.Send(new NavigateToMessage(Pages.VodLandingPage));
        }

        private static void SendCloseSearchMessage()
        {
            Messenger.Default.Send(new NavigateBackMessage());
        }

        /// <summary>
        /// Because the data argument is non-null, NavigationService stores it and appends a state
        /// query to the search URI, so each search visit gets its own key.
        /// </summary>
        private static void SendGoToSearchMessage()
        {
            Messenger.Default.Send(new NavigateToMessage(Pages.SearchPage, string.Empty));
        }

        private void SendGoBackMessage()
        {
            // The sound is optional and starts before the back message is sent.
            if (this.SoundService != null)
            {
                this.SoundService.PlayNavigateBackSound();
            }
            
            Messenger.Default.Send(new NavigateBackMessage());
        }
    }
}
