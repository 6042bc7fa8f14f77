using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    /// <summary>
    /// Carries the new initialisation parameters when they change.
    /// </summary>
    public class InitParamsChangedMessage : MessageBase
    {
        /// <summary>
        /// Gets or sets the InitializationParameters.
        /// </summary>
        public IDictionary<string, string> InitializationParameters { get; set; }
    }
}
