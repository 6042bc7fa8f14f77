using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Common.Exceptions;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Services.Authentication;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using Microsoft.Xbox.Samples.Video.Services.Network;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Samples.Video.Common.Serialization;

// ReSharper disable once CheckNamespace
namespace Microsoft.Xbox.Samples.Video.Services.Network
{
    /// <summary>
    /// Defers and retries authorised GET requests until an app token exists; a
    /// UserAuthenticatedMessage triggers a retry of everything queued.
    /// </summary>
    public class NetworkWebRequestMaker : INetworkWebRequestMaker, IAppServiceEarlyStart
    {
        /// <summary>
        /// A request is retried only while its RetryCount is at most 25; after that
        /// RetryNetworkRequests drops it without invoking any callback.
        /// </summary>
        private readonly int MaxNetworkRequestRetries = 25;

        /// <summary>
        /// Snapshot of one request, kept in the retry queue so it can be replayed later with the
        /// same URL, type and callbacks.
        /// </summary>
        public class NetworkRequest
        {
            private NetworkRequest()
            {
            }

            public NetworkRequest(int retryCount, Uri uri, Type typeToFetch, string authHeader, Action<string, object> actionToInvokeWhenResultIsAvailable)
            {
                // Records the calling thread's id; nothing in this class reads it back.
                this.RequestThreadManagedThreadId = Thread.CurrentThread.ManagedThreadId;
                this.RetryCount = retryCount;
                this.Url = uri;
                this.TypeToFetch = typeToFetch;
                this.AuthHeader = authHeader;
                this.ActionToInvokeWhenResultIsAvailable = actionToInvokeWhenResultIsAvailable;
                this.ActionToInvokeWhenFetchFails = null;
            }

            public NetworkRequest(int retryCount, Uri uri, Type typeToFetch, string authHeader, Action<string, object> actionToInvokeWhenResultIsAvailable, Action<Exception> actionToInvokeWhenFetchFails)
            {
                this.RequestThreadManagedThreadId = Thread.CurrentThread.ManagedThreadId;
                this.RetryCount = retryCount;
                this.Url = uri;
                this.TypeToFetch = typeToFetch;
                this.AuthHeader = authHeader;
                this.ActionToInvokeWhenResultIsAvailable = actionToInvokeWhenResultIsAvailable;
                this.ActionToInvokeWhenFetchFails = actionToInvokeWhenFetchFails;
            }

            public int RequestThreadManagedThreadId { get; private set; }

            /// <summary>
            /// Settable so the count can grow as the request is re-queued; each deferral or
            /// WebException adds one.
            /// </summary>
            public int RetryCount { get; set; }

            public Uri Url { get; private set; }

            public string AuthHeader { get; private set; }

            public Type TypeToFetch { get; private set; }

            public Action<string, object> ActionToInvokeWhenResultIsAvailable { get; private set; }

            public Action<Exception> ActionToInvokeWhenFetchFails { get; private set; }
        }

        private Queue<NetworkRequest> retryQueue;

        /// <summary>
        /// Sentinel auth header meaning "no user token yet". FetchUrlImpl queues any request
        /// carrying it instead of sending it.
        /// </summary>
        const string requestAppTokenLater = "DeferedAppTokenReqest";

        #region IAppService
        /// <summary>
        /// Start the web request maker service
        /// </summary>
        public void StartService()
        {
            // Once a user is authenticated, requests queued for lack of a token are replayed.
            Messenger.Default.Register<UserAuthenticatedMessage>(this, OnUserAuthenticated);
        }

        /// <summary>
        /// Stop network web requrest maker service
        /// </summary>
        public void StopService()
        {
            Messenger.Default.Unregister<UserAuthenticatedMessage>(this, OnUserAuthenticated);
        }
        #endregion IAppService

        private void OnUserAuthenticated(UserAuthenticatedMessage obj)
        {
            RetryNetworkRequests();
        }

        /// <summary>
        /// Created lazily; the same instance is also the lock object for Enqueue, Dequeue and
        /// RetryNetworkRequests.
        /// </summary>
        private Queue<NetworkRequest> RetryQueue
        {
            get
            {
                if (this.retryQueue == null)
                {
                    // Set only if still unset, so callers racing here all lock the same queue.
                    Interlocked.CompareExchange(ref this.retryQueue, new Queue<NetworkRequest>(), null);
                }
                return this.retryQueue;
            }
        }

