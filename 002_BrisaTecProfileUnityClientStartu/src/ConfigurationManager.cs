/*
 * Answers the client startup's configuration queries, mostly by reading the shared application
 * settings on every access rather than holding its own copy, so changes made to those settings
 * before a property is read are seen by it. A few properties derive values instead. Paths fall
 * back to the executing folder, Program Files or Temp, the destination path probes the file system
 * for an uninstaller, and the log file name is built from user, machine and current time. The
 * temporary path is looked up in the registry and cached, while the Azure endpoint and transfer
 * members and the S3 service URL return fixed values.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Startup.Properties;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup
{
    /// <summary>
    /// Implements the general configuration interface and the per-storage settings interfaces
    /// together, so this one object can be handed to each of those consumers.
    /// </summary>
    class ConfigurationManager : IConfigurationManager, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly IFileManager _fileManager;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Caches TemporaryPath once it holds a non-empty value; it is null until the first read.
        /// </summary>
        private string _tempPath;

        /// <summary>
        /// Only stores the collaborators; nothing is read or probed until a property is accessed.
        /// </summary>
        public ConfigurationManager(IComputerInfo computerInfo, IFileManager fileManager, IEnvironmentVariableTranslator environmentVariableTranslator, IRegistryManager registryManager)
        {
            _computerInfo = computerInfo;
            _fileManager = fileManager;
            _environmentVariableTranslator = environmentVariableTranslator;
            _registryManager = registryManager;
        }

        private string ProfileUnitySubFolder => "ProfileUnity";
        private string ClientSubFolder => "Client";
        /// <summary>
        /// Name of the file whose presence in the destination folder makes
        /// DestinationPathCalculated append the Client sub folder.
        /// </summary>
        private string UseClientSubfolderIdentifyingFile => "uninstall.exe";

        /// <summary>
        /// Passed through the translator's ReplaceWithoutLogging on each read; an empty result
        /// makes LogFileNameAndPathCalculated generate a name.
        /// </summary>
        public string LogName => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName);
        /// <summary>
        /// The /SourcePath switch; when empty SourcePathCalculated falls back to the executing folder.
        /// </summary>
        public string SourcePathRaw => Settings.Default.SourcePath;
        /// <summary>
        /// The /DestinationPath switch; when empty the destination starts from Program Files plus the
        /// ProfileUnity folder.
        /// </summary>
        public string DestinationPathRaw => Settings.Default.DestinationPath;
        /// <summary>
        /// Also translated on each read; when empty the log goes under Temp\ProfileUnity, otherwise
        /// the value is trimmed before use.
        /// </summary>
        public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath);

        public string TemporaryPath
        {
            get
            {
                // Returns the cached value only when it is non-empty, so an empty outcome below is
                // recomputed, registry lookup included, on the next read.
                if (!string.IsNullOrEmpty(_tempPath))
                {
                    return _tempPath;
                }

                // Reads TmpPath from the product's key in the Wow6432Node branch of HKLM using the
                // default registry view.
                _tempPath = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity", "TmpPath", RegistryView.Default);
                // A missing, empty or whitespace-only registry value falls back to the process's
                // temp variable, and to an empty string when that is unset too.
                if (string.IsNullOrWhiteSpace(_tempPath))
                {
                    _tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
                }

                return _tempPath;
            }
        }

        public bool SkipApplicationSetup => Settings.Default.SkipApplicationSetup;
        public bool SkipDotNetInstall => Settings.Default.SkipDotNetInstall;
        /// <summary>
        /// An empty setting yields the relative path Program Files\ProfileUnity, which has no drive
        /// or leading separator.
        /// </summary>
        public string ProfileUnityRelativePath => string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath)? @"Program Files\ProfileUnity" : Settings.Default.ProfileUnityRelativePath;
        /// <summary>
        /// The Azure members are fixed and never read the settings: null suffix and protocol,
        /// sixteen concurrent transfers, and 1 MB initial and maximum transfer sizes.
        /// </summary>
        public string AzureEndpointSuffix => null;
        public string AzureEndpointProtocol => null;
        public int AzureMaximumConcurrency => 16;
        public int AzureInitialTransferSizeMb => 1;
        public int AzureMaximumTransferSizeMb => 1;

        public string ClientVersion => Settings.Default.ClientVersion;
        /// <summary>
        /// Version file names prefix version_ to the setting, e.g. ClientVersion B gives version_B;
        /// Main may replace a default setting with the build version before this is read.
        /// </summary>
        public string ClientVersionFileName => $"version_{ClientVersion}";
        /// <summary>
        /// An empty SourcePath falls back to the folder the executable runs from.
        /// </summary>
        public string SourcePathCalculated => string.IsNullOrEmpty(SourcePathRaw) ? _computerInfo.ExecutingFromPath : SourcePathRaw;

        public string DestinationPathCalculated
        {
            get
            {
                // Example: with no DestinationPath and Program Files at C:\Program Files this
                // gives C:\Program Files\ProfileUnity, then C:\Program Files\ProfileUnity\Client
                // if uninstall.exe exists there; the file check runs again on every read.
                var destinationPath = string.IsNullOrEmpty(DestinationPathRaw) ? Path.Combine(_computerInfo.EnvironmentProgramFiles, ProfileUnitySubFolder) : DestinationPathRaw;

                // An uninstaller in the folder marks a layout that uses the client sub folder.
                if (_fileManager.Exists(Path.Combine(destinationPath, UseClientSubfolderIdentifyingFile)) &&
                    !string.IsNullOrEmpty(ClientSubFolder))
                {
                    destinationPath = Path.Combine(destinationPath, ClientSubFolder);
                }

                return destinationPath;
            }
        }
        public string LogLevel => Settings.Default.LogLevel;
        public string LogFileNameAndPathCalculated
        {
            get
            {
                // One DateTime.Now read feeds both the date and time parts, but each property read
                // takes a new one, so two reads seconds apart can name different files.
                var dt = DateTime.Now;
                // Without LogName the name is startup_update_ plus the domain and machine names
                // stripped of everything outside A-Z, a-z and 0-9, then yyyyMMdd and HHmmss; e.g.
                // domain CORP-01 and machine PC_7 give
                // startup_update_CORP01_PC7_<yyyyMMdd>_<HHmmss>.log.
                var logFile = string.IsNullOrEmpty(LogName) ? $"startup_update_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentMachineName, "[^A-Za-z0-9]+", "")}_{dt.ToString("yyyyMMdd")}_{dt.ToString("HHmmss")}.log" : LogName;
              
                // The suffix check is case-sensitive: a LogName of run becomes run.log, while
                // run.log is kept as is.
                if (!logFile.EndsWith(".log"))
                {
                    logFile = $"{logFile}.log";
                }

                // Path.Combine returns logFile unchanged when it is rooted, so an absolute LogName
                // overrides the folder entirely.
                return Path.Combine(string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(),logFile);
            }
        }

        public bool Uninstall => Settings.Default.Uninstall;
        public bool Debug => Settings.Default.Debug;
        public int ServiceTimeoutInMs => Settings.Default.ServiceTimeoutInMs;
        public string UserInitToReplaceFileNameAndPath => Settings.Default.UserInitToReplaceFileNameAndPath;
        /// <summary>
        /// Install flags are ordered levels and can be compared with AtLeast from ExtensionClass.
        /// </summary>
        public InstallFlag InstallTools => Settings.Default.InstallTools;

        #region Tools

        public InstallFlag InstallStartMenu => Settings.Default.InstallStartMenu;
        public InstallFlag InstallElevation => Settings.Default.InstallElevation;

        public InstallFlag InstallElevation_BrisatecElevationService => Settings.Default.InstallElevation_BrisatecElevationService;
        public InstallFlag InstallProfile => Settings.Default.InstallProfile;

        public InstallFlag InstallProfile_BrisatecProfileService => Settings.Default.InstallProfile_BrisatecProfileService;
        /// <summary>
        /// Unlike the other flags, an Unknown FlexApp flag is reported as Deploy, so only an
        /// explicit setting or the /InstallFlexAppService switch yields another level.
        /// </summary>
        public InstallFlag InstallFlexApp => Settings.Default.InstallFlexApp == InstallFlag.Unknown ? InstallFlag.Deploy : Settings.Default.InstallFlexApp;

        public InstallFlag InstallFlexApp_BrisatecContainerService => Settings.Default.InstallFlexApp_BrisatecContainerService;
        public InstallFlag InstallFlexApp_BrisatecProcInfoService => Settings.Default.InstallFlexApp_BrisatecProcInfoService;
        public InstallFlag InstallFlexApp_BrisatecUserAppService => Settings.Default.InstallFlexApp_BrisatecUserAppService;
        public InstallFlag InstallFlexApp_ProfileDisk => Settings.Default.InstallFlexApp_ProfileDisk;

        public InstallFlag InstallFlexApp_FlexAppSandboxInstall =>
            Settings.Default.InstallFlexApp_FlexAppSandboxInstall;

        public InstallFlag InstallFlexApp_LwEnvironmentService => Settings.Default.InstallFlexApp_LwEnvironmentService;
        public bool InstallFlexApp_ProfileDisk_SetPdusecontainerservice => Settings.Default.InstallFlexApp_ProfileDisk_SetPdusecontainerservice;
        public bool InstallFlexApp_ProfileDisk_SetPdsecure => Settings.Default.InstallFlexApp_ProfileDisk_SetPdsecure;
        public bool InstallFlexApp_ProfileDisk_SetPdUseJunction => Settings.Default.InstallFlexApp_ProfileDisk_SetPdUseJunction;
        public string InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers => Settings.Default.InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers;
        public bool InstallFlexApp_BrisatecContainerService_RunAsServiceAccount =>
            Settings.Default.InstallFlexApp_BrisatecContainerService_RunAsServiceAccount;

        public InstallFlag InstallClientDotNet => Settings.Default.InstallClientDotNet;
        public InstallFlag InstallClientDotNet_ProuNetCmdService => Settings.Default.InstallClientDotNet_ProuNetCmdService;
        public InstallFlag InstallClientDotNet_ProuNetClientService => Settings.Default.InstallClientDotNet_ProuNetClientService;
        public InstallFlag InstallClientDotNet_ProuNetClientLicenseService => Settings.Default.InstallClientDotNet_ProuNetClientLicenseService;
        /// <summary>
        /// A zero setting is reported as 1; any other value, negative included, passes through
        /// unchanged.
        /// </summary>
        public int DecompressZipRetryCount => Settings.Default.DecompressZipRetryCount == 0 ? 1 : Settings.Default.DecompressZipRetryCount;
        public bool PureDotNet => Settings.Default.PureDotNet;
        public bool PreInstallVhdDriver => Settings.Default.PreInstallVhdDriver;
        #endregion

        public bool RunChainLoader => Settings.Default.RunChainLoader;

        public int MaxWaitTimeForClientExeToFinishInMs => Settings.Default.MaxWaitTimeForClientExeToFinishInMs;
        public string ElevationVersion => Settings.Default.ElevationVersion;
        public string ElevationVersionFileName => $"version_{ElevationVersion}";
        public string FlexAppVersion => Settings.Default.FlexAppVersion;
        public string FlexAppVersionFileName => $"version_{FlexAppVersion}";
        public string ProfileVersion => Settings.Default.ProfileVersion;
        public string ProfileVersionFileName => $"version_{ProfileVersion}";
        public string ClientDotNetVersion => Settings.Default.ClientDotNetVersion;
        public string ClientDotNetVersionFileName => $"version_{ClientDotNetVersion}";
        public bool AllowRebootOnContainerServiceUpgrade => Settings.Default.AllowRebootOnContainerServiceUpgrade;
        public int WaitTimeIfAppStreamDetectedInMs => Settings.Default.WaitTimeIfAppStreamDetectedInMs;
        /// <summary>
        /// The S3 service URL is always null, while the S3 timeouts come from the settings as
        /// strings.
        /// </summary>
        public string S3ServiceUrl => null;
        public string S3ReadWriteTimeoutMs => Settings.Default.S3ReadWriteTimeoutMs;
        public string S3TimeoutMs => Settings.Default.S3TimeoutMs;
        public bool DisableSplash_DontHandleDelayedDesktopSwitchTimeout => Settings.Default.DisableSplash_DontHandleDelayedDesktopSwitchTimeout;

        public bool EnableMPRNotifications => Settings.Default.EnableMPRNotifications;
        public int TimeoutMsForIsRDSWmi => Settings.Default.TimeoutMsForIsRDSWmi;
        public bool ClientServiceUseSystem => Settings.Default.ClientServiceUseSystem;

        #region Standalone Installer JIT Configuration

        public string InstallStandaloneLogOffScript => Settings.Default.InstallStandaloneLogOffScript;
        /// <summary>
        /// Standalone members pass setting values through unchanged, and several drop the
        /// Standalone_ prefix in the setting's name, e.g. Standalone_UserINIPath reads UserINIPath.
        /// </summary>
        public string Standalone_EnableProUClient => Settings.Default.EnableProUClient;

        public string Standalone_UserINIPath => Settings.Default.UserINIPath;

        public string Standalone_INIPath => Settings.Default.INIPath;

        public string Standalone_ClientServiceCredsPath => Settings.Default.ClientServiceCredsPath;

        public string Standalone_ClientSettingsPath => Settings.Default.ClientSettingsPath;

        public string Standalone_MountProUServiceAccount => Settings.Default.MountProUServiceAccount;

        public string Standalone_MountProULocalAccount => Settings.Default.MountProULocalAccount;

        public string Standalone_AmazonS3StorageCreds => Settings.Default.AmazonS3StorageCreds;

        public string Standalone_PrimaryAzureStorageCreds => Settings.Default.PrimaryAzureStorageCreds;

        public string Standalone_SecondaryAzureStorageCreds => Settings.Default.SecondaryAzureStorageCreds;

        public string Standalone_GoogleStorageCreds => Settings.Default.GoogleStorageCreds;

        public string Standalone_SecondaryPaths => Settings.Default.SecondaryPaths;

        public string Standalone_LicenseServerConnectionString => Settings.Default.LicenseServerConnectionString;

        #endregion

        public bool AllowRebootWhenCredMgrIsLocked { get { return Settings.Default.AllowRebootWhenCredMgrIsLocked; } }

        public bool NoTrace => Settings.Default.NoTrace;

        public bool CleanupSource => Settings.Default.CleanupSource;

        public bool EnableLockDiagnostics => Settings.Default.EnableLockDiagnostics;
    }
}
