using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Open more view
    /// </summary>
    public class OpenMoreViewMessage : MessageBase
    {
       /// <summary>
       /// Carries the data for the more-overflow view. It is read-only after construction.
       /// </summary>
       public OpenMoreViewMessage(MorePageData morePageData)
       {
           this.MorePageData = morePageData;
       }

       /// <summary>
       /// More Page Data
       /// </summary>
       public MorePageData MorePageData
       {
           get;
           private set;
       }
    }
}
