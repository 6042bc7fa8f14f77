using System;

namespace Microsoft.Xbox.Samples.Video.Controls.MasterPage
{
    /// <summary>
    /// Event argument used to expose 'handled' property to event subscribers
    /// </summary>
    public class HandleableEventArgs : EventArgs
    {
        public HandleableEventArgs()
        {
        }

        /// <summary>
        /// Subscribers set this to true so the code raising the event can tell the event was dealt
        /// with.
        /// </summary>
        public bool Handled { get; set; }
    }
}