        private void Enqueue(NetworkRequest retryRequest)
        {
            lock(RetryQueue)
            {
                this.RetryQueue.Enqueue(retryRequest);
            }
        }

        private NetworkRequest Dequeue()
        {
            NetworkRequest request;

            lock (RetryQueue)
            {
                request = this.RetryQueue.Dequeue();
            }

            return request;
        }

        /// <summary>
        /// This method is to be called by NetworkWebRequestMaker and @{code RequestCoordinator}
        /// only, if the have been signalled that the Xbox Media service request for the Application
        /// Token has succeeded. For example, @{code ProgramViewModel} should not call this method.
        ///
        /// Ideally the NetworkMaker should be capable of responding to a signal of its own to
        /// retry the request; yielding the following design changes.
        /// -- Make Request Coordinator implement @{code AppService}, and ask all @{code AppService}
        ///    to stop at the beginning of the application. NetworkWebRequestMaker would override
        ///    the stop callback, and register itself for the signal that the Xbox Token is available.
        ///    When the signal is received, retries the requests in the queue.
        /// -- When @{code RequestCoordinator} has been transitioned to @{code AppService}, and if
        ///    all app services are structured similar to the @{code NetworkWebRequestMaker}, it
        ///    will be easier to design a be technology bridge where we identify `Actions` and
        ///    `Signals` for each service. This, in a way, will help move from `smart app services`
        ///    to `dumb app services/data services`, whose life cycle is controlled by a `smart policy/
        ///    action group` of app services.
        /// </summary>
        public void RetryNetworkRequests()
        {
            // Runs on the UI dispatcher. The queue is copied and cleared under the lock, so
            // requests queued again while the snapshot replays wait for the next retry.
            DispatcherHelper.BeginInvoke(() =>
            {
                NetworkRequest[] requestsToRetry;

                lock (RetryQueue)
                {
                    requestsToRetry = RetryQueue.ToArray();
                    RetryQueue.Clear();
                }

                foreach (NetworkRequest request in requestsToRetry)
                {
                    // Requests past the limit are discarded silently here.
                    if (request.RetryCount <= MaxNetworkRequestRetries)
                    {
                        // A deferred request is given a fresh token lookup. If there is still no
                        // user, the sentinel comes back and FetchUrlImpl queues it again with its
                        // count increased.
                        string authHeader = request.AuthHeader;
                        if (null != authHeader && requestAppTokenLater == authHeader)
                        {
                            authHeader = AppTokenHelper;
                        }

                        // The failure callback is passed on, so a replayed request reports errors
                        // the same way as the original call.
                        FetchUrlImpl(request.RetryCount, request.Url, authHeader, request.TypeToFetch, request.ActionToInvokeWhenResultIsAvailable, request.ActionToInvokeWhenFetchFails);
                    }
                }
            });
        }

        [Inject]
        public IAuthenticatedUserRepository AuthenticatedUserRepository
        {
            get;
            set;
        }

        /// <summary>
        /// The app token of the authenticated user, or the deferred marker when no user is authenticated yet.
        /// </summary>
        private string AppTokenHelper
        {
            get
            {
                // Relies on AuthenticatedUserRepository being injected before first use.
                if (this.AuthenticatedUserRepository.AuthenticatedUser != null)
                {
                    return this.AuthenticatedUserRepository.AuthenticatedUser.AppToken;
                }

                return requestAppTokenLater;
            }
        }

        /// <summary>
        /// Makes a web request to the specified Uri, attempts to type the web response to the specified type,
        /// and then pass the response to the specified action on success
        /// </summary>
        /// <param name="url"></param>
        /// <param name="typeToFetch"></param>
        /// <param name="actionToInvokeWhenResultIsAvailable"></param>
        public void FetchUrl(Uri url, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable)
        {
            // With no user signed in, the sentinel makes this request wait in the queue instead of
            // going out unauthenticated.
            this.FetchUrlImpl(0, url, this.AppTokenHelper, typeToFetch, actionToInvokeWhenResultIsAvailable, null);
        }

