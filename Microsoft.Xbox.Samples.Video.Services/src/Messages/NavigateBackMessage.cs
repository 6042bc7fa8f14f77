using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Navigation service listens to NavigateBackMessage and navigates back the given number of steps
    /// </summary>
    public class NavigateBackMessage : MessageBase
    {
        public NavigateBackMessage()
        {
            Steps = 1;
        }

        /// <summary>
        /// The step count is not validated here; zero or negative values pass through unchanged.
        /// </summary>
        public NavigateBackMessage(int steps)
        {
            Steps = steps;
        }

        public int Steps { get; set; }
    }
}
