namespace Microsoft.Xbox.Samples.Video.Models
{
    /// <summary>
    /// A piece of media the user can watch.
    /// </summary>
    public class MediaContentModel : CoreModel
    {
        public string Title { get; set; }
    }
}
