namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    using System;
    using Microsoft.Xbox.Samples.Video.Services.Navigation;

    /// <summary>
    /// Represents a navigate to page message.
    /// </summary>
    public class NavigateToMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the NavigateToMessage class.
        /// </summary>
        /// <param name="pageSourceUri">The page source.</param>
        public NavigateToMessage(Uri pageSourceUri)
        {
            this.PageSourceUri = pageSourceUri;
        }

        /// <summary>
        /// Initializes a new instance of the NavigateToMessage class.
        /// </summary>
        /// <param name="pageSourceUri">The page source.</param>
        /// <param name="data">Data passed with navigation.</param>
        public NavigateToMessage(Uri pageSourceUri, Object data)
        {
            this.PageSourceUri = pageSourceUri;
            this.Data = data;
        }

        /// <summary>
        /// Gets or sets the page source uri.
        /// </summary>
        public Uri PageSourceUri { get; set; }

        /// <summary>
        /// Gets or sets the navigation data.
        /// </summary>
        public Object Data { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current page is replaced.
        /// </summary>
        /// <remarks>This value is typically true for the page that cannot serve anything, e.g. page at URI is removed on the cloud.</remarks>
        public bool ReplaceCurrentPage { get; set; }
    }
}
