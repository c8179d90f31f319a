/*
 * Serves the client's configuration through one object that implements several settings
 * interfaces, so each consumer sees only the slice it needs. Every property reads
 * Properties.Settings.Default again on each access and caches nothing. Most properties pass stored
 * values straight through. A few replace empty or non-positive values with defaults, parse text
 * into enums or flag sets, or fall back to registry values read through the injected registry
 * manager. Repeated reads of Mode, IsLogon and the other mode checks, Module, and Ini therefore
 * redo their parsing or registry lookups every time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability;

namespace BrisaTec.ProfileUnity.Client
{
    class SettingsManager : ISettingsManager, IPortabilitySettings, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {

        /// <summary>
        /// Only the Ini and PortabilityDisableHashing getters use these dependencies; every other
        /// property depends on the settings store alone.
        /// </summary>
        readonly IComputerInfo _computerInfo;
        readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly IRegistryManager _registryManager;

        public SettingsManager (
          IComputerInfo computerInfo,
          IRegistryManager registryManager,
          IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _registryManager = registryManager;
            _environmentVariableTranslator = environmentVariableTranslator;
        }


        /// <summary>
        /// A null or empty setting yields a built-in path with no drive letter and no leading
        /// backslash.
        /// </summary>
        public string ProfileUnityRelativePath { get
            {
                return string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath) ? @"Program Files\ProfileUnity" : Properties.Settings.Default.ProfileUnityRelativePath;
            } }
        public string AzureEndpointSuffix { get { return null; } }
        public string AzureEndpointProtocol { get { return null; } }
        public int AzureMaximumConcurrency { get { return Properties.Settings.Default.AzureMaximumConcurrency; } }
        public int AzureInitialTransferSizeMb { get { return Properties.Settings.Default.AzureInitialTransferSizeMb; } }
        public int AzureMaximumTransferSizeMb { get { return Properties.Settings.Default.AzureMaximumTransferSizeMb; } }
        /// <summary>
        /// Zero or negative values fall back to 1048576. For example, a stored 0 returns 1048576,
        /// while a stored 65536 is returned unchanged.
        /// </summary>
        public int PortabilityCopyBufferSize {
            get
            {
                return Properties.Settings.Default.PortabilityCopyBufferSize <= 0 ? 1048576 : Properties.Settings.Default.PortabilityCopyBufferSize;
            } }
        /// <summary>
        /// Uses the same rule as PortabilityCopyBufferSize: anything at or below zero becomes
        /// 1048576.
        /// </summary>
        public int PortabilityBlockSize {
            get
            {
                return Properties.Settings.Default.PortabilityBlockSize <= 0 ? 1048576 : Properties.Settings.Default.PortabilityBlockSize;
            }
        }
        /// <summary>
        /// Enum.TryParse overwrites res even when it fails, setting it to the enum's zero value. A
        /// missing, misspelled or wrong-case name therefore yields that zero value, and the initial
        /// new() has no effect. A numeric string is accepted as its underlying value.
        /// </summary>
        public PortabilityCompression PortabilityCompression
        {
            get
            {
                var res = new PortabilityCompression();
                Enum.TryParse(Properties.Settings.Default.PortabilityCompression, out res);
                return res;
            }
        }
        /// <summary>
        /// Follows the same parse rule as PortabilityCompression, so text that cannot be parsed
        /// gives the zero value of CompressionLevel.
        /// </summary>
        public CompressionLevel PortabilityCompressionLevel
        {
            get
            {
                var res = new CompressionLevel();
                Enum.TryParse(Properties.Settings.Default.PortabilityCompressionLevel, out res);
                return res;
            }
        }
        public PortabilityFormat PortabilityFormat
        {
            get
            {
                var res = new PortabilityFormat();
                Enum.TryParse(Properties.Settings.Default.PortabilityFormat, out res);
                return res;
            }
        }
        public Format PortabilityRegFormat
        {
            get
            {
                var res = new Format();
                Enum.TryParse(Properties.Settings.Default.PortabilityRegFormat, out res);
                return res;
            }
        }
        public bool PortabilityForceRestore { get { return Properties.Settings.Default.PortabilityForceRestore; } }
        public bool PortabilityForceBackup { get { return Properties.Settings.Default.PortabilityForceBackup; } }
        /// <summary>
        /// A non-empty setting always wins: only "1" means true, and any other non-empty text means
        /// false without consulting the registry. The registry is read only when the setting is
        /// null or empty.
        /// </summary>
        public bool PortabilityDisableHashing
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.PortabilityDisableHashing))
                {
                    var res = _registryManager.GetValue(@"HKEY_CURRENT_USER\Software\Example Vendor\ProfileUnity", @"LRTSDisabled", Microsoft.Win32.RegistryView.Default);
                    // A missing or empty registry value gives false. Otherwise only the exact
                    // string "1" gives true, so "0", "true" or " 1" all give false.
                    return string.IsNullOrEmpty(res) ? false : res == @"1";
                }
                return Properties.Settings.Default.PortabilityDisableHashing == @"1";
            }
        }
        public bool PortabilityLogonParallelRules { get { return Properties.Settings.Default.PortabilityLogonParallelRules; } }
        public bool PortabilityLogoffParallelRules { get { return Properties.Settings.Default.PortabilityLogoffParallelRules; } }
        public bool PortabilityParallelRegAndFile { get { return Properties.Settings.Default.PortabilityParallelRegAndFile; } }
        public bool PortabilityHashFilesForDebugging { get { return Properties.Settings.Default.PortabilityHashFilesForDebugging; } }
        public StringCollection PortabilityUnlockFiles { get { return Properties.Settings.Default.PortabilityUnlockFiles; } }
        public bool PortabilityUnlockFilesEnabled { get { return Properties.Settings.Default.PortabilityUnlockFilesEnabled; } }
        public bool PortabilitySaveDespiteErrors { get { return Properties.Settings.Default.PortabilitySaveDespiteErrors; } }
        public bool PortabilitySupportLegacyFormat { get { return Properties.Settings.Default.PortabilitySupportLegacyFormat; } }
        public bool PortabilityDeelevate { get { return Properties.Settings.Default.PortabilityDeelevate; } }
        public bool SyncModule { get { return Properties.Settings.Default.SyncModule; } }
        public bool PortabilityPerArchiveErrorHandling { get { return Properties.Settings.Default.PortabilityPerArchiveErrorHandling; } }
        public bool PortabilityPostToEventLogOnFailure { get { return Properties.Settings.Default.PortabilityPostToEventLogOnFailure; } }
        public bool PortabilityPostToEventLogOnSuccess { get { return Properties.Settings.Default.PortabilityPostToEventLogOnSuccess; } }
        public bool PortabilitySkipFileArchiveCreationIfEmpty { get { return Properties.Settings.Default.PortabilitySkipFileArchiveCreationIfEmpty; } }
        public string S3ServiceUrl { get { return null; } }
        public string S3ReadWriteTimeoutMs { get { return Properties.Settings.Default.S3ReadWriteTimeoutMs; } }
        public string S3TimeoutMs { get { return Properties.Settings.Default.S3TimeoutMs; } }
        /// <summary>
        /// An empty setting reports "Fatal".
        /// </summary>
        public string LogLevel { get { return string.IsNullOrEmpty(Properties.Settings.Default.LogLevel) ? "Fatal" : Properties.Settings.Default.LogLevel; } }
        public string LogName { get { return Properties.Settings.Default.LogName; } }
        public string LogPath { get { return Properties.Settings.Default.LogPath; } }
        public bool LogPerModule { get { return Properties.Settings.Default.LogPerModule; } }

        /// <summary>
        /// An explicit setting takes precedence and is passed through the translator's
        /// ReplaceWithoutLogging, then trimmed. When the setting is empty, the path comes from
        /// registry values, and the executing-from path is used last.
        /// </summary>
        public string Ini
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.Ini))
                {
                    var computerIniPath = _registryManager.GetValue(@"HKEY_CURRENT_USER\Software\Example Vendor\ProfileUnity", @"INIPath", Microsoft.Win32.RegistryView.Default);
                    // The machine-wide UserINIPath is the first argument and the per-user INIPath
                    // is the second; swapping them would change which value GetFailoverUserIniPath
                    // receives in each role.
                    var result = RegistryConfiguration.GetFailoverUserIniPath(_registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Example Vendor\ProfileUnity", @"UserINIPath", Microsoft.Win32.RegistryView.Default), computerIniPath);

                    // When the registry yields null or an empty string, this falls back to
                    // _computerInfo.ExecutingFromPath2.
                    return string.IsNullOrEmpty(result) ? _computerInfo.ExecutingFromPath2 : result;
                }
                else
                {
                  return _environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.Ini).Trim();
                }
            }
        }
        public bool Silent { get { return Properties.Settings.Default.Silent; } }
        /// <summary>
        /// An empty setting means Logon alone. Otherwise the comma-separated names are ORed into
        /// one flag value starting from Unknown, so a result of Unknown alone means no entry
        /// parsed.
        /// </summary>
        public ConfigurationMode Mode
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.Mode)) {
                    return ConfigurationMode.Logon;
                } else {
                    // RemoveEmptyEntries drops blanks, so "Logon,,Logoff" is treated the same as
                    // "Logon,Logoff" and yields Logon | Logoff.
                    string []configModes = Properties.Settings.Default.Mode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    ConfigurationMode desiredMode = ConfigurationMode.Unknown;
                    foreach (var mode in configModes) {
                        var res = ConfigurationMode.Unknown;
                        // An entry that fails to parse is skipped rather than ORed in, even though
                        // TryParse has already set res to the zero value. A typo such as "Logof"
                        // is therefore ignored silently.
                        if (Enum.TryParse(mode, out res)) {
                            desiredMode |= res;
                        }
                    }

                    return desiredMode;
                }
            }
        }
        /// <summary>
        /// These checks require every bit of the named flag to be present in Mode. Each check
        /// re-reads and re-parses the setting, and an empty setting makes IsLogon true.
        /// </summary>
        public bool IsLogon { get { return (Mode & ConfigurationMode.Logon) == ConfigurationMode.Logon; } }
        public bool IsLogoff { get { return (Mode & ConfigurationMode.Logoff) == ConfigurationMode.Logoff; } }
        public bool IsPostflight { get { return (Mode & ConfigurationMode.Postflight) == ConfigurationMode.Postflight; } }
        public bool IsTrigger { get { return (Mode & ConfigurationMode.Trigger) == ConfigurationMode.Trigger; } }
        public bool Cache { get { return Properties.Settings.Default.Cache; } }
        public bool Splash { get { return Properties.Settings.Default.Splash; } }
        public bool InitialLogon { get { return Properties.Settings.Default.InitialLogon; } }
        /// <summary>
        /// An empty setting means the single entry All. Otherwise the comma-separated names are
        /// parsed and unknown names are dropped. If no name parses, the result is an empty list
        /// rather than All.
        /// </summary>
        public List<Model.Module> Module
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.Module)) {
                    return new List<Model.Module>() { Model.Module.All };
                } else {
                    var modules = Properties.Settings.Default.Module.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    List<Model.Module> result = new List<Model.Module>();
                    foreach(var module in modules) {
                        var res = Model.Module.Unassigned;
                        if (Enum.TryParse(module, out res))
                        {
                            result.Add(res);
                        }
                    }
                    // Distinct keeps the first occurrence of each value in its original order, so
                    // "All,All" becomes a one-element list.
                    result = result.Distinct().ToList();
                    return result;
                }
            }
        }
        /// <summary>
        /// Null is normalised to an empty string, so callers always get a non-null value.
        /// </summary>
        public string FilterResults { get {
                return string.IsNullOrEmpty(Properties.Settings.Default.FilterResults) ? "" : Properties.Settings.Default.FilterResults;
            } }
        public bool CleanupPostflight { get { return Properties.Settings.Default.CleanupPostflight; } }
        public bool PostflightEarlyViaKix { get { return Properties.Settings.Default.PostflightEarlyViaKix; } }
        public int PostflightDelayInMs { get { return Properties.Settings.Default.PostflightDelayInMs; } }
        public string ScriptName { get { return Properties.Settings.Default.ScriptName; } }
        public bool SuppressErrors { get { return Properties.Settings.Default.SuppressErrors; } }
        public bool DisplaySuppressedErrors { get { return Properties.Settings.Default.DisplaySuppressedErrors; } }
        /// <summary>
        /// Null is normalised to an empty string here as well, matching FilterResults.
        /// </summary>
        public string PersistedIniPath { get { return string.IsNullOrEmpty(Properties.Settings.Default.PersistedIniPath) ? "" : Properties.Settings.Default.PersistedIniPath; } }
        public int PrintersConnectTimeoutInMs { get { return Properties.Settings.Default.PrintersConnectTimeoutInMs; } }
        public int PrintersMaxAttemptsToAdd { get { return Properties.Settings.Default.PrintersMaxAttemptsToAdd; } }
        public int PrintersWaitBetweenRetriesInMs { get { return Properties.Settings.Default.PrintersWaitBetweenRetriesInMs; } }
        public int DriveMappingMapTimeoutInMs { get { return Properties.Settings.Default.DriveMappingMapTimeoutInMs; } }
        public bool AsyncModule { get { return Properties.Settings.Default.AsyncModule; } }
        public bool RegistryLocalBackupRestoreForRegModule { get { return Properties.Settings.Default.RegistryLocalBackupRestoreForRegModule; } }
        public bool RegistryLocalBackupRestoreForAdmxModule { get { return Properties.Settings.Default.RegistryLocalBackupRestoreForAdmxModule; } }
        public bool DisableSplash_DontHandleDelayedDesktopSwitchTimeout { get { return Properties.Settings.Default.DisableSplash_DontHandleDelayedDesktopSwitchTimeout; } }
        public bool PrintersDisablePostflight { get { return Properties.Settings.Default.PrintersDisablePostflight; } }
        public bool ProfileDiskHealthCheck { get { return Properties.Settings.Default.ProfileDiskHealthCheck; } }
        public bool FileAssociationBackup { get { return Properties.Settings.Default.FileAssociationBackup; } }
        public int FlexAppVhdMountTimeoutMs { get { return Properties.Settings.Default.FlexAppVhdMountTimeoutMs; } }
        public int ShortcutPostFlightWaitMs { get { return Properties.Settings.Default.ShortcutPostFlightWaitMs; } }
        public string ShortcutModuleVersion { get { return Properties.Settings.Default.ShortcutModuleVersion; } }
        public bool OneLog { get { return Properties.Settings.Default.OneLog; } }
        public bool SkipAdUserFieldPreload { get { return Properties.Settings.Default.SkipAdUserFieldPreload; } }
        public bool FilterParallelEvaluation { get { return Properties.Settings.Default.FilterParallelEvaluation; } }
        public bool LayeredAppParallelEvaluation { get { return Properties.Settings.Default.LayeredAppParallelEvaluation; } }
        public bool FlexAppNonJitCutReplayInBulk{ get { return Properties.Settings.Default.FlexAppNonJitCutReplayInBulk; } }
        public bool FlexAppNonJitCutReplayInParallel { get { return Properties.Settings.Default.FlexAppNonJitCutReplayInParallel; } }
        public int FlexAppBulkMountMaxGroupSize { get { return Properties.Settings.Default.FlexAppBulkMountMaxGroupSize; } }
        public bool LayeredAppAsyncExecution { get { return Properties.Settings.Default.LayeredAppAsyncExecution; } }
        /// <summary>
        /// If the text does not parse, this returns default(ProcessPriorityClass), which is the
        /// value 0. None of ProcessPriorityClass's named priorities equals 0, so that result can be
        /// told apart from any real priority.
        /// </summary>
        public ProcessPriorityClass BoostProcessPriority_InitialLogon { get
            {
                ProcessPriorityClass result;
                if (Enum.TryParse(Properties.Settings.Default.BoostProcessPriority_InitialLogon, out result))
                {
                    return result;
                }
                return default(ProcessPriorityClass);
            }
        }
        /// <summary>
        /// Follows the same parse rule and zero fallback as BoostProcessPriority_InitialLogon, but
        /// reads the 7z setting.
        /// </summary>
        public ProcessPriorityClass BoostProcessPriority_7z
        {
            get
            {
                ProcessPriorityClass result;
                if (Enum.TryParse(Properties.Settings.Default.BoostProcessPriority_7z, out result))
                {
                    return result;
                }
                return default(ProcessPriorityClass);
            }
        }

        /// <summary>
        /// Like most pass-throughs here, these timeout and retry values have no default or range
        /// check, so zero or negative stored numbers reach callers unchanged.
        /// </summary>
        public string OfflineTestDnsEntry { get { return Properties.Settings.Default.OfflineTestDnsEntry; } }

        public int OfflineTestTimeoutMs { get { return Properties.Settings.Default.OfflineTestTimeoutMs; } }

        public int AzureGetGroupMaxTries { get { return Properties.Settings.Default.AzureGetGroupMaxTries; } }

        public int AzureGetGroupTimeoutSeconds { get { return Properties.Settings.Default.AzureGetGroupTimeoutSeconds; } }

        public int TimeoutMsForIsRDSWmi { get { return Properties.Settings.Default.TimeoutMsForIsRDSWmi; } }

        public int PowershellScriptFilterTimeoutMs { get { return Properties.Settings.Default.PowershellScriptFilterTimeoutMs; } }

        public int FlexAppMaxTries { get { return Properties.Settings.Default.FlexAppMaxTries; } }

        public int FlexAppSleepBetweenTriesMs { get { return Properties.Settings.Default.FlexAppSleepBetweenTriesMs; } }
        public bool HideAppRestrictNotify { get { return Properties.Settings.Default.HideAppRestrictNotify; } }
    }
}