        /// <summary>
        /// Sends the given header as is, so a null or empty header produces a request without
        /// Authorization.
        /// </summary>
        public void FetchUrlWithAuthorization(Uri url, string authHeader, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable)
        {
            this.FetchUrlImpl(0, url, authHeader, typeToFetch, actionToInvokeWhenResultIsAvailable, null);
        }

        public void FetchUrlWithFailure(Uri url, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable, Action<Exception> actionToInvokeWhenFetchFails)
        {
            this.FetchUrlImpl(0, url, this.AppTokenHelper, typeToFetch, actionToInvokeWhenResultIsAvailable, actionToInvokeWhenFetchFails);
        }

        public void FetchUrlWithAuthorizationAndFailure(Uri url, string authHeader, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable, Action<Exception> actionToInvokeWhenFetchFails)
        {
            this.FetchUrlImpl(0, url, authHeader, typeToFetch, actionToInvokeWhenResultIsAvailable, actionToInvokeWhenFetchFails);
        }

        /// <summary>
        /// Private implementation to fetch URL given forUrl, authHeader.
        /// </summary>
        /// <param name="retryCount">Number of retries made so far.</param>
        /// <param name="url">The URL</param>
        /// <param name="authHeader">Header to send with HTTP request.</param>
        /// <param name="typeToFetch">The expected type of return object</param>
        /// <param name="actionToInvokeWhenResultIsAvailable">Action to take with HTTP result</param>
        /// <param name="actionToInvokeWhenFetchFails">The action to take when fetch fails, or null. NULL introduces different error handling.</param>
        private void FetchUrlImpl(int retryCount, Uri url, string authHeader, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable, Action<Exception> actionToInvokeWhenFetchFails)
        {
            // Rebuilt from the escaped form so characters such as spaces are percent-encoded
            // before the request is created, and escapes already there are kept.
            if (!url.UserEscaped)
            {
                url = new Uri(url.AbsoluteUri);
            }

            // The null check is redundant with the string comparison. It is kept as a guard before
            // comparing against the sentinel.
            if (null != authHeader && requestAppTokenLater == authHeader)
            {
                // The count rises on every deferral, so a request that keeps waiting for a token
                // eventually passes the limit and is dropped.
                NetworkRequest retryRequest = new NetworkRequest(retryCount + 1, url, typeToFetch, authHeader, actionToInvokeWhenResultIsAvailable, actionToInvokeWhenFetchFails);

                this.Enqueue(retryRequest);
                return;
            }

            var webRequest = WebRequest.CreateHttp(url);

            if (!string.IsNullOrEmpty(authHeader))
            {
                webRequest.Headers[HttpRequestHeader.Authorization] = authHeader;
            }

            // The callback runs on a network thread, not the UI thread. Callers must marshal any
            // UI work themselves.
            webRequest.BeginGetResponse(asyncResult =>
            {
                try
                {
                    using (WebResponse response = webRequest.EndGetResponse(asyncResult))
                    using (Stream stream = response.GetResponseStream())
                    {
                        string content = StreamHelper.ReadString(stream);

                        object result = null;

                        // A null type skips deserialisation, and the callback receives the raw
                        // text with a null result.
                        if (null != typeToFetch)
                        {
                            result = XmlSerialization.Deserialize(typeToFetch, content);
                        }

                        // An exception thrown inside the caller's action is caught below and
                        // routed like a fetch failure.
                        actionToInvokeWhenResultIsAvailable(content, result);
                    }
                }
                catch (WebException exception)
                {
                    // Without a failure callback, a network error queues the request so the error
                    // page's Retry can replay it. With a callback, the error goes only to the
                    // caller.
                    if(null == actionToInvokeWhenFetchFails)
                    {
                        Enqueue(new NetworkRequest(retryCount + 1, url, typeToFetch, authHeader, actionToInvokeWhenResultIsAvailable));
                    }

                    // The queued request is only replayed later, on authentication or on Retry,
                    // not immediately here.
                    RouteException(actionToInvokeWhenFetchFails, exception);
                }
                catch (Exception exception)
                {
                    RouteException(actionToInvokeWhenFetchFails, exception);
                }
            }, null);
        }

