/*
 * Runs one pass of the profile client for the current session phase. It loads the configuration
 * list, either cached or read fresh, and evaluates each configuration's filters. Every
 * configuration that passes is sent to the logon, postflight or logoff module sequence chosen by
 * the settings flags. A single settings manager supplies the phase flags, the process mode and the
 * set of allowed modules, and every module step checks that set through CanRunModule. A splash
 * client shows progress per module and is killed in a finally block. After all configurations,
 * file caches are pruned using totals over the whole list, and the postflight manager's Write is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.LegacyReader;
using BrisaTec.ProfileUnity.Client.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.TokenTranslator;
using BrisaTec.ProfileUnity.Client.Module;
using BrisaTec.ProfileUnity.Client.Module.AppRestrictions;
using BrisaTec.ProfileUnity.Client.Module.Elevation;
using BrisaTec.ProfileUnity.Client.Module.FolderRedirection;
using BrisaTec.ProfileUnity.Client.Module.Fonts;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.ProfileUnity.Client.Module.Ini;
using BrisaTec.ProfileUnity.Client.Module.InternetExplorer;
using BrisaTec.ProfileUnity.Client.Module.InternetProxy;
using BrisaTec.ProfileUnity.Client.Module.Inventory;
using BrisaTec.ProfileUnity.Client.Module.MessageBox;
using BrisaTec.ProfileUnity.Client.Module.OfficeFileLocations;
using BrisaTec.ProfileUnity.Client.Module.OfficeOptions;
using BrisaTec.ProfileUnity.Client.Module.Outlook;
using BrisaTec.ProfileUnity.Client.Module.PathConfig;
using BrisaTec.ProfileUnity.Client.Module.Portability;
using BrisaTec.ProfileUnity.Client.Module.Printer;
using BrisaTec.ProfileUnity.Client.Module.PrinterInstall;
using BrisaTec.ProfileUnity.Client.Module.RDP_Client;
using BrisaTec.ProfileUnity.Client.Module.Reg;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts;
using BrisaTec.ProfileUnity.Client.Module.ThinApp;
using BrisaTec.ProfileUnity.Client.Module.VirtualDisks;
using BrisaTec.ProfileUnity.Client.Module.WindowsOptions;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Module.FileAssociationBackup;
using BrisaTec.ProfileUnity.Client.MiscWork;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.AzureCommon;
using Path = System.IO.Path;



namespace BrisaTec.ProfileUnity.Client
{
    /// <summary>
    /// Holds no state of its own except the _resetLogging flag; all work goes to injected modules
    /// and managers, and the virtual methods let a derived class replace single phases.
    /// </summary>
    class ConfigureComputer : IConfigureComputer
    {
        /// <summary>
        /// Set the first time ResetLogging reconfigures logging, so that when several
        /// configurations match in one run only the first one rewrites the log settings; nothing in
        /// this class clears it.
        /// </summary>
        bool _resetLogging;
        readonly IAdministrativeTemplateModule _administrativeTemplateModule;
        readonly IApplicationLauncherModule _applicationLauncherModule;
        readonly IAppRestrictionsModule _appRestrictionsModule;
        readonly IConfigurationFileReader _configurationFileReader;
        readonly IDriveMappingModule _driveMappingModule;
        readonly IElevationModule _elevationModule;
        readonly IEnvironmentVariableModule _environmentVariableModule;
        readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        readonly IInternetExplorerModule _explorerModule;
        readonly IFileAssociationModule _fileAssociationModule;
        readonly IOfficeFileLocationsModule _fileLocationsModule;
        readonly ICloudFileSystemReadOnly _fileSystem;
        readonly IFlexAppDiaModule _flexAppDiaModule;
        readonly IFolderRedirectionModule _folderRedirectionModule;
        readonly IIniModule _iniModule;
        readonly IInventoryModule _inventoryModule;
        readonly ILogManager _logManager;
        readonly IMacroTranslator _macroTranslator;
        readonly IMessageBoxModule _messageBoxModule;
        readonly IModuleErrorHandler _moduleErrorHandler;
        readonly IOfficeOptionsModule _officeOptionsModule;
        readonly IOutlookModule _outlookModule;
        readonly IPathModule _pathModule;
        readonly IPortabilityModule _portabilityModule;
        readonly IPostFlightManager _postFlightManager;
        readonly IPrinterModule _printerModule;
        readonly IPrinterInstallModule _printerInstallModule;
        readonly IProfileCleanupModule _profileCleanupModule;
        /// <summary>
        /// Started by ProcessLogon and ProcessLogoff for each configuration, and killed once at the
        /// end of Run, including after an exception.
        /// </summary>
        readonly ISplashClient _splashClient;
        readonly IInternetProxyModule _proxyModule;
        readonly IRDPClientModule _rdpModule;
        readonly IRegistryModule _registryModule;
        readonly IRegistryRedirectionModule _registryRedirectionModule;
        readonly IRegistryModuleLocalBackup _registryModuleLocalBackup;
        /// <summary>
        /// Source of every decision in this class: the phase flags (IsLogon, IsPostflight,
        /// IsLogoff, InitialLogon), whether this process is the async module runner, whether
        /// caching is on, and the list of modules allowed to run.
        /// </summary>
        readonly ISettingsManager _settingsManager;
        readonly IShortcutModule _shortcutModule;
        readonly IThinAppModule _thinAppModule;
        readonly ITriggerPointsModule _triggerPointsModule;
        readonly IVirtualDiskModule _virtualDiskModule;
        readonly IWindowsOptionsModule _windowsOptionsModule;
        readonly IBrisatecUserAppXmlModule _brisatecUserAppXmlModule;
        /// <summary>
        /// Shared by all configurations; Run clears it before each configuration runs, so extra
        /// paths from one configuration do not carry into the next.
        /// </summary>
        readonly ISecondaryPath _secondaryPath;
        readonly IAppstreamAppModule _appstreamAppModule;
        readonly IRegistryPermsManager _registryPermsManager;
        readonly IMsixAppModule _msixAppModule;
        /// <summary>
        /// Receives the storage-type modules that the main logon process hands off instead of
        /// running them itself.
        /// </summary>
        readonly IAsyncModuleManager _asyncModuleManager;
        readonly IAppvModule _appvModule;
        readonly IFileAssociationBackup _fileAssociationBackup;
        readonly IMiscWork _miscWork;
        readonly IProuNetClientService _prouNetClientService;
        readonly IFontsModule _fontsModule;
        /// <summary>
        /// Keeps filter results per configuration file across LoadCache, EvaluateAll and SaveCache;
        /// Process is then asked about single filters.
        /// </summary>
        readonly IFilterManager _filterManager;
        readonly IConfigureExe _configureExe;
        readonly IComputerInfo _computerInfo;
        readonly IConfigManager _configManager;
        readonly IAzureTenants _azureTenants;
        readonly IUserDefinedScriptModule _userDefinedScriptModule;
        readonly IFlexAppOneModule _flexAppOneModule;
        readonly IFlusherExe _flusherExe;
        readonly IFileCache _fileCache;

        /// <summary>
        /// Assigns each injected dependency to its field and does nothing else, so the object is
        /// ready for Run once constructed.
        /// </summary>
        public ConfigureComputer(
            ILogManager logManager,
            ICloudFileSystemReadOnly fileSystem,
            ISettingsManager settingsManager,
            IPostFlightManager postFlightManager,
            ISplashClient splashClient,
            IEnvironmentVariableTranslator environmentVariableTranslator,
            IMacroTranslator macroTranslator,
            IConfigurationFileReader configurationFileReader,
            IDriveMappingModule driveMappingModule,
            IEnvironmentVariableModule environmentVariableModule,
            IRegistryModule registryModule,
            IRegistryRedirectionModule registryRedirectionModule,
            IRegistryModuleLocalBackup registryModuleLocalBackup,
            IAdministrativeTemplateModule administrativeTemplateModule,
            IPortabilityModule portabilityModule,
            ITriggerPointsModule triggerPointsModule,
            IAppRestrictionsModule appRestrictionsModule,
            IApplicationLauncherModule applicationLauncherModule,
            IProfileCleanupModule profileCleanupModule,
            IVirtualDiskModule virtualDiskModule,
            IFlexAppDiaModule flexAppDiaModule,
            IElevationModule elevationModule,
            IPrinterModule printerModule,
            IPrinterInstallModule printerInstallModule,
            IFileAssociationModule fileAssociationModule,
            IMessageBoxModule messageBoxModule,
            IModuleErrorHandler moduleErrorHandler,
            IIniModule iniModule,
            IWindowsOptionsModule windowsOptionsModule,
            IShortcutModule shortcutModule,
            IPathModule pathModule,
            IRDPClientModule rdpModule,
            IInternetExplorerModule explorerModule,
            IInternetProxyModule proxyModule,
            IOfficeOptionsModule officeOptionsModule,
            IOfficeFileLocationsModule fileLocationsModule,
            IOutlookModule outlookModule,
            IInventoryModule inventoryModule,
            IThinAppModule thinAppModule,
            IFolderRedirectionModule folderRedirectionModule,
            IBrisatecUserAppXmlModule brisatecUserAppXmlModule,
            ISecondaryPath secondaryPath,
            IAppstreamAppModule appstreamAppModule,
            IRegistryPermsManager registryPermsManager,
            IMsixAppModule msixAppModule,
            IAsyncModuleManager asyncModuleManager,
            IAppvModule appvModule,
            IFileAssociationBackup fileAssociationBackup,
            IMiscWork miscWork,
            IProuNetClientService prouNetClientService,
            IFontsModule fontsModule,
            IFilterManager filterManager,
            IConfigureExe configureExe,
            IComputerInfo computerInfo,
            IConfigManager configManager,
            IAzureTenants azureTenants,
            IUserDefinedScriptModule userDefinedScriptModule,
            IFlexAppOneModule flexAppOneModule,
            IFlusherExe flusherExe,
            IFileCache fileCache)
        {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _settingsManager = settingsManager;
            _postFlightManager = postFlightManager;
            _splashClient = splashClient;
            _environmentVariableTranslator = environmentVariableTranslator;
            _macroTranslator = macroTranslator;
            _configurationFileReader = configurationFileReader;
            _driveMappingModule = driveMappingModule;
            _environmentVariableModule = environmentVariableModule;
            _registryModule = registryModule;
            _registryRedirectionModule = registryRedirectionModule;
            _registryModuleLocalBackup = registryModuleLocalBackup;
            _administrativeTemplateModule = administrativeTemplateModule;
            _portabilityModule = portabilityModule;
            _triggerPointsModule = triggerPointsModule;
            _appRestrictionsModule = appRestrictionsModule;
            _applicationLauncherModule = applicationLauncherModule;
            _profileCleanupModule = profileCleanupModule;
            _virtualDiskModule = virtualDiskModule;
            _flexAppDiaModule = flexAppDiaModule;
            _elevationModule = elevationModule;
            _printerModule = printerModule;
            _printerInstallModule = printerInstallModule;
            _fileAssociationModule = fileAssociationModule;
            _messageBoxModule = messageBoxModule;
            _moduleErrorHandler = moduleErrorHandler;
            _iniModule = iniModule;
            _windowsOptionsModule = windowsOptionsModule;
            _shortcutModule = shortcutModule;
            _pathModule = pathModule;
            _rdpModule = rdpModule;
            _explorerModule = explorerModule;
            _proxyModule = proxyModule;
            _officeOptionsModule = officeOptionsModule;
            _fileLocationsModule = fileLocationsModule;
            _outlookModule = outlookModule;
            _inventoryModule = inventoryModule;
            _thinAppModule = thinAppModule;
            _folderRedirectionModule = folderRedirectionModule;
            _brisatecUserAppXmlModule = brisatecUserAppXmlModule;
            _secondaryPath = secondaryPath;
            _appstreamAppModule = appstreamAppModule;
            _msixAppModule = msixAppModule;
            _appvModule = appvModule;
            _registryPermsManager = registryPermsManager;
            _asyncModuleManager = asyncModuleManager;
            _fileAssociationBackup = fileAssociationBackup;
            _miscWork = miscWork;
            _prouNetClientService = prouNetClientService;
            _fontsModule = fontsModule;
            _filterManager = filterManager;
            _configureExe = configureExe;
            _computerInfo = computerInfo;
            _configManager = configManager;
            _azureTenants = azureTenants;
            _userDefinedScriptModule = userDefinedScriptModule;
            _flexAppOneModule = flexAppOneModule;
            _flusherExe = flusherExe;
            _fileCache = fileCache;
        }


        /// <summary>
        /// Writes one debug line and touches no other dependency.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        public virtual void NoOp()
        {
            _logManager.WriteDebug("NoOp");
        }


        /// <summary>
        /// Runs the current phase over every configuration in list order. Exceptions from any step
        /// reach the caller; the finally block only makes sure the splash window is closed.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        public virtual void Run()
        {
            try
            {
                var configurationInfos = default(List<ConfigurationInfo>);


                // With caching on, only a logon run refreshes the cache, passing the ini path and
                // the InitialLogon flag; postflight and logoff runs read whatever was cached last.
                if (_settingsManager.Cache)
                {
                    if (_settingsManager.IsLogon)
                    {
                        _configManager.Cache(_settingsManager.Ini, _settingsManager.InitialLogon);
                    }

                    configurationInfos = _configManager.GetCachedConfigurations(_settingsManager.Ini);
                }
                else
                {
                    // Without caching, every phase reads the configurations fresh from the ini
                    // path.
                    configurationInfos = _configManager.GetConfigurations(_settingsManager.Ini);
                }

                // The delay applies only in postflight mode and only when it is positive; it
                // blocks this thread before any configuration work, so 5000 stalls the run for
                // five seconds.
                if (_settingsManager.Mode == ConfigurationMode.Postflight && _settingsManager.PostflightDelayInMs > 0)
                {
                    _logManager.WriteDebug(string.Format("_settingsManager.PostflightDelayInMs : {0}, delaying...", _settingsManager.PostflightDelayInMs));
                    System.Threading.Thread.Sleep(_settingsManager.PostflightDelayInMs);
                }

                // True when any loaded configuration, filtered or not, has virtual disks, FlexApp
                // DIA, FlexApp One or MSIX items; AppV and Appstream items do not count. It is
                // computed before any filter runs, so a configuration that later fails its filter
                // still affects this flag.
                var anyStorageModules = configurationInfos.Any(x => x.Configuration.VirtualDisks.Count > 0 ||
                                                                    x.Configuration.FlexAppDias.Count > 0 ||
                                                                    x.Configuration.FlexAppOnes.Count > 0 ||
                                                                    x.Configuration.MsixApps.Count > 0);

                if (_settingsManager.InitialLogon)
                {
                    // Runs once per run, before any configuration's modules, and only on the
                    // initial logon.
                    _miscWork.Logon(anyStorageModules);
                }

                if (_settingsManager.IsLogoff)
                {
                    // LogoffPre runs once before any configuration's logoff modules; LogoffPost,
                    // below, runs once after all of them.
                    _miscWork.LogoffPre(anyStorageModules);
                }


                // Counts down the configurations still to run. With three configurations that all
                // pass their filters, the phase methods receive 2, 1 and 0. Only configurations
                // that run decrement it, so a skipped one leaves the value for the next.
                var iniCount = configurationInfos.Count - 1;

                foreach (var ci in configurationInfos)
                {
                    _logManager.WriteDebug("Processing configuration: " + ci.Configuration.Name + ", " + ci.FileNameAndPath);
                    LogConfigurationCounts(ci.Configuration);

                    var requireGroupMembershipFilter = default(Filter);
                    // Turns the RequireGroupMembership setting into an ordinary filter with one
                    // GroupMembership-is rule and every machine-class, event, OS and connection
                    // flag set, so it is evaluated and cached like the configuration's own
                    // filters. Nothing is added when GroupName is null or empty, even when
                    // membership is required.
                    if (ci.Configuration.RequireGroupMembership && !String.IsNullOrEmpty(ci.Configuration.GroupName))
                    {
                        requireGroupMembershipFilter = new Filter
                        {
                            Id = "requireGroupMembershipFilter",
                            Name = "requireGroupMembershipFilter",
                            RuleAggregate = FilterRuleAggregateType.And,
                            MachineClasses = MachineClassFlag.All,
                            SystemEvents = SystemEventFlag.All,
                            OperatingSystems = OperatingSystemFlag.All,
                            Connections = ConnectionFlag.All,
                            FilterRules = new List<FilterRule> {
                                new FilterRule {
                                    ConditionType = FilterConditionType.GroupMembership,
                                    MatchType = FilterMatchType.Is,
                                    Value = ci.Configuration.GroupName
                                }
                            }
                        };
                        // Adding it to Filters, not only keeping the local reference, is what lets
                        // EvaluateAll below compute and cache its result before Process asks for
                        // it.
                        ci.Configuration.Filters.Add(requireGroupMembershipFilter);
                    }

                    //cache filter results
                    _filterManager.LoadCache(_fileSystem.Path.GetFileName(ci.FileNameAndPath));
                    // Filter results are cached per configuration file name: LoadCache restores
                    // earlier results for that file, then EvaluateAll evaluates every filter in
                    // the list, including the group-membership filter added above.
                    _filterManager.EvaluateAll(ci.Configuration.Filters);

                    // Only the main logon process writes the cache. Deelevated portability runs,
                    // the async module process and postflight runs evaluate filters but leave the
                    // saved cache unchanged. The final else message mentions only IsLogon but also
                    // covers the async and postflight cases.
                    if(_settingsManager.PortabilityDeelevate)
                    {
                        _logManager.WriteDebug("PortabilityDeelevate == true, will not perform FilterManager.SaveCache");
                    }
                    else if (_settingsManager.IsLogon && !_settingsManager.AsyncModule && !_settingsManager.IsPostflight)
                    {
                        _filterManager.SaveCache(_fileSystem.Path.GetFileName(ci.FileNameAndPath));
                    }
                    else
                    {
                        _logManager.WriteDebug("IsLogon == false, will not perform FilterManager.SaveCache");
                    }

                    // The group requirement is checked first, and when it fails the
                    // configuration's own filter is not consulted. Either failure skips every
                    // module for this configuration and leaves iniCount unchanged.
                    if (requireGroupMembershipFilter != null && !_filterManager.Process(requireGroupMembershipFilter))
                    {
                        _logManager.WriteDebug("requireGroupMembershipFilter is false, will not run configuration, next.");
                    }
                    else if (ci.Configuration.EnableFilter && !_filterManager.Process(ci.Configuration.Filter))
                    {
                        _logManager.WriteDebug("EnableFilter is true and Filter is false, will not run configuration, next.");
                    }
                    else
                    {
                        // Cleared and refilled for each configuration that runs, so modules see
                        // only this configuration's DIA and portability secondary paths.
                        _secondaryPath.ClearCache();
                        _secondaryPath.AddExtraPaths(ci.Configuration.FlexAppDiaAndPortabilitySecondaryPaths);
                        // Runs for every configuration that passes, before any phase, and does not
                        // depend on the allowed-module set.
                        _windowsOptionsModule.UpdateOptions(ci.Configuration.WindowsOptions, ci.Configuration, _logManager);

                        if (_settingsManager.InitialLogon)
                        {
                            // Only on initial logon; ResetLogging itself makes sure the reset
                            // happens at most once per run.
                            ResetLogging(ci);
                        }

                        // The three phase flags are checked independently, so a run flagged for
                        // more than one phase runs each one in the order logon, postflight, logoff
                        // for the same configuration.
                        if (_settingsManager.IsLogon)
                        {
                            ProcessLogon(ci.Configuration, iniCount);
                        }

                        if (_settingsManager.IsPostflight)
                        {
                            ProcessPostLogon(ci.Configuration);
                        }
                        if (_settingsManager.IsLogoff)
                        {
                            ProcessLogoff(ci.Configuration, iniCount);
                        }

                        iniCount--;
                    }
                }

                if (_settingsManager.IsLogoff)
                {
                    // Runs once after all configurations, even when every configuration was
                    // filtered out.
                    _miscWork.LogoffPost();
                }


                // Totals are summed over all loaded configurations, including ones skipped by
                // filters, so items in a skipped configuration still keep their cache folder from
                // being cleaned.
                var totalFlexAppOneCount = configurationInfos.Sum(x => x.Configuration.FlexAppOnes.Count);
                var totalMsixAppCount = configurationInfos.Sum(x => x.Configuration.MsixApps.Count);
                var totalAppVAppCount = configurationInfos.Sum(x => x.Configuration.AppvApps.Count);
                var totalUserDefinedScripts = configurationInfos.Sum(x => x.Configuration.UserDefinedScripts.Count);

                CleanFileCache(totalFlexAppOneCount, totalMsixAppCount, totalAppVAppCount, totalUserDefinedScripts);


                var totalFlexAppDiaCount = configurationInfos.Sum(x => x.Configuration.FlexAppDias.Count);
                // The DIA cache is handled apart from the other caches, by the DIA module's own
                // ClearCache.
                CleanDiaFileCache(totalFlexAppDiaCount);
                
                // Called once per run, after every configuration and the cache cleanup, and
                // skipped if an earlier step throws.
                _postFlightManager.Write();
            }
            finally
            {
                // Runs on every exit path, so the splash process is closed even when a module
                // throws; the exception still propagates.
                _splashClient.Kill();
            }
        }


        /// <summary>
        /// Treats a path as local when the URI parsed from it has an empty host. A drive path such
        /// as C:\data parses to a file URI with no host and returns true; a UNC path such as
        /// \\server\share parses with host "server" and returns false. The decision is written to
        /// the debug log.
        /// </summary>
        private bool IsLocalPath(string path)
        {
            var localDrive = true;
            Uri uri;
            Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri);

            if (uri.Host.Equals(String.Empty))
                _logManager.WriteDebug("IsLocal");
            else
            {
                _logManager.WriteDebug("IsNOTLocal");
                localDrive = false;
            }

            _logManager.WriteDebug(String.Format("localDrive : {0}", localDrive));
            return localDrive;
        }


        /// <summary>
        /// Always reads the configurations fresh through the config manager, never through the
        /// cache that Run can use, and returns only the Configuration objects. A null argument
        /// falls back to the ini path from settings.
        /// </summary>
        [Log]
        public virtual List<Common.Model.Configuration> GetConfigurations(string iniPath = null)
        {
            return _configManager.GetConfigurations(iniPath ?? _settingsManager.Ini).Select(x => x.Configuration).ToList();
        }

        
        /// <summary>
        /// Runs the postflight pass for one configuration. Each module is gated by CanRunModule
        /// and, for most, by a non-empty item list; EnvironmentVariables and WindowsOptions run
        /// whenever allowed, even with no items. This pass sends no splash progress. Errors that
        /// modules collect are shown once at the end.
        /// </summary>
        [Log]
        protected virtual void ProcessPostLogon(Common.Model.Configuration configuration)
        {
            if (CanRunModule(Model.Module.EnvironmentVariables))
            {
                _logManager.WriteInfo("Running module EnvironmentVariables...");
                // Takes no items from the configuration, unlike its logon counterpart.
                _environmentVariableModule.PostLogon();
            }

            if (CanRunModule(Model.Module.ApplicationLauncher) && configuration.ApplicationLaunchers.Count > 0)
            {
                _logManager.WriteInfo("Running module ApplicationLauncher...");
                // Application launchers run here with the After timing; ProcessLogon runs the same
                // list with the During timing.
                _applicationLauncherModule.Logon(configuration.ApplicationLaunchers, AppLauncherTimingType.After, configuration.FileNameAndPath);
            }

            if (CanRunModule(Model.Module.DriveMapping) && configuration.DriveMappings.Count > 0)
            {
                _logManager.WriteInfo("Running module DriveMapping...");
                _driveMappingModule.PostLogon(configuration.DriveMappings);
            }

            if (CanRunModule(Model.Module.Registry) && configuration.Registries.Count > 0)
            {
                _logManager.WriteInfo("Running module Registry...");
                _registryModule.PostLogon(configuration.Registries, configuration.FileNameAndPath);
            }

            if (CanRunModule(Model.Module.AdministrativeTemplate) && configuration.AdministrativeTemplateRegistries.Count > 0)
            {
                _logManager.WriteInfo("Running module AdministrativeTemplate...");
                _administrativeTemplateModule.PostLogon(configuration.AdministrativeTemplateRegistries, configuration.FileNameAndPath);
            }

            if (CanRunModule(Model.Module.Printers) && configuration.Printers.Count > 0)
            {
                // Printer mapping is skipped when the session user is the client service's own
                // account, the same check ProcessLogon makes.
                if (_prouNetClientService.IsUserSameAsService())
                {
                    _logManager.WriteDebug("current user is the same as client service user, will not run printer module");
                }
                else
                {
                    _logManager.WriteInfo("Running module Printers...");
                    _printerModule.PostLogon(configuration.Printers, configuration.Options.RestartSpooler, configuration.Options.PrinterRefresh, configuration.FileNameAndPath);
                }
            }

            if (CanRunModule(Model.Module.PortabilitySettings) && configuration.PortabilitySettings.Count > 0)
            {
                _logManager.WriteInfo("Running module PortabilitySettings...");
                // Passes the whole configuration together with the mapped-drive and desktop
                // refresh options; the logon call also passes the file path.
                _portabilityModule.PostLogon(configuration, configuration.Options.MappedDriveRefresh, configuration.Options.DesktopRefresh);
            }

            if (CanRunModule(Model.Module.FileAssociationBackup) && configuration.Options.UserFileAssociations)
            {
                _logManager.WriteInfo("Running module File Association Backup...");
                // Gated by the UserFileAssociations option instead of an item count, and the
                // option is passed through to the module.
                _fileAssociationBackup.PostLogon(configuration.Options.UserFileAssociations);
            }

            if (CanRunModule(Model.Module.FileAssociations) && configuration.FileAssociations.Count > 0)
            {
                _logManager.WriteInfo("Running module FileAssociations...");
				_fileAssociationModule.PostLogon(configuration.FileAssociations);
            }

            if (CanRunModule(Model.Module.Shortcuts) && configuration.Shortcuts.Count > 0)
            {
                _logManager.WriteInfo("Running module Shortcuts...");
                _shortcutModule.PostLogon(configuration.Shortcuts);
            }

            if (CanRunModule(Model.Module.InternetExplorer) && configuration.InternetExplorers.Count > 0)
            {
                _logManager.WriteInfo("Running module Internet Explorer...");
                _explorerModule.PostLogon(configuration.InternetExplorers);
            }

            if (CanRunModule(Model.Module.WindowsOptions))
            {
                _logManager.WriteInfo("Running module WindowsOptions...");
                _windowsOptionsModule.PostLogon(configuration);
            }

            // Shows any errors collected by the modules above, after the last module has run.
            _moduleErrorHandler.DisplayErrors();
        }


        /// <summary>
        /// Runs the logon pass for one configuration in a fixed order and reports splash progress
        /// per module. Each block is gated by CanRunModule and usually by a non-empty item list,
        /// and advances modulePercent whether or not it ran, so the percentage tracks position in
        /// the sequence, not work done. The storage-type modules (FlexApp DIA, FlexApp One, MSIX,
        /// AppV) run here only in the async module process; the main process hands them to the
        /// async module manager.
        /// </summary>
        [Log]
        protected virtual void ProcessLogon(Common.Model.Configuration configuration, int remainingIniCount = 0)
        {
            var fileName = _fileSystem.Path.GetFileName(configuration.FileNameAndPath);
            fileName = Path.GetFileNameWithoutExtension(fileName);
            // Evaluated once and reused for the printer and file association backup decisions; the
            // debug line below queries the service a second time.
            var isLocalSystemOrAppendSameAsService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug("_prouNetClientService.IsUserSameAsService() : " + _prouNetClientService.IsUserSameAsService());
            // 100 / 44 = 2 by integer division, so modulePercent grows by 2 per block. The
            // background download step, after 41 blocks, reports 82, and the Finishing message
            // sends 100 directly.
            var moduleCount = 44;
            var moduleIncrement = 100 / moduleCount;
            var modulePercent = 0;

            _logManager.WriteDebug(string.Format("moduleCount     : {0}", moduleCount));
            _logManager.WriteDebug(string.Format("moduleIncrement : {0}", moduleIncrement));
            _logManager.WriteDebug(string.Format("modulePercent   : {0}", modulePercent));

            // Called before the splash client starts, so any work it does comes before the first
            // progress message.
            AdjustUserRegistryPerms();

            // Starts the splash display for this configuration; the Send calls below name the
            // configuration file without its extension.
            _splashClient.RunAsync();

            if (CanRunModule(Model.Module.EnvironmentVariables) && configuration.EnvironmentVariables.Count > 0)
            {
                _splashClient.Send("Environment Variables", modulePercent, fileName); // 1
                _logManager.WriteInfo("Running module EnvironmentVariables...");
                _environmentVariableModule.Logon(configuration.EnvironmentVariables, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            // Runs unconditionally, after the EnvironmentVariables module and before every other
            // module, even when that module is not allowed or has no items.
            _environmentVariableModule.ExpandConfigEnvVars(configuration, _logManager);

            // The pre-logon scripts run early, the logoff scripts from the same list are cached
            // now, and the post-logon scripts run near the end of this method.
            if (CanRunModule(Model.Module.UserDefinedScripts) && configuration.UserDefinedScripts.Count > 0)
            {
                _splashClient.Send("User Defined Scripts", modulePercent, fileName); // 1
                _logManager.WriteInfo("Running module UserDefinedScripts (Pre)...");
                _userDefinedScriptModule.PreLogon(configuration.UserDefinedScripts);
                _userDefinedScriptModule.CacheLogoffScripts(configuration.UserDefinedScripts);
            }
            modulePercent += moduleIncrement;

            // The user app XML module is gated by the PrivilegeElevation flag, but it runs when
            // either elevations or application restrictions exist, so restrictions alone still
            // trigger it.
            if (CanRunModule(Model.Module.PrivilegeElevation))
            {
                if (configuration.PrivilegeElevations.Count > 0 || configuration.ApplicationRestrictions.Count > 0)
                {
                    _splashClient.Send("BrisaTec User App Xml Module", modulePercent, fileName); // 53
                    _logManager.WriteInfo("Running module BrisaTecUserAppXml...");
                    _brisatecUserAppXmlModule.Logon(configuration.PrivilegeElevations, configuration.ApplicationRestrictions);
                }
            }
            modulePercent += moduleIncrement;
            
            if (CanRunModule(Model.Module.AppRestrictions) && configuration.ApplicationRestrictions.Count > 0)
            {
                //application restrictions and launch triggers should be triggered before apps are run // 2
                _splashClient.Send("Application Restrictions", modulePercent, fileName);
                // Application restrictions run before Appstream apps, trigger points and privilege
                // elevation.
                _logManager.WriteInfo("Running module AppRestrictions...");
                _appRestrictionsModule.Logon(configuration.ApplicationRestrictions);
            }
            modulePercent += moduleIncrement;
            
            if (CanRunModule(Model.Module.AppstreamApps) && configuration.AppstreamApps.Count > 0)
            {
                _splashClient.Send("Appstream Apps", modulePercent, fileName); // 53
                _logManager.WriteInfo("Running module Appstream Apps...");
                _appstreamAppModule.Logon(configuration.AppstreamApps);
            }
            modulePercent += moduleIncrement;
            
            if (CanRunModule(Model.Module.TriggerPoints) && configuration.TriggerPoints.Count > 0)
            {
                _splashClient.Send("Trigger Points", modulePercent, fileName); // 3
                _logManager.WriteInfo("Running module TriggerPoints...");
                _triggerPointsModule.Logon(configuration.TriggerPoints, 
                    configuration.FileNameAndPath
                    );
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.PrivilegeElevation) && configuration.PrivilegeElevations.Count > 0)
            {
                _splashClient.Send("Privilege Elevation", modulePercent, fileName); // 53
                _logManager.WriteInfo("Running module PrivilegeElevation...");
                // Elevation itself runs after the user app XML module, which already received the
                // same elevation list.
                _elevationModule.Logon(configuration.PrivilegeElevations);
            }
            modulePercent += moduleIncrement; 

            if (CanRunModule(Model.Module.VirtualDisks) && configuration.VirtualDisks.Count > 0)
            {
                _splashClient.Send("Virtual Disks", modulePercent, fileName); // 4
                _logManager.WriteInfo("Running module VirtualDisks...");
                // Receives the configuration's file name, not the full path that most other
                // modules get.
                _virtualDiskModule.Logon(configuration.VirtualDisks, configuration.FileName);
            }
            modulePercent += moduleIncrement;

            //start async work before running sync work
            if (CanRunModule(Model.Module.FlexAppDIA) || CanRunModule(Model.Module.MsixApps) || CanRunModule(Model.Module.AppVApps) || CanRunModule(Model.Module.FlexAppOnes))
            {
                // The main process (AsyncModule false) builds a comma-joined list of the storage
                // modules that have items and passes it, with the configuration's path and file
                // name, to the async module manager. For example, MSIX and FlexApp One items give
                // "MsixApps,FlexAppOnes". The list uses item counts only once any one of the four
                // modules is allowed, and nothing is handed off when none of them has items.
                if (!_settingsManager.AsyncModule)
                {

                    List<Model.Module> moduleList = new List<Model.Module>();
                    if (configuration.FlexAppDias.Count > 0)
                        moduleList.Add(Model.Module.FlexAppDIA);
                    if (configuration.MsixApps.Count > 0)
                        moduleList.Add(Model.Module.MsixApps);
                    if (configuration.AppvApps.Count > 0)
                        moduleList.Add(Model.Module.AppVApps);
                    if (configuration.FlexAppOnes.Count > 0)
                        moduleList.Add(Model.Module.FlexAppOnes);

                    if (moduleList.Count > 0)
                    {
                        _asyncModuleManager.Logon(configuration.FileNameAndPath, configuration.FileName, string.Join(",", moduleList));
                    }
                }
            }

            // In the async process the DIA module runs directly, with the configuration hash,
            // cloaking, cache-throttle filter and target, and preservation mode.
            if (CanRunModule(Model.Module.FlexAppDIA) && configuration.FlexAppDias.Count > 0 && _settingsManager.AsyncModule)
            {

                _splashClient.Send("FlexApp DIA", modulePercent, fileName); // 5
                _logManager.WriteInfo("Running module FlexAppDIA...");
                _flexAppDiaModule.Logon(configuration.FlexAppDias, configuration.FileNameAndPathHash,
                    configuration.EnableCloaking, configuration.EnableCacheThrottle,
                    configuration.FlexappCacheThrottleFilter, configuration.FlexappCacheThrottleTarget,
                    configuration.ApplicationPreservationMode);

                // The systray utility starts only when the configuration enables it, the Remote
                // Desktop Services role is not installed and the client service is not installed;
                // either installed check alone stops it.
                if (configuration.EnableFlexAppSystrayUtility)
                {
                    _logManager.WriteDebug($"Running module FlexAppDIA...{_computerInfo.IsRemoteDesktopServicesRoleInstalled} {_prouNetClientService.IsInstalled()}");

                    // CB-4208: Check logic for FlexAppSysTray run if not configured to run on terminal or client service installed machines.
                    if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                    {
                        _logManager.WriteDebug("Terminal Service Role is installed: FlexAppSysTray will not be run");
                    }
                    else if (_prouNetClientService.IsInstalled())
                    {
                        _logManager.WriteDebug("Client Service is installed: FlexAppSysTray will not be run");
                    }
                    else
                    {
                        _flexAppDiaModule.RunFlexAppSysTrayAsync();
                    }
                }
            }
            modulePercent += moduleIncrement;

            // Collects the tasks returned by the FlexApp One, MSIX and AppV modules; they keep
            // running while the later modules execute and are waited on just before Finishing.
            var backgroundDownloadTasks = new List<Task>();

            if (CanRunModule(Model.Module.FlexAppOnes) && configuration.FlexAppOnes.Count > 0 && _settingsManager.AsyncModule)
            {
                _splashClient.Send("FlexApp One", modulePercent, fileName); // 10
                _logManager.WriteInfo("Running module FlexApp One...");
                // Only the async process reaches this block, so background download tasks never
                // exist in the main process.
                backgroundDownloadTasks.AddRange(_flexAppOneModule.Logon(configuration.FlexAppOnes));
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.MsixApps) && configuration.MsixApps.Count > 0 && _settingsManager.AsyncModule)
            {
                _splashClient.Send("MSIX", modulePercent, fileName); // 5
                _logManager.WriteInfo("Running module MsixApps...");
                backgroundDownloadTasks.AddRange(_msixAppModule.Logon(configuration.MsixApps));
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.AppVApps) && configuration.AppvApps.Count > 0 && _settingsManager.AsyncModule)
            {
                _splashClient.Send("APPV", modulePercent, fileName); // 10
                _logManager.WriteInfo("Running module AppvApps...");
                backgroundDownloadTasks.AddRange(_appvModule.Logon(configuration.AppvApps));
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.ProfileCleanup) && configuration.ProfileCleanups.Count > 0)
            {
                _splashClient.Send("Profile Cleanup", modulePercent, fileName); // 6
                _logManager.WriteInfo("Running module ProfileCleanup...");
                _profileCleanupModule.Logon(configuration.ProfileCleanups);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Printers) && configuration.Printers.Count > 0)
            {
                // Uses the value captured at the top of the method; when the user is the service
                // account, no splash message is sent for printers.
                if (isLocalSystemOrAppendSameAsService)
                {
                    _logManager.WriteDebug("current user is the same as client service user, will not run printer module");
                }
                else
                {
                    _splashClient.Send("Printers", modulePercent, fileName); // 7
                    _logManager.WriteInfo("Running module Printers...");
                    _printerModule.Logon(configuration.Printers, configuration.Options.RestartSpooler, configuration.Options.PrinterRefresh, configuration.FileNameAndPath);
                }
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.PrinterInstalls) && configuration.PrinterInstalls.Count > 0)
            {
                _splashClient.Send("Printer Installs", modulePercent, fileName); // 7
                _logManager.WriteInfo("Running module PrinterInstall...");
                // Printer installs have no service-account check, unlike printer mapping just
                // above.
                _printerInstallModule.Logon(configuration.PrinterInstalls);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.DriveMapping) && configuration.DriveMappings.Count > 0)
            {
                _splashClient.Send("Drive Mapping", modulePercent, fileName); // 8
                _logManager.WriteInfo("Running module DriveMapping...");
                _driveMappingModule.Logon(configuration.DriveMappings, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.PortabilitySettings) && configuration.PortabilitySettings.Count > 0)
            {
                _splashClient.Send("Portability Settings", modulePercent, fileName); // 17
                _logManager.WriteInfo(string.Format("Running module PortabilitySettings {0}...", configuration.PortabilitySettings.Count));
                // Portability runs after drive mapping, and the file path is passed along with the
                // refresh options.
                _portabilityModule.Logon(configuration, configuration.Options.MappedDriveRefresh, configuration.Options.DesktopRefresh, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Fonts))
            {
                // Gated by the two font options instead of an item count; either one being true
                // runs the module, and both are passed on.
                if (configuration.Options.UserInstalledFonts || configuration.Options.SystemInstalledFonts)
                {
                    _splashClient.Send("Fonts", modulePercent, fileName);
                    _logManager.WriteInfo("Running module Fonts...");
                    _fontsModule.Logon(configuration.Options.UserInstalledFonts, configuration.Options.SystemInstalledFonts);
                }
            }
            modulePercent += moduleIncrement;

            // File association backup is skipped for the client service's own account, and for a
            // deelevated portability run that is also a sync module run; only after those checks
            // are the module flag and the UserFileAssociations option tested.
            if (isLocalSystemOrAppendSameAsService)
            {
                _logManager.WriteDebug("file association backup: current user is the same as client service user, will not run file association backup");
            }
            else if (_settingsManager.PortabilityDeelevate && _settingsManager.SyncModule)
            {
                _logManager.WriteDebug("file association backup: PortabilityDeelevate is true and syncmodule is true, will not run file association backup");
            }
            else if (CanRunModule(Model.Module.FileAssociationBackup) && configuration.Options.UserFileAssociations)
            {
                _splashClient.Send("File Association Backup", modulePercent, fileName); // 17
                _logManager.WriteInfo("file association backup: Running module");
                _fileAssociationBackup.Logon(_logManager, configuration.Options.UserFileAssociations, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.FileAssociations) && configuration.FileAssociations.Count > 0)
            {
                _splashClient.Send("File Associations", modulePercent, fileName); // 12
                _logManager.WriteInfo("Running module FileAssociations...");
                _fileAssociationModule.Logon(configuration.FileAssociations, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.ApplicationLauncher) && configuration.ApplicationLaunchers.Count > 0)
            {
                _splashClient.Send("Application Launcher", modulePercent, fileName); // 9
                _logManager.WriteInfo("Running module ApplicationLauncher...");
                // The During timing here pairs with the After timing used for the same list in
                // ProcessPostLogon.
                _applicationLauncherModule.Logon(configuration.ApplicationLaunchers, AppLauncherTimingType.During, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.FolderRedirection) && configuration.FolderRedirections.Count > 0)
            {
                _splashClient.Send("Folder Redirection", modulePercent, fileName); // 10
                _logManager.WriteInfo("Running module FolderRedirection...");
                _folderRedirectionModule.Logon(configuration.FolderRedirections);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.INIFiles) && configuration.IniFiles.Count > 0)
            {
                _splashClient.Send("INI Files", modulePercent, fileName); // 11
                _logManager.WriteInfo("Running module IniFiles...");
                _iniModule.Logon(configuration.IniFiles);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.InternetExplorer) && configuration.InternetExplorers.Count > 0)
            {
                _splashClient.Send("Internet Explorer", modulePercent, fileName); // 12
                _logManager.WriteInfo("Running module InternetExplorer...");
                _explorerModule.Logon(configuration.InternetExplorers, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.InternetProxy) && configuration.InternetProxies.Count > 0)
            {
                _splashClient.Send("Internet Proxy", modulePercent, fileName); // 13
                _logManager.WriteInfo("Running module InternetProxy...");
                _proxyModule.Logon(configuration.InternetProxies);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.MessageBoxes) && configuration.MessageBoxes.Count > 0)
            {
                _splashClient.Send("Message Boxes", modulePercent, fileName); // 14
                _logManager.WriteInfo("Running module MessageBoxes...");
                _messageBoxModule.Logon(configuration.MessageBoxes);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.OfficeFileLocations) && configuration.OfficeFileLocations.Count > 0)
            {
                _splashClient.Send("Office FileLocations", modulePercent, fileName); // 15
                _logManager.WriteInfo("Running module OfficeFileLocations...");
                _fileLocationsModule.Logon(configuration.OfficeFileLocations);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.OfficeOptions) && configuration.OfficeOptions.Count > 0)
            {
                _splashClient.Send("Office Options", modulePercent, fileName); // 16
                _logManager.WriteInfo("Running module OfficeOptions...");
                _officeOptionsModule.Logon(configuration.OfficeOptions);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Outlook) && configuration.Outlooks.Count > 0)
            {
                _splashClient.Send("Outlook", modulePercent, fileName); // 17
                _logManager.WriteInfo("Running module Outlook...");
                _outlookModule.Logon(configuration.Outlooks);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Path) && configuration.Paths.Count > 0)
            {
                _splashClient.Send("Path", modulePercent, fileName); // 18
                _logManager.WriteInfo("Running module Path...");
                _pathModule.Logon(configuration.Paths);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.RDPClient) && configuration.RdpClients.Count > 0)
            {
                _splashClient.Send("RDPClient", modulePercent, fileName); // 19
                _logManager.WriteInfo("Running module RDPClient...");
                _rdpModule.Logon(configuration.RdpClients);
            }
            modulePercent += moduleIncrement;

            // The local backup of registry items runs before the Registry module writes them, and
            // only when settings enable backup and restore for that module. The administrative
            // template backup below follows the same pattern, and ProcessLogoff restores the
            // template values.
            if (CanRunModule(Model.Module.RegistryLocalBackup) && _settingsManager.RegistryLocalBackupRestoreForRegModule && configuration.Registries.Count > 0)
            {
                _splashClient.Send("Registry Local Backup", modulePercent, fileName); // 30
                _logManager.WriteInfo("Running module Registry Local Backup...");
                // The module kind is passed so the backup module can tell registry items from
                // template items, which use the same call.
                _registryModuleLocalBackup.Logon(configuration.Registries, Model.Module.Registry);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Registry) && configuration.Registries.Count > 0)
            {
                _splashClient.Send("Registry", modulePercent, fileName); // 20
                _logManager.WriteInfo("Running module Registry...");
                _registryModule.Logon(configuration.Registries, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.RegistryRedirection) && configuration.RegistryRedirections.Count > 0)
            {
                _splashClient.Send("RegistryRedirection", modulePercent, fileName); // 20
                _logManager.WriteInfo("Running module Registry Redirection...");
                _registryRedirectionModule.Logon(configuration.RegistryRedirections);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.RegistryLocalBackup) && _settingsManager.RegistryLocalBackupRestoreForAdmxModule && configuration.AdministrativeTemplateRegistries.Count > 0)
            {
                _splashClient.Send("Administrative Template Local Backup", modulePercent, fileName); // 30
                _logManager.WriteInfo("Running module Administrative Template Local Backup...");
                // Backs up template values before the administrative template module writes them,
                // under its own settings flag.
                _registryModuleLocalBackup.Logon(configuration.AdministrativeTemplateRegistries, Model.Module.AdministrativeTemplate);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.AdministrativeTemplate) && configuration.AdministrativeTemplateRegistries.Count > 0)
            {
                _splashClient.Send("Administrative Template", modulePercent, fileName); // 20
                _logManager.WriteInfo("Running module Administrative Template...");
                _administrativeTemplateModule.Logon(configuration.AdministrativeTemplateRegistries, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Shortcuts) && configuration.Shortcuts.Count > 0)
            {
                _splashClient.Send("Shortcuts", modulePercent, fileName); // 21
                _logManager.WriteInfo("Running module Shortcuts...");
                _shortcutModule.Logon(configuration.Shortcuts, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.ThinApp) && configuration.ThinApps.Count > 0)
            {
                _splashClient.Send("ThinApp", modulePercent, fileName); // 23
                _logManager.WriteInfo("Running module ThinApp...");
                _thinAppModule.Logon(configuration.ThinApps);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.WindowsOptions) && configuration.WindowsOptions.Count > 0)
            {
                _splashClient.Send("Windows Options", modulePercent, fileName); // 22
                _logManager.WriteInfo("Running module WindowsOptions...");
                _windowsOptionsModule.Logon(configuration.WindowsOptions, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Inventory) && configuration.Inventories.Count > 0)
            {
                _splashClient.Send("Inventory", modulePercent, fileName); // 23
                _logManager.WriteInfo("Running module Inventory...");
                _inventoryModule.Logon(configuration.Inventories);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.UserDefinedScripts) && configuration.UserDefinedScripts.Count > 0)
            {
                _splashClient.Send("User Defined Scripts", modulePercent, fileName); // 1
                _logManager.WriteInfo("Running module UserDefinedScripts (Post)...");
                // Post-logon scripts run after every other module, including Inventory.
                _userDefinedScriptModule.PostLogon(configuration.UserDefinedScripts);
            }
            modulePercent += moduleIncrement;

            // Waits only when the async process started downloads; the wait can block for up to an
            // hour before Finishing is sent.
            if (backgroundDownloadTasks.Count > 0)
            {
                _splashClient.Send("File Cache Background Download", modulePercent, fileName);
                BackgroundDownload(backgroundDownloadTasks);
            }
            modulePercent += moduleIncrement;

            // Errors that modules collected during the pass are displayed after Finishing is sent.
            _splashClient.Send("Finishing", 100, fileName); // 24
            _moduleErrorHandler.DisplayErrors();
        }


        /// <summary>
        /// Runs the logoff pass for one configuration: pre-logoff scripts, file association backup,
        /// Windows options, fonts and portability first, then unloading of the storage modules,
        /// then elevation, folder redirection, restrictions, trigger points, template restore,
        /// registry redirection, ThinApp and printers, and finally post-logoff scripts. Unlike
        /// logon, there is no error display at the end; the user's registry is flushed instead. The
        /// splash client starts before anything else.
        /// </summary>
        [Log]
        protected virtual void ProcessLogoff(Common.Model.Configuration configuration, int remainingIniCount = 0)
        {
            _splashClient.RunAsync();

            string fileName = _fileSystem.Path.GetFileName(configuration.FileNameAndPath);
            fileName = Path.GetFileNameWithoutExtension(fileName);

            // 100 / 18 = 5 by integer division, so modulePercent grows by 5 per block and is 85
            // when the post-logoff scripts step, after 17 blocks, is reached; Finishing sends 100
            // directly.
            var moduleCount = 18;
            var moduleIncrement = 100 / moduleCount;
            var modulePercent = 0;

            _logManager.WriteDebug(string.Format("moduleCount     : {0}", moduleCount));
            _logManager.WriteDebug(string.Format("moduleIncrement : {0}", moduleIncrement));
            _logManager.WriteDebug(string.Format("modulePercent   : {0}", modulePercent));

            if (CanRunModule(Model.Module.UserDefinedScripts) && configuration.UserDefinedScripts.Count > 0)
            {
                _splashClient.Send("User Defined Scripts", modulePercent, fileName); // 1
                _logManager.WriteInfo("Running module UserDefinedScripts (Pre)...");
                _userDefinedScriptModule.PreLogoff(configuration.UserDefinedScripts);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.FileAssociationBackup) && configuration.Options.UserFileAssociations)
            {
                _splashClient.Send("File Association Backup", modulePercent, fileName); // 17
                _logManager.WriteInfo("Running module File Association Backup...");
                // Gated and parameterised by the UserFileAssociations option, as on logon.
                _fileAssociationBackup.Logoff(configuration.Options.UserFileAssociations);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.WindowsOptions))
            {
                _splashClient.Send("Windows Options", modulePercent, fileName); // 22
                _logManager.WriteInfo("Running module WindowsOptions...");
                // Runs whenever the module is allowed and gets the whole configuration and the
                // logger, not an item list.
                _windowsOptionsModule.Logoff(configuration, _logManager);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Fonts))
            {
                if (configuration.Options.UserInstalledFonts || configuration.Options.SystemInstalledFonts)
                {
                    _splashClient.Send("Fonts", modulePercent, fileName);
                    _logManager.WriteInfo("Running module Fonts...");
                    _fontsModule.Logoff(configuration.Options.UserInstalledFonts, configuration.Options.SystemInstalledFonts);
                }
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.PortabilitySettings) && configuration.PortabilitySettings.Count > 0)
            {
                _splashClient.Send("Portability Settings", moduleCount, fileName); // 17
                _logManager.WriteInfo(string.Format("Running module PortabilitySettings {0}...", configuration.PortabilitySettings.Count));
                // Portability logoff gets only the configuration, without the refresh options used
                // at logon.
                _portabilityModule.Logoff(configuration);
            }
            modulePercent += moduleIncrement;

            // With ApplicationPreservationMode set, the DIA, FlexApp One, MSIX and AppV blocks
            // write a log line and leave their applications in place instead of calling the
            // module's Logoff.
            if (CanRunModule(Model.Module.FlexAppDIA) && configuration.FlexAppDias.Count > 0)
            {
                if (configuration.ApplicationPreservationMode)
                {
                    _logManager.WriteInfo("Will not run module FlexAppDIA, ApplicationPreservationMode is true");
                }
                else
                {
                    _splashClient.Send("FlexApp DIA", moduleCount, fileName); // 5
                    _logManager.WriteInfo("Running module FlexAppDIA...");
                    // Logoff passes the configuration hash, cloaking and cache-throttle flags, but
                    // not the throttle filter, target or preservation mode used at logon.
                    _flexAppDiaModule.Logoff(configuration.FlexAppDias, configuration.FileNameAndPathHash,
                        configuration.EnableCloaking, configuration.EnableCacheThrottle);
                }
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.FlexAppOnes) && configuration.FlexAppOnes.Count > 0)
            {
                if (configuration.ApplicationPreservationMode)
                {
                    _logManager.WriteInfo("Will not run module FlexApp One, ApplicationPreservationMode is true");
                }
                else
                {
                    _splashClient.Send("FlexApp One", moduleCount, fileName); // 10
                    _logManager.WriteInfo("Running module FlexApp One...");
                    _flexAppOneModule.Logoff(configuration.FlexAppOnes);
                }
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.MsixApps) && configuration.MsixApps.Count > 0)
            {
                if (configuration.ApplicationPreservationMode)
                {
                    _logManager.WriteInfo("Will not run module MSIX, ApplicationPreservationMode is true");
                }
                else
                {
                    _splashClient.Send("MSIX", moduleCount, fileName); // 5
                    _logManager.WriteInfo("Running module MsixApps...");
                    _msixAppModule.Logoff(configuration.MsixApps);
                }
            }
            modulePercent += moduleIncrement;
          
            if (CanRunModule(Model.Module.AppVApps) && configuration.AppvApps.Count > 0)
            {
                if (configuration.ApplicationPreservationMode)
                {
                    _logManager.WriteInfo("Will not run module AppVApps, ApplicationPreservationMode is true");
                }
                else
                {
                    _splashClient.Send("AppV Apps", moduleCount, fileName); // 10
                    _logManager.WriteInfo("Running module AppVApps...");
                    _appvModule.Logoff(configuration.AppvApps);
                }
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.PrivilegeElevation) && configuration.PrivilegeElevations.Count > 0)
            {
                _splashClient.Send("Privilege Elevation", moduleCount, fileName); // 53
                _logManager.WriteInfo("Running module PrivilegeElevation...");
                _elevationModule.Logoff(configuration.PrivilegeElevations);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.FolderRedirection) && configuration.FolderRedirections.Count > 0)
            {
                _splashClient.Send("Folder Redirection", moduleCount, fileName); // 10
                _logManager.WriteInfo("Running module FolderRedirection...");
                _folderRedirectionModule.Logoff(configuration.FolderRedirections);
            }
            modulePercent += moduleIncrement;

            // AppRestrictions, TriggerPoints, RegistryRedirection, Printers and WindowsOptions are
            // called on logoff whenever the module is allowed, even when the configuration has no
            // items for them.
            if (CanRunModule(Model.Module.AppRestrictions))
            {
                _splashClient.Send("Application Restrictions", moduleCount, fileName);
                _logManager.WriteInfo("Running module AppRestrictions...");
                _appRestrictionsModule.Logoff(configuration.ApplicationRestrictions);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.TriggerPoints))
            {
                _splashClient.Send("Trigger Points", moduleCount, fileName); // 6
                _logManager.WriteInfo("Running module TriggerPoints...");
                _triggerPointsModule.Logoff(configuration.TriggerPoints, configuration.FileNameAndPath);
            }
            modulePercent += moduleIncrement;

            // Restores the administrative template values backed up at logon, under the same
            // settings flag and item-count condition.
            if (CanRunModule(Model.Module.RegistryLocalBackup) && _settingsManager.RegistryLocalBackupRestoreForAdmxModule && configuration.AdministrativeTemplateRegistries.Count > 0)
            {
                _splashClient.Send("Administrative Template Local Restore", moduleCount, fileName); // 34
                _logManager.WriteInfo("Running module Administrative Template Local Restore...");
                _registryModuleLocalBackup.Logoff(configuration.AdministrativeTemplateRegistries, Model.Module.AdministrativeTemplate);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.RegistryRedirection))
            {
                _splashClient.Send("Registry Redirections", moduleCount, fileName); // 20
                _logManager.WriteInfo("Running module RegistryRedirection...");
                _registryRedirectionModule.Logoff(configuration.RegistryRedirections);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.ThinApp) && configuration.ThinApps.Count > 0)
            {
                _splashClient.Send("ThinApp", moduleCount, fileName); // 23
                _logManager.WriteInfo("Running module ThinApp...");
                _thinAppModule.Logoff(configuration.ThinApps);
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.Printers))
            {
                _splashClient.Send("Printers", moduleCount, fileName); // 7
                _logManager.WriteInfo("Running module Printers...");
                // Takes no configuration data, so the printer module works only from its own
                // state.
                _printerModule.Logoff();
            }
            modulePercent += moduleIncrement;

            if (CanRunModule(Model.Module.UserDefinedScripts) && configuration.UserDefinedScripts.Count > 0)
            {
                _splashClient.Send("User Defined Scripts", modulePercent, fileName); // 1
                _logManager.WriteInfo("Running module UserDefinedScripts (Post)...");
                _userDefinedScriptModule.PostLogoff(configuration.UserDefinedScripts);
            }
            modulePercent += moduleIncrement;

            // Runs after every module, whatever the allowed set, flushing the registry of the user
            // identified by the computer info's SID.
            _flusherExe.FlushUserRegistry(_computerInfo.Sid);

            _splashClient.Send("Finishing", 100, fileName); // 24
        }


        /// <summary>
        /// True when the allowed-module list contains All or the given module; an empty list allows
        /// nothing. For example, a list holding only Registry lets Registry run but not Printers.
        /// </summary>
        bool CanRunModule(Model.Module module)
        {
            return _settingsManager.Module.Contains(Model.Module.All) || _settingsManager.Module.Contains(module);
        }


        /// <summary>
        /// Called by Run after all configurations. It takes one of two exclusive paths, depending
        /// on whether this is the async module process, and uses totals summed over every loaded
        /// configuration.
        /// </summary>
        [Log]
        protected virtual void CleanFileCache(int flexAppOneCount, int msixAppCount, int appVAppCount, int userDefinedScriptsCount)
        {
            _logManager.WriteDebug("CanRunModule(Model.Module.FlexAppOnes) : " + CanRunModule(Model.Module.FlexAppOnes));
            _logManager.WriteDebug("CanRunModule(Model.Module.MsixApps)    : " + CanRunModule(Model.Module.MsixApps));
            _logManager.WriteDebug("CanRunModule(Model.Module.AppVApps)    : " + CanRunModule(Model.Module.AppVApps));
            _logManager.WriteDebug("_settingsManager.AsyncModule       : " + _settingsManager.AsyncModule);
            _logManager.WriteDebug("_settingsManager.InitialLogon : " + _settingsManager.InitialLogon);
            _logManager.WriteDebug("flexAppOneCount               : " + flexAppOneCount);
            _logManager.WriteDebug("msixAppCount                  : " + msixAppCount);
            _logManager.WriteDebug("appVAppCount                  : " + appVAppCount);
            _logManager.WriteDebug("userDefinedScriptsCount       : " + userDefinedScriptsCount);

            // In the async process with any of the three async modules allowed, all three async
            // cache folders are cleaned and the method returns without looking at counts, leaving
            // the scripts cache alone.
            if ((CanRunModule(Model.Module.FlexAppOnes) || CanRunModule(Model.Module.MsixApps) || CanRunModule(Model.Module.AppVApps))
                && _settingsManager.AsyncModule)
            {
                _logManager.WriteInfo("cleaning file cache for async module paths");
                _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\FlexAppOne");
                _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\MSIX");
                _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\APPV");
                return;
            }
            else
            {
                _logManager.WriteInfo("will not clean file cache for async module paths");
            }

            // On initial logon in the main process, each folder is cleaned only when its total
            // item count across all configurations is zero. Counts of 2, 0, 0 and 1 clean the MSIX
            // and APPV folders and keep the FlexApp One and scripts folders. Any other run cleans
            // nothing here.
            if (_settingsManager.InitialLogon && !_settingsManager.AsyncModule)
            {
                _logManager.WriteInfo("cleaning specific file cache paths");

                if (flexAppOneCount == 0)
                {
                    _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\FlexAppOne");
                }
                if (msixAppCount == 0)
                {
                    _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\MSIX");
                }
                if (appVAppCount == 0)
                {
                    _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\APPV");
                }
                if (userDefinedScriptsCount == 0)
                {
                    _fileCache.Clean("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\UDS");
                }
            }
            else
            {
                _logManager.WriteInfo("will not clean specific file cache path");
            }
        }


        /// <summary>
        /// Clears the DIA cache in the async process when the DIA module is allowed, or on initial
        /// logon in the main process when no configuration has DIA items. A main-process initial
        /// logon with 3 DIA items keeps the cache, and so does any later logon, postflight or
        /// logoff run in the main process.
        /// </summary>
        [Log]
        protected virtual void CleanDiaFileCache(int flexAppDiaCount)
        {
            _logManager.WriteDebug("CanRunModule(Model.Module.FlexAppDIA) : " + CanRunModule(Model.Module.FlexAppDIA));
            _logManager.WriteDebug("_settingsManager.AsyncModule          : " + _settingsManager.AsyncModule);
            _logManager.WriteDebug("_settingsManager.InitialLogon         : " + _settingsManager.InitialLogon);
            _logManager.WriteDebug("flexAppDiaCount                       : " + flexAppDiaCount);

            if ((CanRunModule(Model.Module.FlexAppDIA)
                && _settingsManager.AsyncModule) ||
                (_settingsManager.InitialLogon && !_settingsManager.AsyncModule && flexAppDiaCount == 0))
            {
                _logManager.WriteInfo("cleaning dia file cache");
                _flexAppDiaModule.ClearCache();
            }
            else
            {
                _logManager.WriteInfo("will not clean dia file cache");
            }
        }


        /// <summary>
        /// Returns at once for an empty list. Otherwise it blocks until every task finishes or the
        /// timeout passes. On timeout WaitAll returns false, the tasks are left running, and only a
        /// debug line records it. A faulted task makes WaitAll throw an AggregateException, which
        /// propagates out of ProcessLogon.
        /// </summary>
        [Log]
        protected virtual void BackgroundDownload(List<Task> backgroundDownloadTasks)
        {
            if (backgroundDownloadTasks.Count <= 0)
            {
                return;
            }
            
            _logManager.WriteInfo("File Cache background download...");
            _logManager.WriteDebug(string.Format("waiting for {0} backgroundDownloadTasks to finish", backgroundDownloadTasks.Count));
            // 1000 ms × 60 × 60 = 3,600,000 ms.
            const int timeoutMs = 1000 * 60 * 60; // 1 hour
            bool success = Task.WaitAll(backgroundDownloadTasks.ToArray(), timeoutMs);
            _logManager.WriteDebug("all backgroundDownloadTasks " + (success ? "" : "did not") + " finished in time");
        }

        /// <summary>
        /// Has an empty body in this class. ProcessLogon calls it before starting the splash, so an
        /// override runs at that point for each configuration.
        /// </summary>
        [Log]
        protected virtual void AdjustUserRegistryPerms()
        {
        }

        /// <summary>
        /// Writes one debug line per item list in the form count then name, such as "3 Printers",
        /// before filters are evaluated, so the log shows every configuration's sizes even when it
        /// is later skipped.
        /// </summary>
        [Log]
        protected virtual void LogConfigurationCounts(Common.Model.Configuration configuration)
        {
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Filters.Count, "Filters"));

            _logManager.WriteDebug(string.Format("{0} {1}", configuration.FlexAppDias.Count, "FlexAppDias"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.AppstreamApps.Count, "AppstreamApps"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.AppvApps.Count, "AppvApps"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.MsixApps.Count, "MsixApps"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.FlexAppOnes.Count, "FlexAppOnes"));

            _logManager.WriteDebug(string.Format("{0} {1}", configuration.PrivilegeElevations.Count, "PrivilegeElevations"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.FlexAppUias.Count, "FlexAppUias"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.VirtualDisks.Count, "VirtualDisks"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.PortabilitySettings.Count, "PortabilitySettings"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.ProfileCleanups.Count, "ProfileCleanups"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.UserDefinedAliases.Count, "UserDefinedAliases"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.UserDefinedScripts.Count, "UserDefinedScripts"));

            _logManager.WriteDebug(string.Format("{0} {1}", configuration.ApplicationLaunchers.Count, "ApplicationLaunchers"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.DriveMappings.Count, "DriveMappings"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.EnvironmentVariables.Count, "EnvironmentVariables"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.FolderRedirections.Count, "FolderRedirections"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.IniFiles.Count, "IniFiles"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.InternetExplorers.Count, "InternetExplorers"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.InternetProxies.Count, "InternetProxies"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Inventories.Count, "Inventories"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.MapiProfiles.Count, "MapiProfiles"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.MessageBoxes.Count, "MessageBoxes"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.OfficeFileLocations.Count, "OfficeFileLocations"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.OfficeOptions.Count, "OfficeOptions"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Outlooks.Count, "Outlooks"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Paths.Count, "Paths"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Printers.Count, "Printers"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.PrinterInstalls.Count, "PrinterInstalls"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.RdpClients.Count, "RdpClients"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Registries.Count, "Registries"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.RegistryRedirections.Count, "RegistryRedirections"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.AdministrativeTemplateRegistries.Count, "AdministrativeTemplateRegistries"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.Shortcuts.Count, "Shortcuts"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.ThinApps.Count, "ThinApps"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.TimeSyncs.Count, "TimeSyncs"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.WindowsOptions.Count, "WindowsOptions"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.TriggerPoints.Count, "TriggerPoints"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.ApplicationRestrictions.Count, "ApplicationRestrictions"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.DesktopStartMenus.Count, "DesktopStartMenus"));
            _logManager.WriteDebug(string.Format("{0} {1}", configuration.FileAssociations.Count, "FileAssociations"));
        }

        /// <summary>
        /// Rewrites the log settings from the configuration on initial logon, at most once per
        /// instance, when the configuration's log filter is enabled and passes. It runs the
        /// external configure step with the new level and path. If the logger is a
        /// ClientLogManager, it also reconfigures logging in process, copies the previous log
        /// file's text into the new log between banners, and deletes the old file.
        /// </summary>
        void ResetLogging(ConfigurationInfo configurationInfo)
        {
            if (!configurationInfo.Configuration.EnableLogFilter)
            {
                _logManager.WriteDebug("ResetLogging: EnableLogFilter is false, done.");
                return;
            }
            // Relies on Run having already called EvaluateAll for this configuration's filters.
            if (!_filterManager.Process(configurationInfo.Configuration.LogFilter))
            {
                _logManager.WriteDebug("ResetLogging: LogFilter is false, done.");
                return;
            }
            if (_resetLogging)
            {
                _logManager.WriteDebug("ResetLogging: _resetLogging is true, done.");
                return;
            }

            // Set before any of the work below, so a failure later in this method still stops
            // another configuration from trying again.
            _resetLogging = true;

            _logManager.WriteDebug("ResetLogging: EnableLogFilter is true and LogFilter is true, will run log config update .exe");

            var level = configurationInfo.Configuration.LogLevel.ToString();
            // Normalises the enum name to an initial capital: "DEBUG" and "debug" both become
            // "Debug".
            level = level[0].ToString().ToUpper() + level.Substring(1).ToLower();

            var path = configurationInfo.Configuration.LogPath;
            // Removes every percent sign from the path used for the in-process settings, so
            // "%TEMP%\logs" becomes "TEMP\logs".
            path = path.Replace("%", "");

            var rawPath = configurationInfo.Configuration.LogPathRaw;
            // Without a raw path, the already stripped path is used, so the external step then
            // gets no percent signs at all.
            if (string.IsNullOrEmpty(rawPath))
            {
                _logManager.WriteDebug("ResetLogging: raw log path is null");
                rawPath = path;
            }

            // Collapses runs of percent signs to one, longest run first: "%%%%TEMP%%%%" becomes
            // "%TEMP%" in the first replacement, and "%%TEMP%%" becomes "%TEMP%" in the last.
            rawPath = rawPath.Replace("%%%%", "%");
            rawPath = rawPath.Replace("%%%", "%");
            rawPath = rawPath.Replace("%%", "%");
            
            _logManager.WriteDebug("ResetLogging: level    : " + level);
            _logManager.WriteDebug("ResetLogging: path     : " + path);
            _logManager.WriteDebug("ResetLogging: raw path : " + rawPath);

            // The external step gets the raw path with its variables kept, while the in-process
            // settings below get the stripped path.
            _configureExe.Run(level, rawPath);

            _logManager.WriteDebug("ResetLogging: will update current exes level and path");
            
            // Any other logger type stops here, after the external step and before any in-process
            // settings change.
            ClientLogManager clientLogManager = _logManager as ClientLogManager;
            if (clientLogManager == null)
                return;
            // Read before ReSetupAll, so it names the file in use under the old settings.
            string logFile = clientLogManager.LogFileNameAndPathWithModule();

            // Updates the in-memory default settings that ReSetupAll is called with next.
            Properties.Settings.Default.LogLevel = level;
            Properties.Settings.Default.LogPath = path;

            _logManager.WriteDebug("ResetLogging: calling ReSetupAll");
            clientLogManager.ReSetupAll();

            _logManager.WriteDebug("-------------------------------------------------------------------");
            _logManager.WriteDebug("-------------------------------------------------------------------");
            _logManager.WriteDebug("--------------------- begin prior log -----------------------------");
            // The old log's whole text is written as one debug entry into the new log, so earlier
            // messages from this run are kept.
            if (File.Exists(logFile))
            {
                var log = File.ReadAllText(logFile);
                _logManager.WriteDebug("-------------------------------------------------------------------" + Environment.NewLine + log);
            }
            else
            {
                _logManager.WriteDebug("-------------------------------------------------------------------");
                _logManager.WriteDebug("ResetLogging: unable to find old log file!!!");
            }
            _logManager.WriteDebug("---------------------- end prior log ------------------------------");
            _logManager.WriteDebug("-------------------------------------------------------------------");
            _logManager.WriteDebug("-------------------------------------------------------------------");

            // A failed delete is logged at Info and swallowed, so the run continues with the new
            // log in place.
            try
            {
                if (File.Exists(logFile))
                {
                    _logManager.WriteDebug("ResetLogging: deleting old log file");
                    File.Delete(logFile);
                }
                else
                {
                    _logManager.WriteDebug("ResetLogging: unable to find old log file for delete!!!");
                }
            }
            catch (Exception deleteException)
            {
                _logManager.WriteInfo("ResetLogging: error attempting to delete old log file " + deleteException.GetType().Name + " " + deleteException.Message);
            }

            _logManager.WriteDebug("ResetLogging: ReSetupAll complete");
        }
    }
}
