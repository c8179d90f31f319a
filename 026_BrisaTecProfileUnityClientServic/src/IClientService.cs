using BrisaTec.ProfileUnity.Client.Service.Framework;

namespace BrisaTec.ProfileUnity.Client.Service
{
    /// <summary>
    /// The client service as the runners host it (a windows service, or the /debug console).
    /// </summary>
    internal interface IClientService : IService
    {
    }
}