        /// <summary>
        /// Redirect exception message
        ///
        /// @param[in] actionToInvokeWhenFetchFails The action to take when fetch fails, or null. NULL introduces different error handling.
        /// @param[in] ex The exception that was thrown in respective operation.
        /// </summary>
        private void RouteException(Action<Exception> actionToInvokeWhenFetchFails, Exception ex)
        {
            // Without a callback, every failure navigates to the error page; its Retry replays the
            // whole queue.
            if (actionToInvokeWhenFetchFails != null)
            {
                actionToInvokeWhenFetchFails(ex);
            }
            else
            {
                // directs to an error page that will retry with this instance of NetworkWebRequest
                Messenger.Default.Send<NavigateToErrorMessage>(
                    new NavigateToErrorMessage(
                        new ErrorData
                        {
                            Title = Localization.GetByLocalizationKey("ErrorPromptServerErrorTitle"),
                            Message = Localization.Format("ErrorPromptServerErrorMessage", "Valraria"),
                            ErrorOptionsProvided = ErrorOptions.Retry,
                            ActionOnRetry = RetryNetworkRequests
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Make a "PUT" request, and provide the response a completion handler, regardless of whether the request was successful.
        /// </summary>
        /// <param name="content">The content to submit</param>
        /// <param name="url">The URL</param>
        /// <param name="actionToInvokeWhenResultIsAvailable"></param>
        public void PutContentToUrl(string content, Uri url, Action<Boolean, string> actionToInvokeWhenResultIsAvailable)
        {
            this.PutContentToUrlImpl(content, url, this.AppTokenHelper, actionToInvokeWhenResultIsAvailable);
        }

        public void PutContentToUrl(string content, Uri url, string authHeader, Action<bool, string> actionToInvokeWhenResultIsAvailable)
        {
            this.PutContentToUrlImpl(content, url, authHeader, actionToInvokeWhenResultIsAvailable);
        }

        /// <summary>
        /// A failure at any stage is reported to the callback as false with the error's message.
        /// </summary>
        private void PutContentToUrlImpl(string content, Uri url, string authHeader, Action<bool, string> actionToInvokeWhenResultIsAvailable)
        {
            if (!url.UserEscaped)
            {
                url = new Uri(url.AbsoluteUri);
            }

            HttpWebRequest webRequest = WebRequest.CreateHttp(url);

            webRequest.Method = "PUT";
            // The header is assigned even when it is null. PUTs are never queued for later, so
            // without a user the deferred sentinel is not sent.
            if (requestAppTokenLater != authHeader)
            {
                webRequest.Headers[HttpRequestHeader.Authorization] = authHeader;
            }

            webRequest.ContentType = "text/plain";

            webRequest.BeginGetRequestStream((requestResult) =>
            {
                try
                {
                    using (Stream requestStream = webRequest.EndGetRequestStream(requestResult))
                    {
                        // The body is sent as UTF-8 text with a text/plain content type.
                        byte[] bytes = Encoding.UTF8.GetBytes(content);
                        requestStream.Write(bytes, 0, bytes.Length);
                    }

                    webRequest.BeginGetResponse(responseResult =>
                    {
                        try
                        {
                            using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(responseResult))
                            using (Stream stream = response.GetResponseStream())
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                string strResult = sr.ReadToEnd();
                                // Only HTTP 200 counts as success; other 2xx statuses that reach
                                // here report false.
                                bool success = response.StatusCode == HttpStatusCode.OK;
                                actionToInvokeWhenResultIsAvailable(success, strResult);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Disable to give exception when the upload is failed.
                            // let other operation succeed whentries are still available on the Hub Server
                            actionToInvokeWhenResultIsAvailable(false, exception.Message);
                        }
                    }, null);
                }
                catch (Exception exception)
                {
                    // Disable to give exception when the upload is failed.
                    // let other operation succeed whentries are still available on the Hub Server
                    actionToInvokeWhenResultIsAvailable(false, exception.Message);
                }
            }, null);
        }
    }
}
