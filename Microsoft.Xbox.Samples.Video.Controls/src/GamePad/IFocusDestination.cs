namespace Microsoft.Xbox.Samples.Video.Controls.GamePad
{
    /// <summary>
    /// A control that takes gamepad focus when navigation puts focus on it, and passes it on to
    /// the right element inside.
    /// </summary>
    public interface IFocusDestination
    {
        bool Focus();
    }
}
