namespace Microsoft.Xbox.Samples.Video.Models
{
    /// <summary>
    /// An episode of a series; presence names the series rather than the episode.
    /// </summary>
    public class EpisodeModel : MediaContentModel
    {
        public string SeriesName { get; set; }
    }
}
