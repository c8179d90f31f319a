using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    /// <summary>
    /// Controls the installed user app service (lwluserapp); the startup program installs it.
    /// </summary>
    public class BrisatecUserAppService : IBrisatecUserAppService
    {
        private const string ServiceName = "lwluserapp";

        private readonly IServiceManager _serviceManager;

        public BrisatecUserAppService(IServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Returns the fixed service name without checking that the service is installed.
        /// </summary>
        public string Name()
        {
            return ServiceName;
        }

        [Log]
        public virtual bool IsInstalled()
        {
            return _serviceManager.IsInstalled(ServiceName);
        }

        [Log]
        public virtual void Start()
        {
            // Start passes a fixed 5000 ms timeout, while Stop takes its timeout from the caller.
            _serviceManager.Start(ServiceName, 5000);
        }

        [Log(Args = true)]
        public virtual void Stop(int timeoutInMs)
        {
            _serviceManager.Stop(ServiceName, timeoutInMs);
        }
    }
}
