/*
 * Connects the Xbox voice bar (VuiBar) to page navigation. StartService only listens for the
 * frame-loaded message; when it arrives, the service hooks the shared GoBack command, builds the
 * home and search commands into a grammar, loads it, and starts recognition if voice is supported.
 * Each NavigatedMessage then replaces the commands this service put on the bar with a set chosen
 * by the page's legend type. A culture change rebuilds the grammar and the two commands.
 * UpdateVuiSupportStatus turns recognition on or off by locale and uses the static frame-loaded
 * flag to wait for the first load.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.Legend;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.Navigation;
using Localization = Microsoft.Xbox.Samples.Video.Common.Resources.Localization;

namespace Microsoft.Xbox.Samples.Video.Services.VuiApp
{
    public class GlobalVuiAppService : IAppServiceEarlyStart
    {
        /// <summary>
        /// Records the commands this service added to the bar on the last navigation, so that only
        /// those are removed on the next one.
        /// </summary>
        private readonly List<VuiCommand> activePrimaryCommands = new List<VuiCommand>();
        private readonly List<VuiCommand> activeSecondaryCommands = new List<VuiCommand>();

        /// <summary>
        /// Top level command to go to search page.
        /// </summary>
        public VuiCommand SearchCommand { get; private set; }

        /// <summary>
        /// Top level command to go to home page.
        /// </summary>
        public VuiCommand HomeCommand { get; private set; }

        /// <summary>
        /// Static and set only on frame load, never cleared here; it stops UpdateVuiSupportStatus
        /// from starting recognition before any grammar has been loaded.
        /// </summary>
        private static bool isFrameLoaded;

        /// <summary>
        /// Only the exact string "en-us" counts as supported, so "en-US" or null gives false. The
        /// method acts only when support changes, so repeated calls with one locale do nothing. If
        /// support arrives before frame load, only the flag is set; OnXboxApplicationFrameLoaded
        /// reads it later and starts recognition then.
        /// </summary>
        public static void UpdateVuiSupportStatus(string liveLocale)
        {
            var isSupported = liveLocale == "en-us";
            if (VuiIsSupported != isSupported)
            {
                VuiIsSupported = isSupported;
                if (VuiBar.Current != null)
                {
                    if (isSupported)
                    {
                        if (isFrameLoaded)
                        {
                            VuiBar.Current.IsEnabled = true;
                            VuiBar.Current.StartRecognition();
                        }
                    }
                    else
                    {
                        VuiBar.Current.StopRecognition();
                        VuiBar.Current.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to false, so recognition stays off until a call to UpdateVuiSupportStatus
        /// passes "en-us".
        /// </summary>
        public static bool VuiIsSupported { get; private set; }

        /// <summary>
        /// Global grammar to be loaded to VUI bar.
        /// </summary>
        private VuiGrammar serviceGrammar = new VuiGrammar();

        private XboxApplicationFrame RootVisual
        {
            get { return System.Windows.Application.Current.RootVisual as XboxApplicationFrame; }
        }

        #region IAppServiceEarlyStart Members

        /// <summary>
        /// Subscribes to the frame-loaded message, and the rest of the setup runs only when that
        /// message arrives.
        /// </summary>
        public void StartService()
        {
            Messenger.Default.Register<XboxApplicationFrameLoadedMessage>(this, OnXboxApplicationFrameLoaded);
        }

        /// <summary>
        /// Stops recognition first, then removes each subscription made by StartService and by
        /// frame load, so none of these handlers runs after the service stops.
        /// </summary>
        public void StopService()
        {
            VuiBar.Current.StopRecognition();

            Messenger.Default.Unregister<XboxApplicationFrameLoadedMessage>(this, OnXboxApplicationFrameLoaded);
            Messenger.Default.Unregister<NavigatedMessage>(this, OnNavigatedMessage);
            VuiCommands.GoBack.Executed -= OnGoBackOnExecuted;
            Microsoft.Xbox.Controls.Localization.CultureChanged -= Localization_CultureChanged;
        }

        #endregion

        private void OnXboxApplicationFrameLoaded(XboxApplicationFrameLoadedMessage msg)
        {
            // Removing before adding leaves a single navigation handler even if the frame-loaded
            // message arrives more than once.
            Messenger.Default.Unregister<NavigatedMessage>(this, OnNavigatedMessage);
            Messenger.Default.Register<NavigatedMessage>(this, OnNavigatedMessage);

            if (Localization.UnsupportedUserLanguage)
            {
                // A disabled bar also makes Localization_CultureChanged return early, because that
                // handler checks IsEnabled.
                VuiBar.Current.IsEnabled = false;
            }

            InitializeGoBackCommand();
            InitializeGoHomeCommand(serviceGrammar);
            InitializeSearchCommand(serviceGrammar);

            // Set before the grammar loads, so any later call to UpdateVuiSupportStatus may start
            // recognition.
            isFrameLoaded = true;

            VuiBar.Current.StopRecognition();

            // An exception from loading the grammar or starting recognition is caught and ignored,
            // so the CultureChanged hookup below still runs.
            try
            {
                VuiBar.Current.LoadGrammar(serviceGrammar);
                if (VuiIsSupported)
                {
                    VuiBar.Current.StartRecognition();
                }
            }
            catch (Exception)
            {
            }

            // Removed first, so a repeated frame-loaded message leaves one handler.
            Microsoft.Xbox.Controls.Localization.CultureChanged -= Localization_CultureChanged;
            Microsoft.Xbox.Controls.Localization.CultureChanged += Localization_CultureChanged;
        }

        /// <summary>
        /// The culture change replaces the grammar and the home and search commands with ones in
        /// the new culture's text; it is skipped when the bar is disabled or the language is
        /// unsupported.
        /// </summary>
        void Localization_CultureChanged(object sender, CultureChangedEventArgs e)
        {
            if (Localization.UnsupportedUserLanguage || !VuiBar.Current.IsEnabled)
            {
                return;
            }

            // The old grammar is unloaded before the field is replaced, because after reassignment
            // it could no longer be passed to UnloadGrammar. The bar keeps the earlier command
            // objects until the next navigation swaps in the new ones.
            VuiBar.Current.StopRecognition();
            VuiBar.Current.UnloadGrammar(serviceGrammar);
            serviceGrammar = new VuiGrammar();
            InitializeGoHomeCommand(serviceGrammar);
            InitializeSearchCommand(serviceGrammar);
            VuiBar.Current.LoadGrammar(serviceGrammar);
            if (VuiIsSupported)
            {
                VuiBar.Current.StartRecognition();
            }
        }

        /// <summary>
        /// The same localized text is used as the grammar phrase, the semantic value and the
        /// display text, so all three match for the current culture.
        /// </summary>
        private void InitializeSearchCommand(VuiGrammar grammar)
        {
            var gotoSearchPageText = Localization.GetByLocalizationKey("GoToSearchCommand");
            grammar.AddPhrase(gotoSearchPageText, gotoSearchPageText);

            var command = new VuiCommand();
            command.SemanticValue = gotoSearchPageText;
            command.DisplayText = gotoSearchPageText;
            command.Persistence = VuiPersistence.Temporary;
            command.TargetCommand = new RelayCommand(() =>
            {
                // Navigates to the search page with an empty string as the message argument.
                Messenger.Default.Send(new NavigateToMessage(Pages.SearchPage, string.Empty));
            });

            SearchCommand = command;
        }

        private void InitializeGoHomeCommand(VuiGrammar grammar)
        {
            var goHomePageText = Localization.GetByLocalizationKey("GoToHomeCommand");
            grammar.AddPhrase(goHomePageText, goHomePageText);

            var command = new VuiCommand();
            command.SemanticValue = goHomePageText;
            command.DisplayText = goHomePageText;
            command.Persistence = VuiPersistence.Temporary;
            command.TargetCommand = new RelayCommand(() =>
            {
                // The home command goes to VodLandingPage.
                Messenger.Default.Send(new NavigateToMessage(Pages.VodLandingPage));
            });
            HomeCommand = command;
        }

        private void InitializeGoBackCommand()
        {
            // GoBack is shared through VuiCommands and this runs on every frame load, so the
            // handler is removed first to run once per spoken "back".
            VuiCommands.GoBack.Persistence = VuiPersistence.Temporary;
            VuiCommands.GoBack.Executed -= OnGoBackOnExecuted;
            VuiCommands.GoBack.Executed += OnGoBackOnExecuted;
        }

        /// <summary>
        /// A spoken "back" navigates only when the legend service reports that back is enabled;
        /// otherwise it does nothing.
        /// </summary>
        private void OnGoBackOnExecuted(object obj, VuiCommandExecutedEventArgs arg)
        {
            if (IoC.Get<ILegendService>().IsNavigateBackEnabled)
            {
                IoC.Get<IMessenger>().Send(new NavigateBackMessage());
            }
        }

        private void OnNavigatedMessage(NavigatedMessage message)
        {
            // A message without a navigation item is treated as an error rather than being
            // ignored.
            if (message == null || message.RefAppNavigationItem == null)
            {
                throw new InvalidOperationException("null or invalid Navigation message");
            }

            // Clean all active legend items from Vui bar.
            activePrimaryCommands.ForEach(command => VuiBar.Current.PrimaryCommands.Remove(command));
            activePrimaryCommands.Clear();
            activeSecondaryCommands.ForEach(command => VuiBar.Current.SecondaryCommands.Remove(command));
            activeSecondaryCommands.Clear();

            var navItem = message.RefAppNavigationItem;
            // Worked cases: a Search page gets GoBack plus Home, a Home page gets GoBack plus
            // Search, an Endpoint gets only GoBack, a ModalDialog gets GoBack unless its back
            // action is BackActionNotAllowed, and any other type gets GoBack, Home and Search.
            switch (navItem.LegendType)
            {
                case NavigationItemType.Home:
                    activePrimaryCommands.Add(VuiCommands.GoBack);
                    activeSecondaryCommands.Add(SearchCommand);
                    break;
                case NavigationItemType.Search:
                    activePrimaryCommands.Add(VuiCommands.GoBack);
                    activeSecondaryCommands.Add(HomeCommand);
                    break;
                case NavigationItemType.Endpoint:
                    activePrimaryCommands.Add(VuiCommands.GoBack);
                    break;
                case NavigationItemType.ModalDialog:
                    if (navItem.BackActionValue != BackAction.BackActionNotAllowed)
                    {
                        activePrimaryCommands.Add(VuiCommands.GoBack);
                    }
                    break;
                default:
                    activePrimaryCommands.Add(VuiCommands.GoBack);
                    activeSecondaryCommands.Add(HomeCommand);
                    activeSecondaryCommands.Add(SearchCommand);
                    break;
            }

            // Add active Legend items to Vui Bar.
            activePrimaryCommands.ForEach(command => VuiBar.Current.PrimaryCommands.Add(command));
            activeSecondaryCommands.ForEach(command => VuiBar.Current.SecondaryCommands.Add(command));
        }
    }
}
