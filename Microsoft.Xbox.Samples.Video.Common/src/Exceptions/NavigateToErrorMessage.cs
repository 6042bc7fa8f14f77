/*
 * Wraps an ErrorData payload in an MVVM Light message for delivery through the messenger.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Exceptions
{
    using GalaSoft.MvvmLight.Messaging;

    public class NavigateToErrorMessage : MessageBase
    {
        public NavigateToErrorMessage(ErrorData data)
        {
            this.Data = data;
        }

        public ErrorData Data { get; set; }
    }
}
