namespace Microsoft.Xbox.Samples.Video.Common
{
    /// <summary>
    /// Marks a class or interface that the app's start-up must not register with IoC: such objects
    /// are created per use, e.g. one per gamer or per page.
    /// </summary>
    public interface IDoNotRegister
    {
    }
}
