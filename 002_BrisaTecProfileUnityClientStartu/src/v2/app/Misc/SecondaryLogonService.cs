/*
 * Makes sure the secondary logon service, named seclogon, can be started. If the service is
 * installed and its startup type is Disabled, the type is changed to Manual. A service that is not
 * installed, or any other startup type such as Automatic, is left as it is.
 */
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class SecondaryLogonService : ISecondaryLogonService
    {
        public const string ServiceName = "seclogon";

        private readonly ILogManager _logManager;
        private readonly IServiceManager _serviceManager;

        public SecondaryLogonService(
            ILogManager logManager,
            IServiceManager serviceManager)
        {
            _logManager = logManager;
            _serviceManager = serviceManager;
        }

        [LogAttribute]
        public virtual void Configure()
        {
            _logManager.WriteDebug($"servicename : {ServiceName}");

            var serviceIsInstalled = _serviceManager.IsInstalled(ServiceName);

            if (!serviceIsInstalled)
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            var currentMode = _serviceManager.GetStartupType(ServiceName);
            
            _logManager.WriteDebug($"currentMode : {currentMode}");

            // Only Disabled is changed, so an existing Manual or Automatic choice is never
            // overridden.
            if (currentMode != ServiceStartMode.Disabled)
            {
                _logManager.WriteDebug("service not set to disabled, done");
                return;
            }

            _serviceManager.SetStartupType(
                ServiceName, 
                serviceStartMode: ServiceStartMode.Manual);
        }
    }
}
