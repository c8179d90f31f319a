/*
 * Installs and removes the user-app service from the FlexApp folder under the destination path,
 * choosing the 64-bit or 32-bit executable by operating system bitness. Install first repairs
 * brisatec_userapp.xml, then passes the service definition and install flag to the service
 * installer, which does the actual work. It restarts the service only when the service existed
 * beforehand and its config had to be repaired.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    internal class BrisatecUserAppService : IBrisatecUserAppService
    {
        public const string ConfigFileName = "brisatec_userapp.xml";
        private readonly string _configFile;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        /// <summary>
        /// Name, display name, description, executable and AutoStart boot flag are all passed to
        /// IServiceInstaller, which registers the service.
        /// </summary>
        private readonly ServiceData _serviceData;
        private readonly IServiceInstaller _serviceInstaller;
        private readonly IXmlFileRepair _xmlFileRepair;
        
        
        public BrisatecUserAppService(IServiceInstaller serviceInstaller, IConfigurationManager configurationManager, IComputerInfo computerInfo, IXmlFileRepair xmlFileRepair)
        {
            _serviceInstaller = serviceInstaller;
            _xmlFileRepair = xmlFileRepair;
            var subfolder = "FlexApp";

            _installFlag = configurationManager.InstallFlexApp_BrisatecUserAppService;
            _serviceData = new ServiceData
            {
                Name = "lwluserapp",
                DisplayName = "Renvetor Labs Information Service",
                Description = "Manages Application Restrictions, Triggers based on app open / close and real-time elevation requests.",
                Exe = computerInfo.Is64BitOperatingSystem ? "brisatec_userapp_service64.exe" : "brisatec_userapp_service.exe",
                BootFlag = ServiceBootFlag.AutoStart
            };
            
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subfolder);
            _configFile = Path.Combine(_destination, ConfigFileName);
        }
        
        
        [Log]
        public virtual void Install()
        {
            // attempt to repair config file
            var fileWasRepaired = _xmlFileRepair.Repair(_configFile);
            // The installed state is read before Install, so a service created by this call is
            // never restarted; only an existing one could still hold the old config.
            var serviceWasInstalled = _serviceInstaller.IsInstalled(_serviceData);

            // this is always done event if installFlag < .....
            _serviceInstaller.Install(_serviceData, _destination, _installFlag);
            
            if (serviceWasInstalled && fileWasRepaired)
            {
                // restart to ensure the repaired config is loaded
                _serviceInstaller.Restart(_serviceData);
            }
        }


        [Log]
        public virtual void Uninstall()
        {
            // Uninstall has no install-flag check and passes the FlexApp folder as the
            // destination.
            _serviceInstaller.Uninstall(_serviceData, _destination);
        }
    }
}
