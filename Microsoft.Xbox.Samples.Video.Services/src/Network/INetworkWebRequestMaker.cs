/*
 * Contract for asynchronous HTTP work. It fetches a URL as a given type, optionally with an
 * authorization header and a failure callback. It also puts string content with an optional auth
 * header and can retry requests.
 */
using System;

namespace Microsoft.Xbox.Samples.Video.Services.Network
{
    public interface INetworkWebRequestMaker
    {
        void FetchUrl(Uri url, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable);

        void FetchUrlWithAuthorization(Uri url, string authHeader, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable);

        /// <summary>
        /// Adds an Action&lt;Exception&gt; so callers can react when a fetch fails, not only when a
        /// result arrives.
        /// </summary>
        void FetchUrlWithFailure(Uri url, Type typeToFetch, Action<string, object> actionToInvokeWhenResultIsAvailable, Action<Exception> actionToInvokeWhenFetchFails);

        void FetchUrlWithAuthorizationAndFailure(Uri url, string authHeader, Type typeToFetch,
                                                 Action<string, object> actionToInvokeWhenResultIsAvailable,
                                                 Action<Exception> actionToInvokeWhenFetchFails);

        void PutContentToUrl(string content, Uri url, Action<bool, string> actionToInvokeWhenResultIsAvailable);

        void PutContentToUrl(string content, Uri url, string authHeader, Action<bool, string> actionToInvokeWhenResultIsAvailable);

        void RetryNetworkRequests();
    }
}
