/*
 * Registers, reinstalls and removes a Windows service whose files live in an "Elevation" folder
 * under the calculated destination path. The constructor fixes the service's name, display text,
 * executable, auto-start boot flag, folder and config file path. Install repairs the service's XML
 * config file, notes whether the service is already registered, and then runs the installer. It
 * restarts the service only when both of those were true. Uninstall removes the service from the
 * same folder.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    internal class BrisatecElevationService : IBrisatecElevationService     
    {
        /// <summary>
        /// ElevationZip combines this name with the same Elevation folder to rewrite paths in the
        /// file after extracting it.
        /// </summary>
        public const string ConfigFileName = "brisatec_elevation_service.xml";

        private readonly string _configFile;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        private readonly ServiceData _serviceData;
        private readonly IServiceInstaller _serviceInstaller;
        private readonly IXmlFileRepair _xmlFileRepair;

        public BrisatecElevationService(IServiceInstaller serviceInstaller, IConfigurationManager configurationManager, IXmlFileRepair xmlFileRepair)
        {
            _serviceInstaller = serviceInstaller;
            _xmlFileRepair = xmlFileRepair;
            var subFolder = "Elevation";
            // This setting is separate from the InstallElevation flag that ElevationApp and
            // ElevationZip read.
            _installFlag = configurationManager.InstallElevation_BrisatecElevationService;
            _serviceData = new ServiceData
            {
                Name = "lwlelevation",
                DisplayName = "Renvetor Labs Elevation Service",
                Description = "Manages elevation of processes that are authorized based on policy.",
                Exe = "brisatec_elevation_service.exe",
                BootFlag = ServiceBootFlag.AutoStart
            };
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subFolder);
            _configFile = Path.Combine(_destination, ConfigFileName);
        }

        #region IBrisatecElevationService members
        [Log]
        public virtual void Install()
        {
            var repaired = _xmlFileRepair.Repair(_configFile);
            var isInstalled = _serviceInstaller.IsInstalled(_serviceData);
            _serviceInstaller.Install(_serviceData, _destination, _installFlag);
            // A service that was not registered before is left as just installed. An existing one
            // is restarted only if Repair reported a change to the config file.
            if (isInstalled && repaired)
            {
                _serviceInstaller.Restart(_serviceData);
            }
        }
        [Log]
        public virtual void Uninstall()
        {
            _serviceInstaller.Uninstall(_serviceData, _destination, true);        
        }
        #endregion
    }
}
