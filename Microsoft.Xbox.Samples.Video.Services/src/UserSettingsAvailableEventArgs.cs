using System;
using Microsoft.Xbox.Samples.Video.Services.SignedInGamers;

namespace Microsoft.Xbox.Samples.Video.Services
{
    /// <summary>
    /// Names the gamer whose settings have become available.
    /// </summary>
    public class UserSettingsAvailableEventArgs : EventArgs
    {
        // Gamer for whom this event is raised
        public ISignedInGamer Gamer { get; set; }
    }
}
