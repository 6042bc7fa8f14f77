namespace Microsoft.Xbox.Samples.Video.Models
{
    /// <summary>
    /// The base of the app's content models, e.g. a search result.
    /// </summary>
    public class CoreModel
    {
    }
}
