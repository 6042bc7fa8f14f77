namespace Microsoft.Xbox.Samples.Video.Services.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using Microsoft.Xbox.Controls;
    using Microsoft.Xbox.Samples.Video.Common;
    using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
    using Microsoft.Xbox.Samples.Video.Common.Exceptions;
    using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
    using Microsoft.Xbox.Samples.Video.Services.Legend;
    using Microsoft.Xbox.Samples.Video.Services.Messages;
    using Microsoft.Xbox.Samples.Video.Services.Sound;

    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Represents the MMP App navigation service.
    /// </summary>    
    public class NavigationService : IAppServiceEarlyStart, INavigationService
    {
        /// <summary>
        /// Query parameter that holds the key into postNavigationState, so the data never goes into
        /// the URI itself.
        /// </summary>
        private const string StateQueryStringParamName = "_state";
        /// <summary>
        /// The post navigation state stored off-line in order not to send the data within URI (e.g. HTTP get).
        /// </summary>
        private Dictionary<Guid, Object> postNavigationState = new Dictionary<Guid, object>();
        
        /// <summary>
        /// The last error message.
        /// </summary>
        private NavigateToErrorMessage lastErrorMessage = null;

        /// <summary>
        /// Gets the sound service.
        /// </summary>
        /// <value>The sound service.</value>
        [Inject]
        public ISoundService SoundService { get; set; }
        #region IAppService Members

        /// <summary>
        /// Start the service.
        /// </summary>
        public void StartService()
        {
            // The true argument also delivers subclasses of each message type to these handlers.
            this.MessengerInstance.Register<NavigateToMessage>(this, true, this.OnNavigateToMessage);
            this.MessengerInstance.Register<NavigateBackMessage>(this, true, this.OnNavigateBackMessage);
            this.MessengerInstance.Register<NavigateToErrorMessage>(this, true, this.OnNavigateToErrorMessage);
            this.MessengerInstance.Register<ApplicationStartupMessage>(this, true, this.OnApplicationStartupMessage);
            this.MessengerInstance.Register<ApplicationShutdownMessage>(this, true, this.OnApplicationShutdownMessage);
        }
        private void OnNavigateToMessage(NavigateToMessage msg)
        {
            // Run on the UI thread because the frame can only be used there, and senders may be on
            // other threads.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (RootVisual == null)
                {
                    throw new NotSupportedException("Application Root Visual must be a View Box for Navigation Service to work");
                }

                Guid key = Guid.NewGuid();

                // Make sure that we generate unique id
                // 
                if (msg.Data != null)
                {
                    while (this.postNavigationState.ContainsKey(key))
                    {
                        key = Guid.NewGuid();
                    }

                    this.postNavigationState.Add(key, msg.Data);
                }

                // Example: page "/Search.xaml" with data gives "/Search.xaml?_state=" followed by
                // the new Guid.
                Uri url = (msg.Data == null) ? msg.PageSourceUri :
                    new Uri(string.Format(CultureInfo.InvariantCulture, "{0}?{1}={2}", msg.PageSourceUri.OriginalString, StateQueryStringParamName, key), UriKind.Relative);

                // The current page is left first so the new page takes its place in the back
                // stack.
                if (msg.ReplaceCurrentPage)
                {
                    this.GoBack();
                    RootVisual.StopLoading();
                }

                this.Navigate(url);
            });
        }

        /// <summary>
        /// Navigated handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argments.</param>
        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            // Reported on every navigation so the legend can change its hints; a page that is not
            // an IRefAppNavigationItem sends null, and the legend then changes nothing.
            IRefAppNavigationItem navigationItem = RootVisual.Content as IRefAppNavigationItem;
            Messenger.Default.Send(new NavigatedMessage(navigationItem));
        }

        /// <summary>
        /// Gets the navigation key.
        /// </summary>
        /// <param name="ctxt">The navigation context.</param>
        /// <returns>The navigation key.</returns>
        public Guid GetNavigationKey(NavigationContext ctxt)
        {
            // Returns Guid.Empty when there is no context or no key, and callers treat Guid.Empty
            // as "no data"; a malformed key makes the Guid constructor throw.
            if ((ctxt != null) && ctxt.QueryString.ContainsKey(StateQueryStringParamName))
            {
                return new Guid(ctxt.QueryString[StateQueryStringParamName]);
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Gets the post navigation data.
        /// </summary>
        /// <param name="ctxt">The navigation context.</param>
        /// <returns>The post navigation data.</returns>
        public object GetPostNavigationData(NavigationContext ctxt)
        {
            object data = null;
            Guid key = this.GetNavigationKey(ctxt);
            
            if (key != Guid.Empty)
            {
                this.postNavigationState.TryGetValue(key, out data);
            }

            return data;
        }

        /// <summary>
        /// Only replaces data for a page that already has a key; pages opened without data cannot
        /// store any.
        /// </summary>
        public void SetPostNavigationData(NavigationContext ctxt, object data)
        {
            Guid key = this.GetNavigationKey(ctxt);

            if (key != Guid.Empty)
            {
                this.postNavigationState[key] = data;
            }
        }

        /// <summary>
        /// Navigates back.
        /// </summary>
        /// <param name="msg">The navigate back message.</param>
        private void OnNavigateBackMessage(NavigateBackMessage msg)
        {
            // Leaving a page clears the last error so a later error can show the prompt again.
            this.lastErrorMessage = null;

            // A page whose back action is to go home, such as a deep-linked page, goes home even
            // without back history.
            IRefAppNavigationItem currentItem = RootVisual.Content as IRefAppNavigationItem;
            if (RootVisual.CanGoBack || (currentItem != null && currentItem.BackActionValue == BackAction.NavigateHome))
            {
                this.GoBack(msg.Steps);
            }
            else
            {
                // With no back history, back closes the app.
                this.PerformApplicationShutdown();
            }
        }

        /// <summary>
        /// Navigates back.
        /// </summary>
        /// <param name="steps">The steps to navigate back.</param>
        private void GoBack(int steps = 1)
        {
            IRefAppNavigationItem currentItem = RootVisual.Content as IRefAppNavigationItem;

            //
            // Handles scenarios of navigating back and app exiting at specific places, like browse results with no page history,
            // and other pages specified to have custom behaviors on Back button keypress.
            //
            if (currentItem != null)
            {
                if (currentItem.BackActionValue == BackAction.ExitApp)
                {
                    this.PerformApplicationShutdown();
                    return;
                }
                else if (currentItem.BackActionValue == BackAction.NavigateHome)
                {
                    this.MessengerInstance.Send(new DeepLinkCanceledMessage());
                    this.MessengerInstance.Send(new NavigateToMessage(Pages.VodLandingPage));
                    return;
                }
            }

            this.MessengerInstance.Send(new NavigatingMessage());

            // Each step disposes the page and drops its stored data before leaving, so the data of
            // pages taken off the stack does not pile up.
            for (int i = 0; i < steps; i++)
            {
                IDisposablePage page = RootVisual.Content as IDisposablePage;
                if (page != null)
                {
                    page.DisposePage();
                }

                Page mainPage = RootVisual.Content as Page;
                if (mainPage != null)
                {
                    // Clear out off-line cached data prior to navigating away.
                    Guid key = this.GetNavigationKey(mainPage.NavigationContext);

                    if ((key != Guid.Empty) && this.postNavigationState.ContainsKey(key))
                    {
                        this.postNavigationState.Remove(key);
                    }
                }

                RootVisual.GoBack();
            }
        }

        /// <summary>
        /// Handles a shut down message.
        /// </summary>
        /// <param name="shutdownMessage">The shut down message.</param>
        private void OnApplicationShutdownMessage(ApplicationShutdownMessage shutdownMessage)
        {
            this.PerformApplicationShutdown();
        }

        private void PerformApplicationShutdown()
        {
            if (this.SoundService != null)
            {                
                // Shutdown waits for the back sound to finish so it is not cut off.
                this.SoundService.PlayNavigateBackSound(() =>
                    {
                        // Close the application
                        Application.Current.Shutdown();
                    });
            }
            else
            {
                // Close the application
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Gets the root visual.
        /// </summary>
        /// <value>The root visual.</value>
        private XboxApplicationFrame RootVisual
        {
            get { return Application.Current.RootVisual as XboxApplicationFrame; }
        }

        /// <summary>
        /// Gets the messenger instance.
        /// </summary>
        /// <value>The messenger instance.</value>
        public GalaSoft.MvvmLight.Messaging.IMessenger MessengerInstance
        {
            get { return Messenger.Default; }
        }

        #endregion

        #region IAppService Members

        /// <summary>
        /// Stop the service.
        /// </summary>
        public void StopService()
        {
            this.MessengerInstance.Unregister<ApplicationShutdownMessage>(this, this.OnApplicationShutdownMessage);
            this.MessengerInstance.Unregister<ApplicationStartupMessage>(this, this.OnApplicationStartupMessage);
            this.MessengerInstance.Unregister<NavigateToMessage>(this, this.OnNavigateToMessage);
            this.MessengerInstance.Unregister<NavigateBackMessage>(this, this.OnNavigateBackMessage);
            this.MessengerInstance.Unregister<NavigateToErrorMessage>(this, this.OnNavigateToErrorMessage);
        }

        private void OnApplicationStartupMessage(ApplicationStartupMessage msg)
        {
            // Navigated is hooked here, after startup, because the frame may not exist while the
            // service is starting.
            RootVisual.Navigated += this.OnNavigated;
        }

        private void OnNavigateToErrorMessage(NavigateToErrorMessage msg)
        {
            // Only the first error is shown; later errors are dropped until a back navigation
            // clears it.
            if (lastErrorMessage == null)
            {
                this.lastErrorMessage = msg;

                this.OnNavigateToMessage(new NavigateToMessage(Pages.ErrorPromptPage, msg.Data));
            }
        }      

        private void Navigate(Uri source)
        {
            Uri currentPageUri = RootVisual.CurrentSource;

            // Navigating to the page already shown does nothing, so input stays enabled and no
            // NavigatingMessage is sent.
            if (currentPageUri != source)
            {
                // Button input stays off until the legend timer fires or something re-enables it.
                IoC.Get<ILegendService>().IsNavigateBackEnabled = false;

                this.MessengerInstance.Send(new NavigatingMessage());

                // Going home drops all stored data, because the pages that used it are being left.
                if (source == Pages.VodLandingPage)
                {
                    this.postNavigationState.Clear();
                }

                RootVisual.Navigate(source);
            }
        }

        #endregion
    }
}
