namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Xbox.Samples.Video.Services.Navigation;

    /// <summary>
    /// Message structure that API consumers pass in to invoke the Navigate method.
    /// </summary>
    public class NavigatedMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatedMessage"/> class.
        /// </summary>
        /// <param name="currentPage">The current page.</param>
        public NavigatedMessage(IRefAppNavigationItem currentPage)
        {
            // The page comes straight from the caller and may be null; the constructor does not
            // check it.
            this.RefAppNavigationItem = currentPage;
        }

        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        /// <value>The current page.</value>
        public IRefAppNavigationItem RefAppNavigationItem { get; set; }
    }
}
