/*
 * Installs, configures, starts and removes the container service whose executable and config live
 * under FlexApp\ContainerService\x64 or x86 below the destination path. Install repairs the config
 * XML, runs the executable with /install when the install flag allows, applies Photon-dependent
 * settings, then sets the run-as account and the startup type. The run-as and startup-type steps
 * re-check that the service exists, so after a failed install they do nothing. Start starts the
 * service with retries and can restart one that already existed. Uninstall removes the service,
 * then removes the filter drivers listed in settings and deletes their .sys files.
 */
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using Microsoft.Win32;
using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using File = System.IO.File;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    /// <summary>
    /// Paths, flag and service identity are fixed in the constructor and no member changes them, so
    /// one instance always targets the same folder and service name.
    /// </summary>
    internal class BrisatecContainerService : IBrisatecContainerService
    {
        /// <summary>
        /// The config is looked up in the bitness-specific destination folder, not in the source
        /// folder.
        /// </summary>
        public const string ConfigFileName = "VirtFsService.dll.config";
        public const string SubFolder = "ContainerService";
        private readonly ICommandLineManager _commandLineManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IPhotonAgentService _photonAgentService;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceInstaller _serviceInstaller;
        private readonly IServiceManager _serviceManager;
        private readonly IVirtFsServiceDllConfig _virtFsServiceExeConfig;
        private readonly IXmlFileRepair _xmlFileRepair;
        private readonly IBrisaTecProfileUnityClientServiceExeCreds _brisaTecProfileUnityClientServiceExeCreds;
        private readonly IDirectoryServicesUtil _directoryServicesUtil;
        /// <summary>
        /// The unmodified source path, used only to locate the credentials file in
        /// ReconfigureServiceRunAs.
        /// </summary>
        private readonly string _source;
        private readonly string _destination;
        private readonly string _configFile;
        /// <summary>
        /// Only Name and Exe are set here, so the Retries and RetryWait that StartService uses come
        /// from ServiceData's own defaults.
        /// </summary>
        private readonly ServiceData _serviceData;


        public BrisatecContainerService(IServiceInstaller serviceInstaller, IConfigurationManager configurationManager,
            IComputerInfo computerInfo, ILogManager logManager, IServiceManager serviceManager,
            ICommandLineManager commandLineManager, IPhotonAgentService photonAgentService,
            IVirtFsServiceDllConfig virtFsServiceExeConfig, IRegistryManager registryManager,
            IXmlFileRepair xmlFileRepair, IBrisaTecProfileUnityClientServiceExeCreds brisaTecProfileUnityClientServiceExeCreds,
            IDirectoryServicesUtil directoryServicesUtil)
        {
            _serviceInstaller = serviceInstaller;
            _logManager = logManager;
            _serviceManager = serviceManager;
            _configurationManager = configurationManager;
            _commandLineManager = commandLineManager;
            _photonAgentService = photonAgentService;
            _virtFsServiceExeConfig = virtFsServiceExeConfig;
            _registryManager = registryManager;
            _xmlFileRepair = xmlFileRepair;
            _brisaTecProfileUnityClientServiceExeCreds = brisaTecProfileUnityClientServiceExeCreds;
            _directoryServicesUtil = directoryServicesUtil;
            var subfolder = Path.Combine("FlexApp", SubFolder);

            // Bitness comes from the operating system, not the running process, so a 32-bit
            // process on 64-bit Windows still uses the x64 folder.
            subfolder = Path.Combine(subfolder, computerInfo.Is64BitOperatingSystem ? "x64" : "x86");

            // One flag, read once here, gates installing, configuring and starting; a later change
            // to the configuration is not seen by this instance.
            _installFlag = _configurationManager.InstallFlexApp_BrisatecContainerService;
            
            _serviceData = new ServiceData
            {
                Name = "BrisatecContainerService",
                Exe = "VirtFsService.exe"
            };

            _source = configurationManager.SourcePathCalculated;
            // Example: with a destination root D on a 64-bit OS, _destination is
            // D\FlexApp\ContainerService\x64 and _configFile is
            // D\FlexApp\ContainerService\x64\VirtFsService.dll.config.
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subfolder);
            _configFile = Path.Combine(_destination, ConfigFileName);
        }
        

        /// <summary>
        /// The config file is repaired before the service is installed, and the run-as and
        /// startup-type settings are applied last because they need the service to exist. The
        /// return value says only whether the config file was repaired, not whether installation
        /// succeeded.
        /// </summary>
        [Log]
        public virtual bool Install()
        {
            // attempt to repair config file
            var fileWasRepaired = _xmlFileRepair.Repair(_configFile);
            var serviceWasInstalled = _serviceInstaller.IsInstalled(_serviceData);
            
            // Photon-based settings and delayed start are set once the service is installed: delayed
            // start is a value in the service's own key, and a key made before the install would
            // count as the installed service.
            InstallService();
            PreInstallConfigureService();
            PostInstallConfigureService();

            return fileWasRepaired;
        }

        
        [Log]
        public virtual void Start(bool restart)
        {
            // The installed state is read before starting. When the service is absent,
            // StartService returns early and no restart is attempted. When it is present and
            // restart is true, it is started and then Restart is called.
            var serviceWasInstalled = _serviceInstaller.IsInstalled(_serviceData);
            _logManager.WriteDebug($"ServiceStart: starting {_serviceData.Name} (restart={restart}, isInstalled={serviceWasInstalled})");
            StartService();

            if (serviceWasInstalled && restart)
            {
                _logManager.WriteDebug($"ServiceStart: restarting {_serviceData.Name} (restart flag is true and service was installed)");
                _serviceInstaller.Restart(_serviceData);
            }
        }


        [Log]
        public virtual void Uninstall()
        {
            // The service is removed first, then the driver services and their files.
            _serviceInstaller.Uninstall(_serviceData, _destination);
            UninstallDrivers();
        }


        [Log]
        public virtual bool IsInstalled()
        {
            return _serviceInstaller.IsInstalled(_serviceData);
        }


        [Log]
        protected virtual void InstallService()
        {
            var file = Path.Combine(_destination, _serviceData.Exe);

            _logManager.WriteDebug($"file : {file}");
            _logManager.WriteDebug($"servicename : {_serviceData.Name}");

            if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            // A missing executable is logged as a warning and install is skipped, not raised as an
            // error.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"file: '{file}' does not exist, done");
                return;
            }

            // An already installed service is left alone, so running Install again never repeats
            // /install.
            if (_serviceInstaller.IsInstalled(_serviceData))
            {
                _logManager.WriteDebug("will not install, service already installed, done");
                return;
            }

            // The executable registers itself through its /install switch, and success is judged
            // afterwards by querying the service, not by the command's output.
            _commandLineManager.RunAndLogOutput(file, "/install");

            // A failed install is logged in upper case and returns without throwing, so Install
            // carries on; PostInstallConfigureService then finds no service and does nothing.
            if (!_serviceInstaller.IsInstalled(_serviceData))
            {
                _logManager.WriteError($"service was not installed, giving up".ToUpper());
                return;
            }
        }


        [Log]
        protected virtual void PreInstallConfigureService()
        {
            // Runs at the Install level whether or not the install just succeeded.
            if (ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
            {
                ConfigureServiceBasedOnPhotonAgent();
            }
        }
        

        [Log]
        protected virtual void PostInstallConfigureService()
        {
            _logManager.WriteDebug($"servicename : {_serviceData.Name}");

            // Uses the service manager's lookup by name; when the service is missing, neither the
            // run-as account nor the startup type is applied.
            if (!_serviceManager.IsInstalled(_serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            ReconfigureServiceRunAs();

            // The Start level gives Automatic startup. Any lower flag, including one that
            // installed the service, leaves it Manual.
            if (ExtensionClass.AtLeast(_installFlag, InstallFlag.Start))
            {
                _serviceManager.SetStartupType(_serviceData.Name, ServiceStartMode.Automatic);
            }
            else
            {
                _serviceManager.SetStartupType(_serviceData.Name, ServiceStartMode.Manual);
            }
        }


        /// <summary>
        /// Applies the run-as account only when the flag, the service's presence and the
        /// RunAsServiceAccount setting all allow it.
        /// </summary>
        [Log]
        protected virtual void ReconfigureServiceRunAs()
        {
            // note that this can ONLY be done at install time because subsequent installs will
            // not be elevated, so we won't be able to read the creds file from C:\Program Files (x86)\Liquidware\ProfileUnity\Tools\app\ClientServices\FlexApp\agent\lwlcontainerservice
            
            if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            if (!_serviceInstaller.IsInstalled(_serviceData))
            {
                _logManager.WriteDebug("service was not installed, done");
                return;
            }

            if (!_configurationManager.InstallFlexApp_BrisatecContainerService_RunAsServiceAccount)
            {
                _logManager.WriteDebug("InstallFlexApp_BrisatecContainerService_RunAsServiceAccount is false, done");
                return;
            }
            
            // Read reports whether the credentials file under the source path exists, and fills
            // the user name, domain and password out values.
            var fileExists = _brisaTecProfileUnityClientServiceExeCreds.Read(_source, true, true, out var userName, out var domain, out var password);

            // create user account if need be
            if (!string.IsNullOrEmpty(domain))
            {
                var username = _serviceInstaller.CombineDomainAndUsername(userName, domain);
                if (!_directoryServicesUtil.UserExists(username))
                {
                    if (password != null) _directoryServicesUtil.CreateUser(username, password);
                }
            }
            
            if (!fileExists)
            {
                _logManager.WriteDebug($".creds file does not exist, done");
                return;
            }
                    
            // Credentials are applied only when the file exists. User name and domain are passed
            // separately here, unlike the combined name used for the account check.
            _serviceInstaller.UpdateServiceCreds(_serviceData, userName, domain, password);
        }


        /// <summary>
        /// Without Photon Agent none of the three settings is applied, and values set by an earlier
        /// run are not reset.
        /// </summary>
        [Log]
        protected virtual void ConfigureServiceBasedOnPhotonAgent()
        {
            if (!_photonAgentService.IsInstalled())
            {
                _logManager.WriteDebug("PhotonAgent is NOT installed, will not update AppstreamMode, will not set delayed start");
                return;
            }
            
            _logManager.WriteDebug("PhotonAgent is installed, updating EnableShellShortcutIconRemotePath, updating AppstreamMode, setting delayed start");
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\Explorer";
            // This is a machine-wide Explorer policy value, not a setting of the container service
            // itself.
            _registryManager.SetValue(key, "EnableShellShortcutIconRemotePath", 1, RegistryValueKind.DWord);

            // AppstreamMode is switched on in the service's config file, and delayed automatic
            // start makes Windows start the service after the other automatic services.
            _virtFsServiceExeConfig.UpdateAppstreamMode(true);
            _serviceManager.SetDelayedStartup(_serviceData.Name, true);
        }



        [Log]
        protected virtual void StartService()
        {
            _logManager.WriteDebug($"servicename : {_serviceData.Name}");

            // Starting needs the Start level; the Install level alone leaves the service stopped.
            if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Start))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            if (!_serviceManager.IsInstalled(_serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            _logManager.WriteDebug($"ServiceStart: invoking _serviceManager.Start for {_serviceData.Name} (with retry)");
            // Start is retried using _serviceData's default count and wait, and each attempt
            // passes ServiceTimeoutInMs to the service manager.
            Retry.Action(_logManager, _serviceData.Retries, _serviceData.RetryWait, false, () => _serviceManager.Start(_serviceData.Name, _configurationManager.ServiceTimeoutInMs));

            // Status is checked after the retries, so a start that did not throw but left the
            // service stopped is still reported. The failure is logged, not thrown.
            if (_serviceManager.GetStatus(_serviceData.Name) != ServiceControllerStatus.Running)
            {
                _logManager.WriteError($"service was not started".ToUpper());
                return;
            }
        }


        [Log]
        protected virtual void UninstallDrivers()
        {
            _logManager.WriteInfo("NOTE THAT FULL UNINSTALL OF CBFLTFS4/CBFSFILTER2017/CBFILTER20/CBFILTER22 REQUIRES A REBOOT");

            // The setting holds one driver name per line. Splitting on both Environment.NewLine
            // and "\n" accepts CRLF and LF text: for example, a\r\nb\n yields a, b and one empty
            // entry.
            var drivers = Settings.Default.UninstallDrivers.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            
            foreach (var driverName in drivers)
            {
                // Blank entries are skipped. Each driver is removed as a service with one attempt,
                // a 1000 ms wait, a 500 ms timeout, a null destination and LogAsError off.
                if(!string.IsNullOrWhiteSpace(driverName))
                    _serviceInstaller.Uninstall(new ServiceData
                    {
                        Name = driverName.Trim(), Retries = 1, RetryWait = 1000, Timeout = 500,
                        LogAsError = false
                    }, null, false);
            }
            
            // The .sys files are deleted only after every listed driver service was asked to
            // uninstall, with a 500 ms pause between the two phases.
            Thread.Sleep(500);

            // try to Delete *.sys
            var driversFolder = Path.Combine(Environment.SystemDirectory, "drivers");

            // This loop also visits blank entries; for an empty name the path becomes
            // drivers\.sys, which TryDeleteFile skips when it does not exist.
            foreach (var driverName in drivers)
            {
                TryDeleteFile(Path.Combine(driversFolder, $"{driverName.Trim()}.sys"));
            }
        }
        

        /// <summary>
        /// Deletion is best effort: a missing file is logged at debug level, and any other failure
        /// becomes a warning, so the remaining driver files are still tried.
        /// </summary>
        [Log(Args = true, EntryOnly = true)]
        protected virtual void TryDeleteFile(string file)
        {
            try
            {
                if(!File.Exists(file))
                {
                    _logManager.WriteDebug($"will not delete file {file}, does not exit");
                    return;
                }
                
                File.Delete(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"error attempting to delete file {file}, error was {ex.Message}");
            }
        }
    }
}
