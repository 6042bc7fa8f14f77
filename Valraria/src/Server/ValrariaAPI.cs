using System;
using System.Collections.Generic;
using System.Net;
using Ensemble.Xbox.Support;
using Valraria.Model;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Valraria.Server
{
    /// <summary>
    /// ValrariaApi exposes the methods used to access Valraria's API. 
    /// This is a bare minimum implementation that only contains the
    /// methods required by this sample.
    /// </summary>
    public static class ValrariaAPI
    {
        /// <summary>
        /// The location of Valraria's API services. A setting, so that a run or a test can point it
        /// at another server.
        /// </summary>
        public static string API_SERVER = "https://api.valraria.com";

        /// <summary>
        /// Based on the doc at https://developer.valraria.com/api/authentication
        /// This endpoint is needed because the regular api endpoints don't support 
        /// POST for now. A setting, like API_SERVER.
        /// </summary>
        public static string SECURE_SERVER = "https://valraria.com";

        /// <summary>
        /// The default number of videos retrieved per page when displaying lists of videos, i.e. Search, My Albums, etc.
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 12;

        /// <summary>The identifier for Valraria's v3.3 JSON with Valraria extensions MIME format.</summary>
        private const string AUTH_RESULT_FORMAT = "application/vnd.valraria.user+json";

        private static readonly OAuth1 oauth = new OAuth1(
            "YOUR_CONSUMER_KEY",
            "YOUR_CONSUMER_SECRET"
        );

        public static bool Debug = true;

        /// <summary>
        /// Creates a <see cref="ServerRequest"/> that is preconfigured to direct its call to the specified URL.
        /// </summary>
        private static ServerRequest CreateRequest(string name, string url, RequestArgs args = null)
        {
            if (args == null)
            {
                args = new RequestArgs();
            }

            ServerRequest request = new ServerRequest(url, args.QueryArgs);
            request.Name = name;
            // Every request carries the client id header, including those sent without an OAuth
            // signature.
            request.WebRequest.Headers["Valraria-Client-Id"] = oauth.ConsumerKey;
            request.ErrorHandler = DefaultErrorHandler;
            // The timeout is in milliseconds, so 15000 is 15 seconds.
            request.RequestTimeout = 15000;
            request.Debug = Debug;

            // A request can ask for debug output even when the global Debug flag is off, and then
            // its request data is logged as well.
            if (args.Debug)
            {
                request.Debug = true;
                request.DebugRequestData = true;
            }
            return request;
        }

        /// <summary>
        /// Creates a ServerRequest that is preconfigured to direct is call to an endpoint for the API v3.0 service.
        /// </summary>
        private static ServerRequest CreateApiRequest(string name, string endpoint, RequestArgs args = null)
        {
            if (args == null)
            {
                args = new RequestArgs();
            }

            ServerRequest request = CreateRequest(name, API_SERVER + endpoint, args);
            request.WebRequest.Accept = args.AcceptHeader;
            return request;
        }

        /// <summary>
        /// This is an error handler that swallows the error without reporting it. This is needed because
        /// these errors are valid server responses that are currently returned as an exception rather than
        /// a result code in the request.
        /// </summary>
        public static void ErrorSink(string errMsg, Exception error)
        {
            // The detailed message is built only for logging and then dropped; nothing is reported
            // to the user.
            errMsg = GetDetailedErrorMsg(errMsg, error);
        }

        /// <summary>
        /// This is the error handler responsible for handling all commuincation issues whether
        /// or not another error handler is defined.
        /// </summary>
        public static void DefaultErrorHandler(string errMsg, Exception error)
        {
            errMsg = GetDetailedErrorMsg(errMsg, error);
            GlobalErrorHandler.HandleError(errMsg, error);
        }

        /// <summary>
        /// Appends important server response information into the simpley description returned
        /// by the .Net libraries. If there is no error information, the simple description is returned.
        /// </summary>
        public static string GetDetailedErrorMsg(string errMsg, Exception error)
        {
            if (errMsg == null)
            {
                // A null message is replaced by a description of the exception, so the server
                // details below always have text to be added to.
                errMsg = GlobalErrorHandler.DescribeError(error);
            }

            WebException webException = error as WebException;

            if (webException != null)
            {
                try
                {
                    HttpWebResponse response = webException.Response as HttpWebResponse;
                    if (response != null)
                    {
                        JObject serverResult = ServerRequest.ParseJSON(response);

                        string serverErrMsg = GetServerErrorMsg(serverResult);
                        if (serverErrMsg != null)
                        {
                            errMsg += "\nserver message: " + serverErrMsg;
                        }

                        // Every response header is appended, which makes the message long but
                        // keeps the whole server reply for diagnosis.
                        foreach (var name in response.Headers)
                        {
                            var value = response.Headers[name.ToString()];
                            errMsg += "\n  header " + name + ": " + value;
                        }
                    }
                }
                catch (Exception) { }
            }

            return errMsg;
        }

        /// <summary>
        /// Returns any error reported by the server if available, null otherwise.
        /// </summary>
        private static string GetServerErrorMsg(JObject serverResult)
        {
            if (serverResult == null)
                return null;

            string serverErrMsg = serverResult.Value<string>("error");
            if (serverErrMsg == null)
            {
                // The error field wins when both error and message are present.
                serverErrMsg = serverResult.Value<string>("message");
            }
            return serverErrMsg;
        }

        /// <summary>
        /// Initiate an asynchronous query for JSON, it may contain an error as a JSON document
        /// rather than an exception.  HTTP level exception are handled in the error handler.
        /// </summary>
        private static ServerRequest DoJsonRequest(string name, string endpoint, ResultHandler<JObject> onResult, RequestArgs args = null)
        {
            if (args == null)
            {
                args = new RequestArgs();
            }

            ServerRequest serverRequest = CreateApiRequest(name, endpoint, args);

            // send JSON as a POST request if body args specified
            if (args.BodyArgs != null && args.BodyArgs.Count > 0)
            {
                serverRequest.JSONData = args.BodyArgs;
                serverRequest.RequestMethod = RequestMethod.POST;
            }

            if (args.UseOAuth)
            {
                // secure negotiation - add OAuth headers
                oauth.AddAuthorizationHeader(serverRequest.WebRequest);
            }

            serverRequest.QueryJSON((result) =>
            {
                // The server can report failure inside a successful response body; throwing here
                // routes it to the request's error handling instead of passing an error document
                // on to onResult.
                string serverErrMsg = GetServerErrorMsg(result);
                if (serverErrMsg != null)
                {
                    throw new ValrariaServerError(serverErrMsg);
                }

                if (onResult != null)
                {
                    onResult(result);
                }
            });

            return serverRequest;
        }

        /// <summary>
        /// Initiate an asynchronous query for JSON. This query takes the following JSON to generate the T output. 
        /// onResult will be called with the result of the operation, onServiceError will be called if the JSON the
        /// valraria server returns contains an error that explains why the operation to generate the T failed and
        /// onError is invoked if there was any problems with the communication between Xbox and Valraria.
        /// </summary>
        private static ServerRequest DoRequest<T>(string name, string endpoint, ResultHandler<T> onResult, RequestArgs args = null)
        {
            var onRequestCompleted = new ResultHandler<JObject>(serverResult =>
            {
                if (serverResult == null)
                {
                    // A null result is turned into a server error, not passed on to onResult.
                    throw new ValrariaServerError("the valraria server returned a null result!");
                }

                T result = ServerRequest.ToObject<T>(serverResult);

                ValrariaData dataModel = result as ValrariaData;
                if (dataModel != null && dataModel.Name != null)
                {
                    // Only the top-level Name is trimmed here; items inside paged results are
                    // cleaned by FixText in DoPagedRequest.
                    dataModel.Name = dataModel.Name.Trim();
                }

                if (onResult != null)
                {
                    onResult(result);
                }
            });

            return DoJsonRequest(name, endpoint, onRequestCompleted, args);
        }

        /// <summary>
        /// Initiates an asynchronous query for JSON. This query takes the JSON model and forms it into a 
        /// Collections discountVideos class. 
        /// </summary>
        private static ServerRequest DoPagedRequest<T>(string name, string endpoint, ResultHandler<PagedData<T>> onResult, RequestArgs args = null) where T : ValrariaData
        {
            if (args == null)
            {
                args = new RequestArgs();
            }

            if (args.QueryArgs == null)
            {
                args.QueryArgs = new NamedValues();
            }

            if (args.PageIndex >= 0)
            {
                // Example: PageIndex 0 sends page=1, PageIndex 2 sends page=3. A negative
                // PageIndex sends no page argument, so a URL that already carries one is left as
                // it is.
                args.QueryArgs.Add("page", args.PageIndex + 1); // page index is zero-based but Valraria pages are 1-based
            }

            if (args.PageSize > 0)
            {
                args.QueryArgs.Add("per_page", args.PageSize); // specify non-default page size
            }

            var onRequestCompleted = new ResultHandler<PagedData<T>>(result =>
            {
                // Copying UseOAuth onto the paging record lets GetNextPage repeat the same
                // authentication choice for following pages.
                if (result.Paging != null) // some calls do not return a page object
                {
                    result.Paging.UseOAuth = args.UseOAuth;
                }

                foreach (var item in result.Data)
                {
                    // Data is enumerated without a null check, so the parsed page must always hold
                    // a Data collection.
                    item.FixText();
                }

                PagedData<VideoData> pagedVideos = result as PagedData<VideoData>;
                if (pagedVideos != null)
                {
                    // Pass the page objects to the paged videos so that their actions can use the image urls
                    // loaded from the server and avoid additional server calls. Note that such server calls
                    // will fail with the server returning a 400 status code as its API is not correct.
                    foreach (var video in pagedVideos.Data)
                    {
                        // Each video keeps a reference to the page it came from, so its actions
                        // can reuse the image urls already loaded rather than making another
                        // server call.
                        video.OwningPage = pagedVideos;
                    }
                }

                onResult(result);
            });

            ServerRequest serverRequest = DoRequest(name, endpoint, onRequestCompleted, args);

            // TolerateNotFound replaces the default handler set by CreateRequest; without it every
            // error goes to the global handler.
            if (args.TolerateNotFound)
            {
                serverRequest.ErrorHandler = new ErrorHandler((errMsg, error) =>
                {
                    errMsg = GetDetailedErrorMsg(errMsg, error);

                    WebException webException = error as WebException;
                    if (webException != null)
                    {
                        HttpWebResponse webResponse = webException.Response as HttpWebResponse;
                        if (webResponse != null)
                        {
                            // Only these three status codes are turned into an empty page; any
                            // other failure still reaches the global error handler.
                            if (webResponse.StatusCode == HttpStatusCode.NotFound ||
                                webResponse.StatusCode == HttpStatusCode.BadRequest ||
                                webResponse.StatusCode == HttpStatusCode.InternalServerError)
                            {
                                // The Valraria servers frequently return a 404 status
                                // - I have frequently seen this status from the JSON links for the next and prev
                                // - I have seen it when calling user follows a channel
                                // - I have seen it when calling games for a user with no games channel
                                // It is safe to treat these 404 as an empty collection, eg. treat it as the server returning an empty result.
                                PagedData<T> pagedCollection = PagedData<T>.CreateEmpty();
                                // The caller receives an empty page in place of an error, so its
                                // usual result path runs and no error is reported.
                                onResult(pagedCollection);
                                return;
                            }
                        }
                    }

                    // For all other errors (that aren't a 404), fall back to the default error handler (similar to the way it is done at the XUI level)
                    GlobalErrorHandler.HandleError(errMsg, error);
                });
            }

            return serverRequest;
        }

        /// <summary>
        /// There are a two server calls that return an OAuth token + user data; both need the same underlying logic.
        /// This method extracts the OAuth token + user data from the result and then invokes theos result handler.
        /// </summary>
        private static void SetCurrentUser(JObject serverResult, ResultHandler<UserData> onResult)
        {
            string token = serverResult.Value<string>("oauth_token");
            string tokenSecret = serverResult.Value<string>("oauth_token_secret");
            UserData user = ServerRequest.ToObject<UserData>(serverResult["user"] as JObject);

            SetCurrentUser(token, tokenSecret, user, onResult);
        }

        /// <summary>
        /// The last part of set current user. At this point we have the user info
        /// needed to call back the app code and we also want to set the new
        /// token to authenticate for all future calls. 
        /// </summary>
        private static void SetCurrentUser(string token, string tokenSecret, UserData user, ResultHandler<UserData> onResult)
        {
            // The token is stored before the callback or the /me request, so GetCurrentUser below
            // goes out with the new credentials.
            oauth.SetToken(token, tokenSecret);
            if (user != null)
            {
                // We can optimize this call and use the data from the server
                if (onResult != null)
                {
                    onResult(user);
                }
            }
            else
            {
                // Server does not set user for an xbox get OAuth
                // go get user... note we will have the OAuth token then.
                GetCurrentUser(onResult);
            }
        }

        /// <summary>
        /// Invoked when a JSON error message is returned from the server. Because the result is not a .Net exception,
        /// or the caller wants to handle it we will let it have first opportunity.
        /// </summary>
        private static void AuthenticationFailure(string errMsg, Exception error, ResultHandler<UserData> onResult)
        {
            bool isInvalidLogin = false;

            try
            {
                WebException webException = error as WebException;
                HttpWebResponse webResponse = (webException == null) ? null : webException.Response as HttpWebResponse;

                if (webResponse != null)
                {
                    // Exceptions are failure conditions that need to get reported
                    WebExceptionStatus status = webException.Status;
                    // Only these two statuses are looked at, and a 401 or 404 among them is taken
                    // as wrong credentials and not as a communication fault.
                    if (status == WebExceptionStatus.Success || status == WebExceptionStatus.UnknownError)
                    {
                        // Unauthorized name/password - return null with no exception
                        isInvalidLogin = (webResponse.StatusCode == HttpStatusCode.Unauthorized) || (webResponse.StatusCode == HttpStatusCode.NotFound);
                    }
                }
            }
            catch (Exception) { }

            if (isInvalidLogin)
            {
                // A null user tells the caller that the login was refused; any other failure goes
                // to the default handler and onResult is never called.
                onResult(null);
            }
            else
            {
                DefaultErrorHandler(errMsg, error);
            }
        }

        /// <summary>
        /// Initiates an asynchronous login operation. If it is successful, all future accesses to Valraria will authenticate the user. 
        /// onResult will be called with the object that represents the user when the request is complete. If it is not successful the 
        /// onError is called with a description of the failure.
        /// </summary>
        public static ServerRequest LoginXboxUser(long xuid, string email, string password, ResultHandler<UserData> onResult)
        {
            return LoginXboxUser(xuid, null, email, password, onResult);
        }

        /// <summary>
        /// Initiates an asynchronous login operation using a SAML 2.0 token for a connected Valraria Pro
        /// account. If it is successful, all future accesses to Valraria will authenticate the user.
        /// onResult will be called with the object that represents the user when the request is complete. If it
        /// is not successful the onError is called with a description of the failure.
        /// </summary>
        public static ServerRequest LoginXboxUser(byte[] samlToken, string email, string password, ResultHandler<UserData> onResult, bool debug = false)
        {
            return LoginXboxUser(0, samlToken, email, password, onResult, debug);
        }

        private static ServerRequest LoginXboxUser(long xuid, byte[] samlToken, string email, string password, ResultHandler<UserData> onResult, bool debug = false)
        {
            // Clearing the token first keeps any earlier user's credentials out of the login
            // request.
            oauth.SetToken(null, null); // signal that this is an interactive login

            RequestArgs args = new RequestArgs() { Debug = debug };

            // Override the default accepted type for Valraria 3.2.4
            args.AcceptHeader = AUTH_RESULT_FORMAT;

            // Initialize the request JSON, it contains the xuid and password
            args.BodyArgs = new NamedValues();

            if (samlToken == null)
            {
                args.BodyArgs.Add("xuid", xuid);
            }
            else
            {
                // When a SAML token is given it is sent base64 encoded in place of the xuid, so
                // the body carries only one of the two identities.
                args.BodyArgs.Add("saml", Convert.ToBase64String(samlToken));
            }

            args.BodyArgs.Add("username", email);

            args.BodyArgs.Add("password", password);

            ServerRequest serverRequest = DoJsonRequest("LoginXboxUser", "/_xbox/login",
                serverResult =>
                {
                    SetCurrentUser(serverResult, onResult);
                },
                args
            );

            // This replaces the default handler, so refused credentials reach onResult as null and
            // are not shown as a global error.
            serverRequest.ErrorHandler = (errMsg, error) =>
            {
                AuthenticationFailure(errMsg, error, onResult);
            };

            return serverRequest;
        }

        /// <summary>
        /// Initiates a request to verify the xbox user.  This is periodically called by the app in case the user has
        /// renamed their gamertag.  If we have a stale gamertag, we get back updated tokens, but not the gamertag.
        /// </summary>
        public static ServerRequest VerifyXboxUser(long xuid, ResultHandler<UserData> onResult)
        {
            return VerifyXboxUser(xuid, null, onResult);
        }

        /// <summary>
        /// Initiates a request to verify the SAML 2.7 token belonging to a Valraria Pro user is still valid. 
        /// </summary>
        public static ServerRequest VerifyXboxUser(byte[] samlToken, ResultHandler<UserData> onResult, bool debug = false)
        {
            return VerifyXboxUser(0, samlToken, onResult, debug);
        }

        /// <summary>
        /// Both xbox verification calls are the same. If the call passes a non-null SAML token
        /// we will send it instead of the xuid.
        /// </summary>
        private static ServerRequest VerifyXboxUser(long xuid, byte[] samlToken, ResultHandler<UserData> onResult, bool debug = false)
        {
            // Verification starts with no token; a success stores new tokens through
            // SetCurrentUser.
            oauth.SetToken(null, null); // signal that this is a refresh

            RequestArgs args = new RequestArgs() { Debug = debug };

            // Override the default accepted type for Valraria 3.3.0
            args.AcceptHeader = AUTH_RESULT_FORMAT;

            // Initialize the request JSON, it contains the xuid or SAML token
            args.BodyArgs = new NamedValues();

            if (samlToken == null)
            {
                args.BodyArgs.Add("xuid", xuid);
            }
            else
            {
                args.BodyArgs.Add("saml", Convert.ToBase64String(samlToken));
            }

            ServerRequest serverRequest = DoJsonRequest("VerifyXboxUser", "/_xbox/verify",
                serverResult =>
                {
                    SetCurrentUser(serverResult, onResult);
                },
                args
            );

            serverRequest.ErrorHandler = (errMsg, error) =>
            {
                AuthenticationFailure(errMsg, error, onResult);
            };

            return serverRequest;
        }

        public static ServerRequest LogoutXboxUser(Action onCompleted = null)
        {
            // The logout needs the current token to sign the request, so it must be called only
            // after a login.
            Verifier.Assert(oauth.Token != null, "user has not logged in");

            RequestArgs args = new RequestArgs();
            args.AcceptHeader = null;

            ServerRequest serverRequest = CreateApiRequest("LogoutXboxUser", "/_xbox/logout", args);
            serverRequest.RequestMethod = RequestMethod.POST;

            // The header is signed with the current token before that token is cleared on the next
            // line; reversing the two would send the logout unsigned.
            oauth.AddAuthorizationHeader(serverRequest.WebRequest);

            // The local token is dropped at once, before the server answers, so later calls are
            // unauthenticated even if the logout request fails.
            oauth.SetToken(null, null);

            serverRequest.Send(
               result =>
               {
                   if (onCompleted != null)
                   {
                       onCompleted();
                   }
               }
            );

            return serverRequest;
        }

        /// <summary>
        ///  Returns the LoginValrariaUser ServerRequest
        /// </summary>
        public static ServerRequest LoginValrariaUser(string email, string password, ResultHandler<UserData> onResult)
        {
            oauth.SetToken(null, null); // signal that this is an interactive login

            // Set up the arguments needed for this web request. See https://developer.valraria.com/api/authentication
            NamedValues args = new NamedValues();
            args.Add("x_auth_mode", "client_auth");
            args.Add("x_auth_username", email);
            args.Add("x_auth_password", password);
            // The same form values are passed to the header signing below, so anything added to
            // the form after this point would be left out of the signature.
            args.Add("x_auth_permission", "delete");

            ServerRequest serverRequest = CreateRequest("LoginValrariaUser", SECURE_SERVER + "/oauth/access_token");
            serverRequest.FormData = args;

            // Add authentication headher
            oauth.AddAuthorizationHeader(serverRequest.WebRequest, args);

            serverRequest.QueryForm(
                (result) =>
                {
                    string token = result["oauth_token"] as string;
                    string tokenSecret = result["oauth_token_secret"] as string;

                    // Setresult and call the response calback
                    SetCurrentUser(token, tokenSecret, null, onResult);
                }
            );

            serverRequest.ErrorHandler = (errMsg, error) =>
            {
                AuthenticationFailure(errMsg, error, onResult);
            };

            return serverRequest;
        }

        /// <summary>
        /// Initiates an asynchronous call to obtain the Valraria user that has been previously authenticated. 
        /// </summary>
        public static void GetCurrentUser(ResultHandler<UserData> onResult)
        {
            DoRequest<UserData>("GetCurrentUser", "/me", onResult);
        }

        /// <summary>
        /// Initiates retrieving the next specified page of videos of the specified type below the specified path within the
        /// Valraria video hierarchy. Returns the server request of the pending operation. onResult will be called when the
        /// data is available, onServiceError will be called in the event the Valraria server rejects the request, and
        /// onNetworkError will be called in the event of a network failure.
        /// </summary>
        public static ServerRequest GetPage<T>(string queryUri, int pageIndex, int pageSize, ResultHandler<PagedData<T>> onResult) where T : ValrariaData
        {
            RequestArgs args = new RequestArgs() { PageIndex = pageIndex, PageSize = pageSize };
            return GetPage(queryUri, args, onResult);
        }

        public static ServerRequest GetPage<T>(string queryUri, RequestArgs args, ResultHandler<PagedData<T>> onResult) where T : ValrariaData
        {
            if (args == null)
            {
                args = new RequestArgs();
            }

            // Every page fetched through GetPage turns 404, 400 and 500 into an empty page,
            // whatever the caller passed.
            args.TolerateNotFound = true;

            return DoPagedRequest(
                "GetPage",
                queryUri,
                onResult,
                args);
        }

        /// <summary>
        /// Initiates retrieving the next page for the specified result. Returns the server request of the pending operation.
        /// onResult will be called when the data is available, onServiceError will be called in the event the Valraria
        /// server rejects the request, and onNetworkError will be called in the event of a network failure.
        /// </summary>
        public static ServerRequest GetNextPage<T>(PagedData<T> page, ResultHandler<PagedData<T>> onResult) where T : ValrariaData
        {
            // We can generate a request for the next page if another page is available or we succeeded in parsing it out
            // of the Valraria paging data. Beware: The server returns broken paging records for search results. The first
            // page's next reference may be valid, but page 2's next reference is missing the paging attribute.
            if (page.Paging != null && page.Paging.Next != null)
            {
                // Set the page & page size to -1 to ensure DoRequest does not overwrite the next value. Set Required to ensure
                // other request settings like whether to use OAuth are inherited by the subsequent page request.
                RequestArgs args = new RequestArgs() { PageIndex = -1, PageSize = -1, UseOAuth = page.Paging.UseOAuth, TolerateNotFound = true };

                return DoPagedRequest("GetNextPage", page.Paging.Next, onResult, args);
            }
            // A null return means there is no next page; callers must check for it before using
            // the request.
            return null;
        }

        public static ServerRequest SortPages<T>(PagedData<T> page, ValrariaSortKind sortKind, ResultHandler<PagedData<T>> onResult) where T : ValrariaData
        {
            RequestArgs args = new RequestArgs();
            args.QueryArgs = new NamedValues();
            args.QueryArgs["sort"] = sortKind.ToString();
            // The sort starts again from the first page, using a new args object, so paging
            // settings from earlier requests are not carried over.
            return GetPage(page.Paging.First, args, onResult);
        }

        /// <summary>
        /// Retrieves information about the video at the specified uri. 
        /// </summary>
        public static ServerRequest GetVideo(string uri, ResultHandler<VideoData> onResult)
        {
            return DoRequest<VideoData>(
                "GetVideo",
                uri,
                video =>
                {
                    video.FixText();
                    onResult(video);
                });
        }

        /// <summary>
        /// Initiates an asynchronous operation to get all of the videos that are tagged as associated with the specified Valraria
        /// object. onResult will be called with the data if the operation succeeds. onServiceError is called if the
        /// server rejects the request and onNetworkError is called if the operation fails for a network reason (eg.
        /// failure to connect).
        /// </summary>
        public static ServerRequest GetVideosFor(ValrariaData data, ResultHandler<PagedData<VideoData>> onResult, int pageSize = DEFAULT_PAGE_SIZE)
        {
            return GetVideosFor(data.Uri, onResult, pageSize);
        }

        public static ServerRequest GetVideosFor(string uri, ResultHandler<PagedData<VideoData>> onResult, int pageSize = DEFAULT_PAGE_SIZE)
        {
            RequestArgs args = new RequestArgs() { PageIndex = 0, PageSize = pageSize };

            return DoPagedRequest(
                "GetVideosFor",
                uri + "/videos",
                onResult,
                args);
        }

        /// <summary>
        /// Initiates an asynchronous call to find videos that match the specified query string. onResult will be called
        /// if the query completes successfully, onServiceError will be called if there are communication issue
        /// and onError will be called if there is a failure conversing with the server.
        /// </summary>
        public static ServerRequest SearchVideos(string query, ValrariaSortKind sortKind, ResultHandler<PagedData<VideoData>> onResult, int pageSize = DEFAULT_PAGE_SIZE)
        {
            RequestArgs args = new RequestArgs()
            {
                PageSize = pageSize,
                QueryArgs = new NamedValues()
            };

            // note that the & and = chars must be URI encoded, or Valraria v3.3 thinks there are multiple query parameters
            args.QueryArgs["query"] = query; // RestApi encodes value if endpoint already contains a query
            args.QueryArgs["sort"] = sortKind.ToString();

            return DoPagedRequest(
                "SearchVideos",
                "/videos",
                onResult,
                args);
        }

        /// <summary>
        /// Initiates an asynchronous operation to query the users that are associated with a ValrariaData object in some
        /// way, i.e. channel followers, group followers etc. onResult will be called if the query completes successfully,
        /// onServiceError will be called if there are communication issue
        /// and onError will be called if there is a failure conversing with the server.
        /// </summary>
        public static ServerRequest GetUsersFor(ValrariaData data, ResultHandler<PagedData<UserData>> onResult)
        {
            return DoPagedRequest(
                "GetUsersFor",
                data.Uri + "/users",
                onResult);
        }

        /// <summary>
        /// Represents whether the following Valraria user follows another valraria user.
        /// </summary>
        public static ServerRequest SetFollows(UserData user, bool follow, Action onCompletion = null)
        {
            return SetFollowsItem("/following/" + user.Id, follow, onCompletion);
        }

        /// <summary>
        /// Represents whether the following Valraria user follows another valraria group.
        /// </summary>
        public static ServerRequest SetFollows(GroupData group, bool follow, Action onCompletion = null)
        {
            return SetFollowsItem(group, follow, onCompletion);
        }

        /// <summary>
        /// Represents whether the following Valraria user follows another valraria channel.
        /// </summary>
        public static ServerRequest SetFollows(ChannelData channel, bool follow, Action onCompletion = null)
        {
            return SetFollowsItem(channel, follow, onCompletion);
        }

        /// <summary>
        /// Represents whether the following Valraria user follows another valraria object.
        /// </summary>
        private static ServerRequest SetFollowsItem(ValrariaData data, bool follow, Action onCompletion)
        {
            return SetFollowsItem(data.Uri, follow, onCompletion);
        }

        /// <summary>
        /// Represents whether the following Valraria user follows another valraria object.
        /// </summary>
        private static ServerRequest SetFollowsItem(string itemUri, bool follow, Action onCompletion)
        {
            ServerRequest serverRequest = CreateApiRequest("SetFollows", "/me" + itemUri);

            serverRequest.RequestMethod = follow ? RequestMethod.POST : RequestMethod.DELETE;

            oauth.AddAuthorizationHeader(serverRequest.WebRequest);

            serverRequest.Send(
                response =>
                {
                    // Generally the servers returns a null response to a follow aggregator
                    // in the event of a failure the service error & net errors will be raised
                    if (onCompletion != null)
                    {
                        onCompletion();
                    }
                }
            );

            // The handler is set after Send returns; failures are logged only, and onCompletion is
            // not called for them.
            serverRequest.ErrorHandler = ErrorSink;

            return serverRequest;
        }

        /// <summary>
        /// Initiates an asynchronous operation to get the user defined reasons why a video can be reported as inappropriate.
        /// If the server returns an error the default reasons are returned without an error.
        /// </summary>
        public static ServerRequest GetVideoReportReasons(ResultHandler<List<VideoReportReason>> onResult)
        {
            ServerRequest serverRequest = DoJsonRequest(
                "GetReportReasons",
                "/_xbox/report_reasons",
                json =>
                {
                    // Convert the server's reasons
                    List<VideoReportReason> reasons = new List<VideoReportReason>();
                    // Each property of the response becomes one reason, with the property name as
                    // Code and its value as Label, in the order they appear.
                    foreach (KeyValuePair<string, JToken> jReason in json)
                    {
                        reasons.Add(
                            new VideoReportReason()
                            {
                                Code = jReason.Key,
                                Label = jReason.Value.ToString()
                            }
                        );
                    }
                    onResult(reasons);
                }
            );

            serverRequest.ErrorHandler = (errMsg, err) =>
            {
                // Invoke the sink to allow the expected failure to be logged
                ErrorSink(errMsg, err);

                // Just provide the results that the server could not provide and allow it to report any erros
                onResult(new List<VideoReportReason>(VideoReportReason.DefaultReasons));
            };

            return serverRequest;
        }

        /// <summary>
        /// Initiates an asynchronous operation to report the supplied video as inappropriate. The specified callback
        /// will be invoked when the report is submitted.
        /// </summary>
        public static ServerRequest ReportVideo(VideoData video, VideoReportReason reason, Action onCompletion = null)
        {
            NamedValues formData = new NamedValues();
            formData["reason"] = reason.Code;

            ServerRequest serverRequest = CreateApiRequest("ReportVideo", video.Uri + "/report");
            serverRequest.FormData = formData;

            oauth.AddAuthorizationHeader(serverRequest.WebRequest, formData);

            serverRequest.Send(
                 response =>
                 {
                     // Generally the servers returns a null response to a follow aggregator
                     // in the event of a failure the service error & net errors will be raised
                     if (onCompletion != null)
                     {
                         onCompletion();
                     }
                 }
             );

            serverRequest.ErrorHandler = (errMsg, err) =>
            {
                ErrorSink(errMsg, err);

                // Be sure to signal completion
                if (onCompletion != null)
                {
                    // Completion is signalled on failure as well, so a caller waiting on the
                    // report always goes on.
                    onCompletion();
                }
            };


            return serverRequest;
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserAlbums(ResultHandler<PagedData<AlbumData>> onResult)
        {
            return DoPagedRequest("GetUserAlbums", "/me/albums", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserChannels(ResultHandler<PagedData<ChannelData>> onResult)
        {
            return DoPagedRequest("GetUserChannels", "/me/channels", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserGroups(ResultHandler<PagedData<GroupData>> onResult)
        {
            return DoPagedRequest("GetUserGroups", "/me/groups", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserVideos(ResultHandler<PagedData<VideoData>> onResult)
        {
            return GetVideosFor("/me", onResult, DEFAULT_PAGE_SIZE);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserVideoFeed(ResultHandler<PagedData<VideoData>> onResult)
        {
            return DoPagedRequest("GetUserVideoFeed", "/me/feed", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserFollowers(ResultHandler<PagedData<UserData>> onResult)
        {
            return DoPagedRequest("GetUserFollowers", "/me/followers", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserLikedVideos(ResultHandler<PagedData<VideoData>> onResult)
        {
            return DoPagedRequest("GetUserLikedVideos", "/me/likes", onResult);
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserWatchLaterVideos(ResultHandler<PagedData<VideoData>> onResult, int pageSize = 0)
        {
            // A pageSize of 0 sends no per_page, so the server's default page size is used.
            return DoPagedRequest("GetUserWatchLaterVideos", "/me/watchlater", onResult, new RequestArgs() { PageSize = pageSize });
        }

        /// <returns>the pending server request</returns>
        public static ServerRequest GetUserVideoAppearances(ResultHandler<PagedData<VideoData>> onResult)
        {
            return DoPagedRequest("GetUserVideoAppearances", "/me/appearances", onResult);
        }

        /// <summary>
        /// Initiates an asynchronous op to get the collection of credits asscoiated with a movie video. If no credits exist,
        /// eg the video is not a movie, an empty collection will be returned.
        /// </summary>
        public static ServerRequest GetVideoCredits(VideoData video, ResultHandler<PagedData<VideoCreditData>> onResult)
        {
            RequestArgs args = new RequestArgs() { TolerateNotFound = true };

            return DoPagedRequest("GetVideoCredits", video.Uri + "/credits", onResult, args);
        }

        /// <summary>
        /// Initiates an asynchronous operation to get the collection of users who have liked a video. onResult will be called
        /// when the data is available. onServiceError will be called if the server cannot fullfill the request.
        /// onNetworkError will be called if any networkcommunications fail.
        /// </summary>
        public static ServerRequest GetVideoLikes(VideoData video, ResultHandler<PagedData<UserData>> onResult)
        {
            return DoPagedRequest("GetVideoLikes", video.Uri + "/likes", onResult);
        }

        /// <summary>
        /// Represents whether the currently logged on user likes another Valraria item.
        /// </summary>
        public static ServerRequest SetVideoLikes(ValrariaData data, bool like, Action onCompletion = null)
        {
            ServerRequest serverRequest = CreateApiRequest("SetVideoLikes", "/me/likes/" + data.Id);

            serverRequest.RequestMethod = like ? RequestMethod.POST : RequestMethod.DELETE;

            oauth.AddAuthorizationHeader(serverRequest.WebRequest);

            serverRequest.Send(
                response =>
                {
                    if (onCompletion != null)
                    {
                        onCompletion();
                    }
                }
            );

            serverRequest.ErrorHandler = ErrorSink;

            return serverRequest;
        }

        public static ServerRequest SetVideoWatchLater(ValrariaData data, bool watchLater, Action onCompletion = null)
        {
            ServerRequest serverRequest = CreateApiRequest("SetVideoWatchLater", "/me/watchlater/" + data.Id);

            serverRequest.RequestMethod = watchLater ? RequestMethod.POST : RequestMethod.DELETE;

            oauth.AddAuthorizationHeader(serverRequest.WebRequest);

            serverRequest.Send(
                response =>
                {
                    if (onCompletion != null)
                    {
                        onCompletion();
                    }
                }
            );

            serverRequest.ErrorHandler = ErrorSink;

            return serverRequest;
        }

        /// <summary>
        /// Initiates an asynchronous operation to get the collection of videos that are closely related to the
        /// specified video. onResult will be called when the data is available. onServiceError will be called if
        /// the server cannot fullfill the request. onNetworkError will be called if any networkcommunications fail.
        /// </summary>
        public static ServerRequest GetRelatedVideos(VideoData video, ResultHandler<PagedData<VideoData>> onResult)
        {
            RequestArgs args = new RequestArgs() { TolerateNotFound = true };
            
            return DoPagedRequest("GetRelatedVideos", video.Uri + "/videos?filter=related", onResult, args);
        }

        public static ServerRequest GetAllChannels(ResultHandler<PagedData<ChannelData>> onResult)
        {
            return DoPagedRequest("GetAllChannels", "/channels", onResult);
        }

        public static ServerRequest GetFeaturedChannels(ResultHandler<PagedData<ChannelData>> onResult)
        {
            return DoPagedRequest("GetFeaturedChannels", "/channels?filter=featured", onResult);
        }

        public static ServerRequest GetStaffPicksChannel(ResultHandler<ChannelData> onResult)
        {
            return DoRequest("GetStaffPicksChannel", "/channels/staffpicks", onResult);
        }

        public static ServerRequest GetStaffPicks(ResultHandler<PagedData<VideoData>> onResult)
        {
            return GetVideosFor("/channels/staffpicks", onResult, DEFAULT_PAGE_SIZE);
        }

        public static ServerRequest GetAllCategories(ResultHandler<PagedData<CategoryData>> onResult)
        {
            return DoPagedRequest("GetAllCategories", "/categories", onResult);
        }

        public static ServerRequest GetAdRefreshPeriod(ResultHandler<TimeSpan> onResult)
        {
            return DoJsonRequest("GetAdRefreshPeriod", "/_xbox/ad_refresh_period", json =>
            {
                TimeSpan adRefreshPeriod = TimeSpan.Zero;
                int seconds = json.Value<int>("result");
                // A zero or negative value gives TimeSpan.Zero. For example, 90 gives a period of
                // 1 minute 30 seconds.
                if (seconds > 0)
                {
                    adRefreshPeriod = TimeSpan.FromSeconds(seconds);
                }
                onResult(adRefreshPeriod);
            });
        }
    }
}
