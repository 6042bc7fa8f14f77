/*
 * Answers the app's IServerSettings with constants, so no member keeps state. The only value that
 * can change is ContentProvider, which is read from ValrariaAPI.API_SERVER on every call.
 */
namespace ValrariaXbox.Services
{
    using System;
    using Microsoft.Xbox.Samples.Video.Services;
    using Valraria.Server;

    /// <summary>
    /// The app's server settings: users are authenticated, and the console issues XAuth tokens for
    /// the Valraria API. The content addresses of the other members are not used by this app and
    /// are null.
    /// </summary>
    public class ServerSettings : IServerSettings
    {
        public bool IsAuthenticationEnabled
        {
            get { return true; }
        }

        public Uri ContentProvider
        {
            // A new Uri is built on each read, so a value assigned to ValrariaAPI.API_SERVER
            // before the call takes effect, as when the example program sets it from its argument.
            // A string that is not an absolute URI makes this getter throw UriFormatException.
            get { return new Uri(ValrariaAPI.API_SERVER); }
        }

        public Uri AuthorizationRoot { get { return null; } }

        public Uri PutAssociateUser { get { return null; } }

        public Uri GetApplicationToken { get { return null; } }

        public Uri VideoRoot { get { return null; } }

        public Uri LiveRoot { get { return null; } }

        public Uri InvoiceRoot { get { return null; } }

        public Uri Categories { get { return null; } }

        public Uri FeaturedContent { get { return null; } }

        /// <summary>
        /// The arguments of these per-item methods are ignored, and the result is the same for
        /// every id, query, sort, filter or time range.
        /// </summary>
        public Uri GetUser(long userId)
        {
            return null;
        }

        public Uri PutUser(long userId)
        {
            return null;
        }

        public Uri GetCategoryContent(string categoryName, ResultsSort sort, ResultsFilter filter)
        {
            return null;
        }

        public Uri GetContentById(long id)
        {
            return null;
        }

        public Uri GetSearchByQuery(string query)
        {
            return null;
        }

        public Uri GetSeriesById(long seriesId)
        {
            return null;
        }

        public Uri GetVideosByCastAndCrewMemberId(long id)
        {
            return null;
        }

        public Uri GetLiveChannels(int index, int resultSize, DateTime startDateTime, DateTime endDateTime)
        {
            return null;
        }

        public Uri GetInvoice(long id)
        {
            return null;
        }
    }
}
