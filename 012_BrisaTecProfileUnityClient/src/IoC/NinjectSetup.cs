/*
 * Builds the client's Ninject bindings and decides from the run's settings how logging is split
 * between modules. Load binds the settings manager as a singleton first and resolves it
 * immediately. Its Module list, OneLog, LogPerModule and LogName values decide which log-manager
 * bindings follow, and several modules take timeouts from it as constructor arguments. Each
 * feature module is bound under a name made from its Model.Module enum value. When the run is not
 * single-log, BindLogManagerToModuleScope adds an ILogManager binding that applies only inside the
 * resolution tree under that name. Bindings with no scope call use Ninject's default transient
 * scope, so each resolution builds a new instance.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.LegacyReader;
using BrisaTec.ProfileUnity.Client.Logging;
using BrisaTec.ProfileUnity.Client.Module;
using BrisaTec.ProfileUnity.Client.Module.AppRestrictions;
using BrisaTec.ProfileUnity.Client.Module.Common;
using BrisaTec.ProfileUnity.Client.Module.Elevation;
using BrisaTec.ProfileUnity.Client.Module.FileAssociationBackup;
using BrisaTec.ProfileUnity.Client.Module.Fonts;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.ProfileUnity.Client.Module.FolderRedirection;
using BrisaTec.ProfileUnity.Client.Module.InternetExplorer;
using BrisaTec.ProfileUnity.Client.Module.InternetProxy;
using BrisaTec.ProfileUnity.Client.Module.Inventory;
using BrisaTec.ProfileUnity.Client.Module.Ini;
using BrisaTec.ProfileUnity.Client.Module.MessageBox;
using BrisaTec.ProfileUnity.Client.Module.MsixModule;
using BrisaTec.ProfileUnity.Client.Module.Outlook;
using BrisaTec.ProfileUnity.Client.Module.OfficeFileLocations;
using BrisaTec.ProfileUnity.Client.Module.OfficeOptions;
using BrisaTec.ProfileUnity.Client.Module.PathConfig;
using BrisaTec.ProfileUnity.Client.Module.Portability;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Refresh;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator;
using BrisaTec.ProfileUnity.Client.Module.Printer;
using BrisaTec.ProfileUnity.Client.Module.PrinterInstall;
using BrisaTec.ProfileUnity.Client.Module.Reg;
using BrisaTec.ProfileUnity.Client.Module.RDP_Client;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts.V1;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts.V2;
using BrisaTec.ProfileUnity.Client.Module.ThinApp;
using BrisaTec.ProfileUnity.Client.Module.VirtualDisks;
using BrisaTec.ProfileUnity.Client.Module.WindowsOptions;
using BrisaTec.ProfileUnity.Client.MiscWork;
using BrisaTec.ProfileUnity.Client.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.TokenTranslator;
using Ninject;
using Ninject.Modules;
using System;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.IoC
{
    /// <summary>
    /// Ninject sets Kernel before it calls Load, so Load can already resolve services from bindings
    /// it made earlier in the same call.
    /// </summary>
    public class NinjectSetup : NinjectModule
    {
        /// <summary>
        /// Used in module BindLogManagerToModuleScope()
        /// </summary>
        private ISettingsManager _settingsManager;

        /// <summary>
        /// Order matters here. _settingsManager must be resolved before any later line reads a
        /// setting from it, and isSingleLog must be known before the module bindings decide whether
        /// to add per-module log managers.
        /// </summary>
        public override void Load()
        {
            // SettingsManager must be first
            Bind<ISettingsManager, IPortabilitySettings, IAppPathSettings>().To<SettingsManager>().InSingletonScope();
            
            // This is a second, separate binding of SettingsManager. Ninject's singleton scope
            // caches one instance per binding, so these three interfaces share one instance with
            // each other but not with the binding on the line above.
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();
            // Resolving here creates the settings singleton during Load. Every setting copied into
            // a binding below, such as timeouts passed through WithConstructorArgument, is
            // captured at this moment and is not read again at resolution time.
            _settingsManager = Kernel.Get<ISettingsManager>();

            // The whole run logs to one file when exactly one module is requested and it is not
            // SettingsManager, or when OneLog is set. An empty Module list with OneLog set still
            // counts as single-log, and then no module is taken from the list.
            var isSingleLog = (_settingsManager.Module.Count == 1 &&
                               !_settingsManager.Module.Contains(Model.Module.Unassigned))
                              || _settingsManager.OneLog;
            // The single log is tied to a module only when the run is single-log and the list has
            // an entry. Module = [Printers] with OneLog false gives isSingleLog true and Printers
            // here. Module = [Printers, Fonts] with OneLog false gives isSingleLog false and null.
            // Module = [Unassigned] with OneLog false gives isSingleLog false.
            var uniqueLogPerModule = isSingleLog && _settingsManager.Module.Count > 0
                ? (Model.Module?) _settingsManager.Module[0] 
                : null;

            // A set OneLog always clears the module, so the combined log is not named after any
            // one module. Module = [Printers] with OneLog true gives isSingleLog true, then
            // Printers on the line above, then null here. Module = [Unassigned] with OneLog true
            // also ends as null.
            uniqueLogPerModule = uniqueLogPerModule != null && _settingsManager.OneLog
                ? null 
                : uniqueLogPerModule;

            // This is the unconditional default log manager. It is a single instance shared by
            // every consumer that has no matching conditional binding. In a single-log run it is
            // the only ILogManager binding. Ninject matches "module" by constructor parameter
            // name, so renaming that parameter in ClientLogManager would break this argument.
            Bind<ILogManager>().To<ClientLogManager>()
                .InSingletonScope()
                .WithConstructorArgument("module", uniqueLogPerModule);
            // From here on, bindings without InSingletonScope are transient. Two consumers of
            // IMacroTranslator, for example, each receive their own MacroTranslator.
            Bind<IMacroTranslator>().To<MacroTranslator>();
            Bind<IConfigurationFileReader>().To<ConfigurationFileReader>();
            Bind<IPostFlightManager>().To<PostFlightManager>();
            Bind<IModuleErrorHandler>().To<ModuleErrorHandler>();
            Bind<IScheduleManager>().To<ScheduleManager>();
            Bind<IBrisatecUserAppXmlModule>().To<Module.BrisatecUserAppXmlModule>();
            Bind<IAsyncModuleManager>().To<AsyncModuleManager>();
            

            Bind<IVhdFlexDisk>().To<VhdFlexDisk>();
            Bind<IProfileDiskHealthCheck>().To<ProfileDiskHealthCheck>();
            Bind<IDelayedDesktopSwitchTimeout>().To<DelayedDesktopSwitchTimeout>();

            Bind<IAddMiscToRegistry>().To<AddMiscToRegistry>();

            Bind<IMiscWork>().To<MiscWork.MiscWork>();

            // The splash client is a singleton, so every consumer in this kernel talks to the same
            // instance.
            Bind<ISplashClient>().To<SplashClient>().InSingletonScope();

            Bind<IConfigManager>().To<ConfigManager>();

            Bind<IConfigureComputer>().To<ConfigureComputer>();
            // One list: the configuration reader fills it, the filters read it.
            Bind<IAzureTenants>().To<AzureTenants>().InSingletonScope();
            Bind<IAzureCommon>().To<AzureCommon.AzureCommon>();
            Bind<IFileCache>().To<FileCache>();
            Bind<ILayeredAppUserTokenManager>().To<LayeredAppUserTokenManager>();
            #region  Bind Modules
            Bind<IFilterSerializer>().To<FilterSerializer>();
            Bind<IFilterManager>().To<FilterManager>();
            Bind<IFilterModule>().To<FilterModule>();

            // The enum's ToString value becomes the binding name. The same string is passed as the
            // scope below, and WhenAnyAncestorNamed only matches when the two strings are equal,
            // so changing one without the other detaches the module from its log manager.
            Bind<IUserDefinedAliasModule>().To<UserDefinedAliasModule>()
                .Named(Model.Module.UserDefinedAliases.ToString());
            // This pattern repeats for each module. Outside single-log runs, an extra ILogManager
            // binding is added for this name. In single-log runs the step is skipped, and the
            // module falls back to the shared default from above.
            if (!isSingleLog) BindLogManagerToModuleScope<IUserDefinedAliasModule>(
                Model.Module.UserDefinedAliases.ToString(),
                Model.Module.UserDefinedAliases);

            // The drive-mapping timeout reaches the module through a constructor parameter that
            // must be named mapTimeoutInMs. The value is the one read when Load ran.
            Bind<IDriveMappingModule>().To<DriveMappingModule>()
                .Named(Model.Module.DriveMapping.ToString())
                .WithConstructorArgument("mapTimeoutInMs", _settingsManager.DriveMappingMapTimeoutInMs);
            if (!isSingleLog) BindLogManagerToModuleScope<IDriveMappingModule>(
                Model.Module.DriveMapping.ToString(),
                Model.Module.DriveMapping);

            Bind<IEnvironmentVariableModule>().To<EnvironmentVariableModule>()
                .Named(Model.Module.EnvironmentVariables.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IEnvironmentVariableModule>(
                Model.Module.EnvironmentVariables.ToString(),
                Model.Module.EnvironmentVariables);

            Bind<IRegistryModule>().To<RegistryModule>()
                .Named(Model.Module.Registry.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IRegistryModule>(
                Model.Module.Registry.ToString(),
                Model.Module.Registry, typeof(RegistryModule));

            Bind<IRegistryRedirectionModule>().To<RegistryRedirectionModule>()
                .Named(Model.Module.RegistryRedirection.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IRegistryRedirectionModule>(
                Model.Module.RegistryRedirection.ToString(),
                Model.Module.RegistryRedirection, typeof(RegistryRedirectionModule));

            Bind<IAppstreamAppModule>().To<AppstreamAppModule>()
                .Named(Model.Module.AppstreamApps.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IAppstreamAppModule>(
                Model.Module.AppstreamApps.ToString(),
                Model.Module.AppstreamApps, typeof(AppstreamAppModule));            

            Bind<IMsixUtil>().To<MsixUtil>();
            Bind<IMsixAppAttach>().To<MsixAppAttach>();

            Bind<IMsixAppModule>().To<MsixAppModule>()
                .Named(Model.Module.MsixApps.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IMsixAppModule>(
                Model.Module.MsixApps.ToString(),
                Model.Module.MsixApps, typeof(MsixAppModule));

            Bind<IFlexAppOneModule>().To<FlexAppOneModule>()
                .Named(Model.Module.FlexAppOnes.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IFlexAppOneModule>(
                Model.Module.FlexAppOnes.ToString(),
                Model.Module.FlexAppOnes, typeof(FlexAppOneModule));

            Bind<IAppvModule>().To<AppvModule>()
                .Named(Model.Module.AppVApps.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IAppvModule>(
                Model.Module.AppVApps.ToString(),
                Model.Module.AppVApps, typeof(AppvModule));

            Bind<IAdministrativeTemplateModule>().To<AdministrativeTemplateModule>()
                .Named(Model.Module.AdministrativeTemplate.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IAdministrativeTemplateModule>(
                Model.Module.AdministrativeTemplate.ToString(),
                Model.Module.AdministrativeTemplate, typeof(AdministrativeTemplateModule));

            Bind<IRegistryModuleLocalBackup>().To<RegistryModuleLocalBackup>()
                .Named(Model.Module.RegistryLocalBackup.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IRegistryModuleLocalBackup>(
                Model.Module.RegistryLocalBackup.ToString(),
                Model.Module.RegistryLocalBackup, typeof(RegistryModuleLocalBackup));

            Bind<ITriggerPointsModule>().To<TriggerPointsModule>()
                .Named(Model.Module.TriggerPoints.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<ITriggerPointsModule>(
                Model.Module.TriggerPoints.ToString(),
                Model.Module.TriggerPoints);

            Bind<IAppRestrictionsModule>().To<AppRestrictionsModule>()
                .Named(Model.Module.AppRestrictions.ToString());
            // This helper is unnamed and transient. If it is resolved while AppRestrictionsModule
            // is being built, it receives that module's log manager, because WhenAnyAncestorNamed
            // checks the whole chain of parent requests.
            Bind<IPolFileSecurityManager>().To<PolFileSecurityManager>();
            if (!isSingleLog) BindLogManagerToModuleScope<IAppRestrictionsModule>(
                Model.Module.AppRestrictions.ToString(),
                Model.Module.AppRestrictions);

            Bind<IApplicationLauncherModule>().To<ApplicationLauncherModule>()
                .Named(Model.Module.ApplicationLauncher.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IApplicationLauncherModule>(
                Model.Module.ApplicationLauncher.ToString(),
                Model.Module.ApplicationLauncher);

            Bind<IProfileCleanupModule>().To<ProfileCleanupModule>()
                .Named(Model.Module.ProfileCleanup.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IProfileCleanupModule>(
                Model.Module.ProfileCleanup.ToString(),
                Model.Module.ProfileCleanup);

            Bind<IVirtualDiskModule>().To<VirtualDiskModule>()
                .Named(Model.Module.ProfileDisk.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IVirtualDiskModule>(
                Model.Module.ProfileDisk.ToString(),
                Model.Module.ProfileDisk);

            Bind<IPrinterInstallModule>().To<PrinterInstallModule>()
                .Named(Model.Module.PrinterInstalls.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IPrinterInstallModule>(
                Model.Module.PrinterInstalls.ToString(),
                Model.Module.PrinterInstalls);
            // All three printer retry settings are bound by constructor parameter name and
            // captured at Load time. The parameter names in PrinterModule must stay
            // connectTimeoutInMs, maxAttemptsToAdd and waitBetweenRetriesInMs.
            Bind<IPrinterModule>().To<PrinterModule>()
                .Named(Model.Module.Printers.ToString())
                .WithConstructorArgument("connectTimeoutInMs", _settingsManager.PrintersConnectTimeoutInMs)
                .WithConstructorArgument("maxAttemptsToAdd", _settingsManager.PrintersMaxAttemptsToAdd)
                .WithConstructorArgument("waitBetweenRetriesInMs", _settingsManager.PrintersWaitBetweenRetriesInMs);

            if (!isSingleLog) BindLogManagerToModuleScope<IPrinterModule>(
                Model.Module.Printers.ToString(),
                Model.Module.Printers);

            // These printer helpers have no name. When resolved under the Printers or
            // PrinterInstalls module, they inherit that module's scoped log manager through the
            // ancestor check.
            Bind<IPrinterModuleAction>().To<PrinterModuleAction>();
            Bind<IPrinterInstallModuleAction>().To<PrinterInstallModuleAction>();
            Bind<IPrinterRefreshTokenManager>().To<PrinterRefreshTokenManager>();


            Bind<IFlexAppDiaModule>().To<FlexAppDiaModule>()
                .Named(Model.Module.FlexAppDIA.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IFlexAppDiaModule>(
                Model.Module.FlexAppDIA.ToString(),
                Model.Module.FlexAppDIA);

            Bind<IElevationModule>().To<ElevationModule>()
                .Named(Model.Module.PrivilegeElevation.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IElevationModule>(
                Model.Module.PrivilegeElevation.ToString(),
                Model.Module.PrivilegeElevation);
            Bind<IBrisatecElevationServiceTranslator>().To<BrisatecElevationServiceTranslator>();
            Bind<IBrisatecElevationServiceSerializer>().To<BrisatecElevationServiceSerializer>();

            Bind<IFileAssociationModule>().To<FileAssociationModule>()
                .Named(Model.Module.FileAssociations.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IFileAssociationModule>(
                Model.Module.FileAssociations.ToString(),
                Model.Module.FileAssociations);

            // This backup binding gets a name but no per-module log binding. Its ILogManager comes
            // from an enclosing named module when it is built as part of one, and from the default
            // otherwise.
            Bind<IFileAssociationBackup>().To<FileAssociationBackup>()
                .Named(Model.Module.FileAssociationBackup.ToString());

            Bind<IPortabilityModule>().To<PortabilityModule>()
                .Named(Model.Module.PortabilitySettings.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IPortabilityModule>(
                Model.Module.PortabilitySettings.ToString(),
                Model.Module.PortabilitySettings);

            // The settings object is cast to read a portability-only flag. The hashing swap below
            // is registered only when that flag is set, and the decision is fixed for the kernel's
            // lifetime.
            if (((IPortabilitySettings)_settingsManager).PortabilityDisableHashing)
            {
                // This conditional binding applies only when the PortabilitySettings module is
                // somewhere up the request chain, and Ninject prefers a matching conditional
                // binding over an unconditional one. Code resolved outside the portability
                // module's tree does not see this mock provider. Within it, one instance is
                // shared.
                Bind<IFipsCompliantHashAlgorithmProvider>().To<MockHashAlgorithmProvider>().WhenAnyAncestorNamed(Model.Module.PortabilitySettings.ToString())
                    .InSingletonScope();
            }

            Bind<ILogonFailFileManager>().To<LogonFailFileManager>();
            Bind<ILogonFailFileManagerV2>().To<LogonFailFileManagerV2>();

            // The V2 and V3 portability services and the archive types below are unnamed and
            // transient. When they are built as dependencies of the named portability module, they
            // share its scoped log manager. Resolved on their own, they use the default.
            Bind<IPortabilityModuleV2>().To<PortabilityModuleV2>();
            Bind<IPortabilityModuleV3>().To<PortabilityModuleV3>();
            Bind<IVersionResolver>().To<VersionResolver>();
            Bind<IFolderPathTranslator>().To<FolderPathTranslator>();
            Bind<IRetentionPolicyManager>().To<RetentionPolicyManager>();

            Bind<IClassicArchiveTranslator>().To<ClassicArchiveTranslator>();
            Bind<IClassicArchiveRegistryIniSerializer>().To<ClassicArchiveRegistryIniSerializer>();
            Bind<IClassicArchiveFolderIniSerializer>().To<ClassicArchiveFolderIniSerializer>();
            Bind<IClassicArchiveLrtsSerializer>().To<ClassicArchiveLrtsSerializer>();

            Bind<IClassicArchiveBackup>().To<ClassicArchiveBackup>();
            Bind<IClassicArchiveFileSystemBackup>().To<ClassicArchiveFileSystemBackup>();
            Bind<IClassicArchiveFileSystemIniBackup>().To<ClassicArchiveFileSystemIniBackup>();
            Bind<IClassicArchiveRegistryBackup>().To<ClassicArchiveRegistryBackup>();
            Bind<IClassicArchiveRegistryIniBackup>().To<ClassicArchiveRegistryIniBackup>();

            Bind<IClassicArchiveRestore>().To<ClassicArchiveRestore>();
            Bind<IClassicArchiveFileSystemRestore>().To<ClassicArchiveFileSystemRestore>();
            Bind<IClassicArchiveFileSystemIniRestore>().To<ClassicArchiveFileSystemIniRestore>();
            Bind<IClassicArchiveRegistryRestore>().To<ClassicArchiveRegistryRestore>();
            Bind<IClassicArchiveRegistryIniRestore>().To<ClassicArchiveRegistryIniRestore>();

            Bind<IArchiveGroupTranslator>().To<ArchiveGroupTranslator>();
            Bind<IArchiveCompressionInfoTranslator>().To<ArchiveCompressionInfoTranslator>();
            Bind<IFolderArchiveTranslator>().To<FolderArchiveTranslator>();
            Bind<IRegistryArchiveTranslator>().To<RegistryArchiveTranslator>();

            Bind<IArchiveManifestManager>().To<ArchiveManifestManager>();
            Bind<IArchiveManifestSingleManager>().To<ArchiveManifestSingleManager>();
            Bind<IArchiveManifestSplitManager>().To<ArchiveManifestSplitManager>();

            // Restore markers, file metrics and custom paths are separate transient services. Any
            // state one of them holds does not carry over to another resolution.
            Bind<IRestoreMarkerManager>().To<RestoreMarkerManager>();
            Bind<IFileMetricTracker>().To<FileMetricTracker>();
            Bind<IArchiveCustomPathManager>().To<ArchiveCustomPathManager>();

            Bind<IArchiveBackup>().To<ArchiveBackup>();
            Bind<IArchiveFolderBackup>().To<ArchiveFolderBackup>();

            Bind<IArchiveRestore>().To<ArchiveRestore>();
            Bind<IArchiveFolderRestore>().To<ArchiveFolderRestore>();
            Bind<IArchiveRegistryRestore>().To<ArchiveRegistryRestore>();

            Bind<IArchiveRegistryBackup>().To<ArchiveRegistryBackup>();

            Bind<IPortabilityRefresh>().To<PortabilityRefresh>();

            Bind<IMessageBoxModule>().To<MessageBoxModule>()
                .Named(Model.Module.MessageBoxes.ToString());
            // The message-box display helper is bound without a name. It follows the scoping rules
            // of whichever named module requests it.
            Bind<IMessageBoxShow>().To<MessageBoxShow>();
            if (!isSingleLog) BindLogManagerToModuleScope<IMessageBoxModule>(
                Model.Module.MessageBoxes.ToString(),
                Model.Module.MessageBoxes);

            Bind<IInternetProxyModule>().To<InternetProxyModule>()
                .Named(Model.Module.InternetProxy.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IInternetProxyModule>(
                Model.Module.InternetProxy.ToString(),
                Model.Module.InternetProxy);

            Bind<IOfficeOptionsModule>().To<OfficeOptionsModule>()
                .Named(Model.Module.OfficeOptions.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IOfficeOptionsModule>(
                Model.Module.OfficeOptions.ToString(),
                Model.Module.OfficeOptions);

            Bind<IOfficeFileLocationsModule>().To<OfficeFileLocationsModule>()
                .Named(Model.Module.OfficeFileLocations.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IOfficeFileLocationsModule>(
                Model.Module.OfficeFileLocations.ToString(),
                Model.Module.OfficeFileLocations);

            Bind<IIniModule>().To<IniModule>()
                .Named(Model.Module.INIFiles.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IIniModule>(
                Model.Module.INIFiles.ToString(),
                Model.Module.INIFiles);
            // The INI parser is transient. Each module or service that requests it gets its own
            // parser.
            Bind<IIniParser>().To<IniParser>();

            Bind<IWindowsOptionsModule>().To<WindowsOptionsModule>()
                .Named(Model.Module.WindowsOptions.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IWindowsOptionsModule>(
                Model.Module.WindowsOptions.ToString(),
                Model.Module.WindowsOptions);

            Bind<IRDPClientModule>().To<RDPClientModule>()
                .Named(Model.Module.RDPClient.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IRDPClientModule>(
                Model.Module.RDPClient.ToString(),
                Model.Module.RDPClient);

            Bind<IOutlookModule>().To<OutlookModule>()
                .Named(Model.Module.Outlook.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IOutlookModule>(
                Model.Module.Outlook.ToString(),
                Model.Module.Outlook);    
            
            Bind<IInventoryModule>().To<InventoryModule>()
                .Named(Model.Module.Inventory.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IInventoryModule>(
                Model.Module.Inventory.ToString(),
                Model.Module.Inventory);

            Bind<IInternetExplorerModule>().To<InternetExplorerModule>()
                .Named(Model.Module.InternetExplorer.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IInternetExplorerModule>(
                Model.Module.InternetExplorer.ToString(),
                Model.Module.InternetExplorer);

            Bind<IPathModule>().To<PathModule>()
                .Named(Model.Module.Path.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IPathModule>(
                Model.Module.Path.ToString(),
                Model.Module.Path);

            Bind<IShortcutModule>().To<ShortcutModule>()
                .Named(Model.Module.Shortcuts.ToString());
            // Both shortcut implementation versions are bound next to the named Shortcuts module.
            // When they are built under it, they log through its scoped log manager.
            Bind<IShortcutModuleV1>().To<ShortcutModuleV1>();
            Bind<IShortcutModuleV2>().To<ShortcutModuleV2>();
            if (!isSingleLog) BindLogManagerToModuleScope<IShortcutModule>(
                Model.Module.Shortcuts.ToString(),
                Model.Module.Shortcuts);

            Bind<IThinAppModule>().To<ThinAppModule>()
                .Named(Model.Module.ThinApp.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IThinAppModule>(
                Model.Module.ThinApp.ToString(),
                Model.Module.ThinApp);

            Bind<IFolderRedirectionModule>().To<FolderRedirectionModule>()
                .Named(Model.Module.FolderRedirection.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IFolderRedirectionModule>(
                Model.Module.FolderRedirection.ToString(),
                Model.Module.FolderRedirection);

            Bind<IFontsModule>().To<FontsModule>()
                .Named(Model.Module.Fonts.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IFontsModule>(
                Model.Module.Fonts.ToString(),
                Model.Module.Fonts);
                
            Bind<IUserDefinedScriptModule>().To<UserDefinedScriptModule>()
                .Named(Model.Module.UserDefinedScripts.ToString());
            if (!isSingleLog) BindLogManagerToModuleScope<IUserDefinedScriptModule>(
                Model.Module.UserDefinedScripts.ToString(),
                Model.Module.UserDefinedScripts);
            #endregion

            // This runs after every binding is registered, so IComputerInfo can be built with all
            // its dependencies. The timeout is written onto the instance resolved here, so it
            // reaches later consumers only if they receive that same instance.
            Kernel.Get<IComputerInfo>().TimeoutMsForIsRDSWmi = Kernel.Get<ISettingsManager>().TimeoutMsForIsRDSWmi;
        }

        /// <summary>
        /// Bind LogManager as singleton to a module (i.e. scope)
        /// </summary>
        /// <typeparam name="T">A module interface/class for binding</typeparam>
        /// <param name="scope">How the module is named - essential needed for layering</param>
        /// <param name="module">Global Module enum from settings manager</param>
        private void BindLogManagerToModuleScope<T>(string scope, Model.Module module, Type type = null)
        {
            // A per-module log manager is bound only when per-module logging is switched on or a
            // log name is given. Otherwise, even in a multi-module run, every module uses the
            // default log manager from Load.
            if (_settingsManager.LogPerModule || !string.IsNullOrEmpty(_settingsManager.LogName))
            {
                // Ninject prefers this conditional binding over the unconditional default whenever
                // the request chain contains a binding named scope. It is a singleton per binding,
                // so each module gets exactly one log manager of its own. For example, resolving
                // the Printers module and all its helpers yields one ClientLogManager built with
                // module = Printers.
                Bind<ILogManager>().To<ClientLogManager>()
                    .WhenAnyAncestorNamed(scope)
                    .InSingletonScope()
                    .WithConstructorArgument("module", module);
            }
        }

        /// <summary>
        /// Bind LogManager as singleton to a module (i.e. scope)
        /// </summary>
        /// <typeparam name="T">A module interface/class for binding</typeparam>
        /// <param name="scope">How the module is named - essential needed for layering</param>
        private void BindLogManagerToNamedScope<T>(string scope)
        {
            // This uses the same switch as the module-scoped variant, so both kinds of scoped log
            // binding appear and disappear together.
            if (_settingsManager.LogPerModule || !string.IsNullOrEmpty(_settingsManager.LogName))
            {
                // Unlike the module variant, this passes no "module" constructor argument.
                // ClientLogManager's own constructor decides which log the instance writes to.
                Bind<ILogManager>().To<ClientLogManager>()
                    .WhenAnyAncestorNamed(scope)
                    .InSingletonScope();
            }
        }
    }
}
