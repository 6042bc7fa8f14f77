namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// A message carries no arguments issued when the application is shutting down
    /// </summary>
    public class ApplicationShutdownMessage : MessageBase
    {
    }
}
