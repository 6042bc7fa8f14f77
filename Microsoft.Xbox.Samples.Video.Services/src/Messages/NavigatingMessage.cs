using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Will be sent before navigation to the next page.
    /// </summary>
    public class NavigatingMessage : MessageBase
    {
    }
}
