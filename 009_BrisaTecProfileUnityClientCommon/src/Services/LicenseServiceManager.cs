using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    /// <summary>
    /// Keeps the client license service in force: set to start automatically and running. A
    /// missing service is reported, not installed; the startup program installs it.
    /// </summary>
    public class LicenseServiceManager : ILicenseServiceManager
    {
        private const string ServiceName = "ProuNetClientLicenseService";

        private readonly ILogManager _logManager;
        private readonly IServiceManager _serviceManager;

        public LicenseServiceManager(ILogManager logManager, IServiceManager serviceManager)
        {
            _logManager = logManager;
            _serviceManager = serviceManager;
        }

        [Log]
        public virtual void EnforceInstallation()
        {
            if (!_serviceManager.IsInstalled(ServiceName))
            {
                _logManager.WriteWarning(ServiceName + " is not installed");
                return;
            }

            // The startup type is set before the start is attempted, so the service is set to
            // start automatically even if the start below fails.
            if (_serviceManager.GetStartupType(ServiceName) != ServiceStartMode.Automatic)
            {
                _logManager.WriteDebug(ServiceName + " startup type set to automatic");
                _serviceManager.SetStartupType(ServiceName, ServiceStartMode.Automatic);
            }

            // Any state other than Running, such as Stopped, StartPending or Paused, leads to a
            // start with a 5000 ms timeout.
            if (_serviceManager.GetStatus(ServiceName) != ServiceControllerStatus.Running)
            {
                _logManager.WriteDebug(ServiceName + " is not running, starting it");
                _serviceManager.Start(ServiceName, 5000);
            }
        }
    }
}
