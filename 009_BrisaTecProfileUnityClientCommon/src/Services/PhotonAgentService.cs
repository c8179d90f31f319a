using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    /// <summary>
    /// The AppStream photon agent is another product's Windows service; only its presence is asked.
    /// </summary>
    public class PhotonAgentService : IPhotonAgentService
    {
        private const string ServiceName = "PhotonAgent";

        private readonly IServiceManager _serviceManager;

        public PhotonAgentService(IServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        [Log]
        public virtual bool IsInstalled()
        {
            return _serviceManager.IsInstalled(ServiceName);
        }
    }
}
