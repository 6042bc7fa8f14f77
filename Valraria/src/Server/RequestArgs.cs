using Ensemble.Xbox.Support;

namespace Valraria.Server
{
    // request args
    public class RequestArgs
    {
        // the default page size to get from the server
        public const int DEFAULT_PAGE_SIZE = 12;

        public bool Debug = false;
        
        // query args to send to Valraria's endpoint
        public NamedValues QueryArgs = null;

        // body args to send to Valraria's endpoint
        public NamedValues BodyArgs = null;

        // the accept field
        public string AcceptHeader = "application/vnd.valraria.*; version=0.9";

        public int PageIndex = 0;
        /// <summary>
        /// Number of items per page, 12 unless set.
        /// </summary>
        public int PageSize = DEFAULT_PAGE_SIZE;
        /// <summary>
        /// When true, a not-found reply from Valraria is accepted instead of treated as a failure.
        /// </summary>
        public bool TolerateNotFound = false;
        /// <summary>
        /// Requests are signed with OAuth unless this is cleared.
        /// </summary>
        public bool UseOAuth = true;
    }
}
