namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// A message launch execution is cancelled related to a deeplink
    /// </summary>
    public class DeepLinkCanceledMessage : MessageBase
    {
    }
}
