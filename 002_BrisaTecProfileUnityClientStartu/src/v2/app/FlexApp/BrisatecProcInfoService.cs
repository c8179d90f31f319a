/*
 * Works with a service that another component installs. The paths come from the FlexApp folder
 * under the destination path. Configure needs both the install flag and an existing service before
 * it changes the start type, while Unconfigure removes the service and then any registry key left
 * behind.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    /// <summary>
    /// Configures or removes the brisatec_proc_info service under the FlexApp folder.
    /// </summary>
    internal class BrisatecProcInfoService : IBrisatecProcInfoService
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Only Name is set, because this class never installs the service; it only reconfigures or
        /// removes one that already exists.
        /// </summary>
        private readonly ServiceData _serviceData;
        private readonly IServiceInstaller _serviceInstaller;
        
        
        public BrisatecProcInfoService(IRegistryManager registryManager, IServiceInstaller serviceInstaller, IConfigurationManager configurationManager, ILogManager logManager, ICommandLineManager commandLineManager)
        {
            _registryManager = registryManager;
            _serviceInstaller = serviceInstaller;
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            var subfolder = "FlexApp";
            
            _installFlag = configurationManager.InstallFlexApp_BrisatecProcInfoService;
            _serviceData = new ServiceData
            {
                Name = "brisatec_proc_info"
            };
            
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subfolder);
        }
        
        
        [Log]
        public virtual void Configure()
        {
            if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }
            
            if (!_serviceInstaller.IsInstalled(_serviceData))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            // sc config with start= system sets the service's start type to system start. RunAsync
            // does not wait for sc, so the change may not be in place when Configure returns, and
            // its result is not checked.
            _commandLineManager.RunAsync("cmd.exe", $"/C sc config {_serviceData.Name} start= system");
        }


        [Log]
        public virtual void Unconfigure()
        {
            // Unconfigure has no install-flag check, so it always attempts removal from the
            // FlexApp folder.
            _serviceInstaller.Uninstall(_serviceData, _destination);

            // The service key under ControlSet001 is deleted with all its subkeys, and only when
            // it still exists after the uninstall.
            var key = @"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Services\brisatec_proc_info";

            if(_registryManager.HasKey(key))
                _registryManager.DeleteSubKeyTree(key);
        }
    }
}
