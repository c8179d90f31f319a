/*
 * Keeps a client license Windows service in step with the client's settings and a configured
 * install level. Deploy first rewrites the service's .config from the client settings. It then
 * checks the install level against Install, Start and Restart in turn to decide whether to
 * install, stop and start the service. ReverseDeploy stops the service and uninstalls it. Every
 * service call goes through Retry.Action.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using ServiceBootFlag = BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess.ServiceBootFlag;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Service name used by every IsInstalled, Install, Stop, Start and Uninstall call below.
        /// </summary>
        private const string ServiceName =
            "ProuNetClientLicenseService";


        /// <summary>
        /// Executable expected in the destination folder; its config file is this name with
        /// ".config" appended, beside it.
        /// </summary>
        private const string ServiceExeFileName =
                        "BrisaTec.ProfileUnity.Client.License.Service.exe";


        private const string DisplayName =
            "Renvetor Labs Client License Service";


        private const string Description =
            "Manages licensing for ProfileUnity.";

        private readonly IClientSettingsManager _clientSettingsManager;

        private readonly IConfigurationManager _configurationManager;

        private readonly ILogManager _log;

        private readonly IServiceManager _serviceManager;

        public LicenseManager(ILogManager logManager, IConfigurationManager configurationManager,
            IServiceManager serviceManager,
            IClientSettingsManager clientSettingsManager)
        {
            _log = logManager;
            _serviceManager = serviceManager;
            _configurationManager = configurationManager;
            _clientSettingsManager = clientSettingsManager;
        }

        /// <summary>
        /// Each step returns early when its precondition fails, so later steps only run when every
        /// earlier check passed.
        /// </summary>
        [Log]
        public virtual void Deploy(string destinationPath)
        {
            // A null result only logs a warning and skips the config rewrite; installation and
            // start still go ahead.
            var clientSettings = _clientSettingsManager.Get(true, _configurationManager.SourcePathCalculated);
            if (clientSettings == null)
            {
                _log.WriteWarning("clientSettings is null, cannot PROPERLY install license service.");
            }
            else
            {
                var config = Path.Combine(destinationPath, $"{ServiceExeFileName}.config");

                // A missing config file ends Deploy here, so the service is neither installed nor
                // started.
                if (!File.Exists(config))
                {
                    _log.WriteError($"{ServiceExeFileName}.config " + config +
                                    " missing, cannot install license service.");
                    return;
                }

                _log.WriteDebug($"updating {ServiceExeFileName}.config");
                // Runs before any install or start step below.
                BrisatecLicenseServiceExeConfig.Update(clientSettings, config);
            }

            // Below the Install level nothing is installed, stopped or started, even if the
            // service already exists.
            if (!_configurationManager.InstallClientDotNet_ProuNetClientLicenseService.AtLeast(
                InstallFlag.Install))
            {
                _log.WriteDebug(string.Concat(
                    "will not install ProuNetClientLicenseService, InstallClientDotNet_ProuNetClientLicenseService = ",
                    _configurationManager.InstallClientDotNet_ProuNetClientLicenseService));

                return;
            }

            var destinationServiceExeFileNameAndPath = Path.Combine(destinationPath, ServiceExeFileName);
            // Without the executable there is nothing to register, so Deploy stops before touching
            // the service.
            if (!File.Exists(destinationServiceExeFileNameAndPath))
            {
                _log.WriteDebug("will not install ProuNetClientLicenseService, service exe is missing");

                return;
            }

            var exists = _serviceManager.IsInstalled(ServiceName);

            // An already installed service skips only the install; the start and restart steps
            // below still run, so calling Deploy again can restart it.
            if (exists)
            {
                _log.WriteDebug("will not install ProuNetClientLicenseService, is already installed");
            }
            else
            {
                _log.WriteDebug("installing license service");

                // Registers the service to start automatically, pointing at the executable in the
                // destination folder.
                Framework.Common.Retry.Action(_log, 10, 5000, true, () =>
                {
                    _serviceManager.Install(ServiceName, DisplayName, Description,
                        ServiceBootFlag.AutoStart,
                        destinationServiceExeFileNameAndPath,
                        null, null);
                });
            }

            // At the Install level only, the service is installed but left as it is.
            if (!_configurationManager.InstallClientDotNet_ProuNetClientLicenseService.AtLeast(
                InstallFlag.Start))
            {
                _log.WriteDebug(string.Concat(
                    "will not start ProuNetClientLicenseService, InstallClientDotNet_ProuNetClientLicenseService = ",
                    _configurationManager.InstallClientDotNet_ProuNetClientLicenseService));

                return;
            }

            // At the Restart level the service is stopped first, so the start below brings it up
            // fresh.
            if (_configurationManager.InstallClientDotNet_ProuNetClientLicenseService.AtLeast(
                InstallFlag.Restart))
            {
                _log.WriteDebug("attempting to stop ProuNetClientLicenseService");
                Framework.Common.Retry.Action(_log, 10, 1000, true, () =>
                {
                    _serviceManager.Stop(ServiceName,
                        timeoutInMs: _configurationManager.ServiceTimeoutInMs);
                });
            }

            _log.WriteDebug("attempting to start ProuNetClientLicenseService");
            // Reached at both the Start and Restart levels.
            Framework.Common.Retry.Action(_log, 10, 5000, true, () =>
            {
                _serviceManager.Start(ServiceName,
                    timeoutInMs: _configurationManager.ServiceTimeoutInMs);
            });
        }

        /// <summary>
        /// Does nothing when the service is not installed; otherwise it stops the service before
        /// removing it, each step retried.
        /// </summary>
        [Log]
        public virtual void ReverseDeploy()
        {
            _log.WriteDebug("un-installing license service");
            if (_serviceManager.IsInstalled(ServiceName))
            {
                _log.WriteDebug("stopping ProuNetClientLicenseService");
                Framework.Common.Retry.Action(_log, 10, 1000, true, () =>
                {
                    _serviceManager.Stop(ServiceName, _configurationManager.ServiceTimeoutInMs);
                });

                _log.WriteDebug("uninstalling ProuNetClientLicenseService");
                Framework.Common.Retry.Action(_log, 10, 1000, true, () =>
                {
                    _serviceManager.Uninstall(ServiceName
                        , _configurationManager.ServiceTimeoutInMs, true);
                });
            }
        }
    }
}
