using BrisaTec.ProfileUnity.Client.License.Service.Framework;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    /// <summary>
    /// The licence service as the runners host it (a windows service, or the /debug console).
    /// </summary>
    public interface ILicenseService : IService
    {
    }
}
