namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// One entry of the container service's cache job list; callers only count and pass these on.
    /// </summary>
    public class CacheJob
    {
    }
}
