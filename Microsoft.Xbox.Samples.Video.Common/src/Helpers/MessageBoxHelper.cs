/*
 * Collects the title, text, icon and button labels for a GamerServices MessageBox and opens it
 * asynchronously. Show picks the OpenAsync overload: with Kinect input and an engaged user it
 * passes that user's tracking ID, otherwise only a player index.
 */
namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.GamerServices;

    public class MessageBoxHelper
    {
        public MessageBoxHelper()
        {
            // Starts with an empty button list, so Show throws until at least one label is added.
            this.ButtonStrings = new List<string>();
            this.Icon = MessageBoxIcon.None;
        }

        public string Title { get; set; }

        public string Text { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public List<string> ButtonStrings { get; set; }

        public void Show(int playerIndex)
        {
            // A null or empty Title or Text, or no button labels, throws InvalidOperationException
            // before any box is built.
            if (string.IsNullOrEmpty(this.Title) || string.IsNullOrEmpty(this.Text) || this.ButtonStrings.Count == 0)
            {
                throw new System.InvalidOperationException("Title, Text, and at least one button string must be set!");
            }

            var messageBox = new MessageBox
                                 {
                                     Title = this.Title, 
                                     Text = this.Text, 
                                     Icon = this.Icon, 
                                     Buttons = this.ButtonStrings
                                 };

            if (Microsoft.Xbox.Input.Kinect.CurrentInputModality == Microsoft.Xbox.Input.InputModality.Kinect &&
                Microsoft.Xbox.Input.Kinect.EngagedUserInformation != null)
            {
                // The engaged user's own player index is used unless it equals 254, in which case
                // the caller's playerIndex goes with the tracking ID.
                if (Microsoft.Xbox.Input.Kinect.EngagedUserInformation.PlayerIndex != 254)
                {
                    messageBox.OpenAsync(Microsoft.Xbox.Input.Kinect.EngagedUserInformation.TrackingId, Microsoft.Xbox.Input.Kinect.EngagedUserInformation.PlayerIndex);
                }
                else
                {
                    messageBox.OpenAsync(Microsoft.Xbox.Input.Kinect.EngagedUserInformation.TrackingId, playerIndex);
                }
            }
            else
            {
                messageBox.OpenAsync(playerIndex);
            }
        }

        /// <summary>
        /// Defaults to player index 0.
        /// </summary>
        public void Show()
        {
            this.Show(0);
        }
    }
}
