using System;

namespace Microsoft.Xbox.Samples.Video.Services
{
    /// <summary>
    /// Service endpoints. The methods build a query-specific URI from their arguments.
    /// </summary>
    public interface IServerSettings
    {
        /// <summary>
        /// Reports whether the authentication steps apply.
        /// </summary>
        bool IsAuthenticationEnabled { get; }

        Uri AuthorizationRoot { get; }

        Uri ContentProvider { get; }
        
        Uri PutAssociateUser { get; }

        Uri GetApplicationToken { get; }

        Uri VideoRoot { get; }
        
        Uri LiveRoot { get; }

        Uri InvoiceRoot { get; }

        Uri Categories { get; }

        Uri GetUser(long userId);

        Uri PutUser(long userId);
        
        Uri FeaturedContent { get; }

        /// <summary>
        /// The category, sort and filter together pick one content listing.
        /// </summary>
        Uri GetCategoryContent(string categoryName, ResultsSort sort, ResultsFilter filter);

        Uri GetContentById(long id);

        Uri GetSearchByQuery(string query);
        Uri GetSeriesById(long seriesId);
        Uri GetVideosByCastAndCrewMemberId(long id);
        /// <summary>
        /// Pages live channels by index and result size, within the given time window.
        /// </summary>
        Uri GetLiveChannels(int index, int resultSize, DateTime startDateTime, DateTime endDateTime);
        Uri GetInvoice(long id);
    }

    /// <summary>
    /// Sort option
    /// </summary>
    public enum ResultsSort
    {
        /// <summary>
        /// sorted alphabetically
        /// </summary>
        Alphabetic,

        /// <summary>
        /// sorted by popularity
        /// </summary>
        Popularity,

        /// <summary>
        /// sorted by release date
        /// </summary>
        Released
    }

    /// <summary>
    /// Content type filter
    /// </summary>
    public enum ResultsFilter
    {
        /// <summary>
        /// Movie and TV show content
        /// </summary>
        MovieAndTV,

        /// <summary>
        /// Movie content
        /// </summary>
        Movie,

        /// <summary>
        /// TV Show content
        /// </summary>
        TV
    }
}
