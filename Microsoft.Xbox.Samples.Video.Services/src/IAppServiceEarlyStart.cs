namespace Microsoft.Xbox.Samples.Video.Services
{
    /// <summary>
    /// A service that the app starts before every other IAppService, because those use it as they
    /// start.
    /// </summary>
    public interface IAppServiceEarlyStart : IAppService
    {
    }
}
