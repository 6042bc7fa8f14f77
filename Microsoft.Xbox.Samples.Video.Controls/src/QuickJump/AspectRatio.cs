namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    /// <summary>
    /// The screen's aspect ratio; QuickJump goes to the visual state of the same name.
    /// </summary>
    public enum AspectRatio
    {
        Unknown,
        SixteenByNine,
        FourByThree,
        Other
    }
}
