namespace BrisaTec.ProfileUnity.Client.Properties {
    
    
    /// <summary>
    /// The client's settings. Every property is user-scoped so the command line switches
    /// (CommandLineArgsManager.Map) and the common config file (ConfigFileManager.Update) can set
    /// it for the run; nothing here is saved back.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AsyncModule {
            get {
                return ((bool)(this["AsyncModule"]));
            }
            set {
                this["AsyncModule"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int AzureGetGroupMaxTries {
            get {
                return ((int)(this["AzureGetGroupMaxTries"]));
            }
            set {
                this["AzureGetGroupMaxTries"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int AzureGetGroupTimeoutSeconds {
            get {
                return ((int)(this["AzureGetGroupTimeoutSeconds"]));
            }
            set {
                this["AzureGetGroupTimeoutSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int AzureInitialTransferSizeMb {
            get {
                return ((int)(this["AzureInitialTransferSizeMb"]));
            }
            set {
                this["AzureInitialTransferSizeMb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int AzureMaximumConcurrency {
            get {
                return ((int)(this["AzureMaximumConcurrency"]));
            }
            set {
                this["AzureMaximumConcurrency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int AzureMaximumTransferSizeMb {
            get {
                return ((int)(this["AzureMaximumTransferSizeMb"]));
            }
            set {
                this["AzureMaximumTransferSizeMb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BoostProcessPriority_7z {
            get {
                return ((string)(this["BoostProcessPriority_7z"]));
            }
            set {
                this["BoostProcessPriority_7z"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BoostProcessPriority_InitialLogon {
            get {
                return ((string)(this["BoostProcessPriority_InitialLogon"]));
            }
            set {
                this["BoostProcessPriority_InitialLogon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Cache {
            get {
                return ((bool)(this["Cache"]));
            }
            set {
                this["Cache"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CleanupPostflight {
            get {
                return ((bool)(this["CleanupPostflight"]));
            }
            set {
                this["CleanupPostflight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableSplash_DontHandleDelayedDesktopSwitchTimeout {
            get {
                return ((bool)(this["DisableSplash_DontHandleDelayedDesktopSwitchTimeout"]));
            }
            set {
                this["DisableSplash_DontHandleDelayedDesktopSwitchTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplaySuppressedErrors {
            get {
                return ((bool)(this["DisplaySuppressedErrors"]));
            }
            set {
                this["DisplaySuppressedErrors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int DriveMappingMapTimeoutInMs {
            get {
                return ((int)(this["DriveMappingMapTimeoutInMs"]));
            }
            set {
                this["DriveMappingMapTimeoutInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FileAssociationBackup {
            get {
                return ((bool)(this["FileAssociationBackup"]));
            }
            set {
                this["FileAssociationBackup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FilterParallelEvaluation {
            get {
                return ((bool)(this["FilterParallelEvaluation"]));
            }
            set {
                this["FilterParallelEvaluation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FilterResults {
            get {
                return ((string)(this["FilterResults"]));
            }
            set {
                this["FilterResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int FlexAppBulkMountMaxGroupSize {
            get {
                return ((int)(this["FlexAppBulkMountMaxGroupSize"]));
            }
            set {
                this["FlexAppBulkMountMaxGroupSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int FlexAppMaxTries {
            get {
                return ((int)(this["FlexAppMaxTries"]));
            }
            set {
                this["FlexAppMaxTries"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FlexAppNonJitCutReplayInBulk {
            get {
                return ((bool)(this["FlexAppNonJitCutReplayInBulk"]));
            }
            set {
                this["FlexAppNonJitCutReplayInBulk"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FlexAppNonJitCutReplayInParallel {
            get {
                return ((bool)(this["FlexAppNonJitCutReplayInParallel"]));
            }
            set {
                this["FlexAppNonJitCutReplayInParallel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int FlexAppSleepBetweenTriesMs {
            get {
                return ((int)(this["FlexAppSleepBetweenTriesMs"]));
            }
            set {
                this["FlexAppSleepBetweenTriesMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int FlexAppVhdMountTimeoutMs {
            get {
                return ((int)(this["FlexAppVhdMountTimeoutMs"]));
            }
            set {
                this["FlexAppVhdMountTimeoutMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideAppRestrictNotify {
            get {
                return ((bool)(this["HideAppRestrictNotify"]));
            }
            set {
                this["HideAppRestrictNotify"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Ini {
            get {
                return ((string)(this["Ini"]));
            }
            set {
                this["Ini"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InitialLogon {
            get {
                return ((bool)(this["InitialLogon"]));
            }
            set {
                this["InitialLogon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LayeredAppAsyncExecution {
            get {
                return ((bool)(this["LayeredAppAsyncExecution"]));
            }
            set {
                this["LayeredAppAsyncExecution"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LayeredAppParallelEvaluation {
            get {
                return ((bool)(this["LayeredAppParallelEvaluation"]));
            }
            set {
                this["LayeredAppParallelEvaluation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogLevel {
            get {
                return ((string)(this["LogLevel"]));
            }
            set {
                this["LogLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogName {
            get {
                return ((string)(this["LogName"]));
            }
            set {
                this["LogName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogPath {
            get {
                return ((string)(this["LogPath"]));
            }
            set {
                this["LogPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogPerModule {
            get {
                return ((bool)(this["LogPerModule"]));
            }
            set {
                this["LogPerModule"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Mode {
            get {
                return ((string)(this["Mode"]));
            }
            set {
                this["Mode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Module {
            get {
                return ((string)(this["Module"]));
            }
            set {
                this["Module"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OfflineTestDnsEntry {
            get {
                return ((string)(this["OfflineTestDnsEntry"]));
            }
            set {
                this["OfflineTestDnsEntry"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int OfflineTestTimeoutMs {
            get {
                return ((int)(this["OfflineTestTimeoutMs"]));
            }
            set {
                this["OfflineTestTimeoutMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OneLog {
            get {
                return ((bool)(this["OneLog"]));
            }
            set {
                this["OneLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersistedIniPath {
            get {
                return ((string)(this["PersistedIniPath"]));
            }
            set {
                this["PersistedIniPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
        public int PortabilityBlockSize {
            get {
                return ((int)(this["PortabilityBlockSize"]));
            }
            set {
                this["PortabilityBlockSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PortabilityCompression {
            get {
                return ((string)(this["PortabilityCompression"]));
            }
            set {
                this["PortabilityCompression"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PortabilityCompressionLevel {
            get {
                return ((string)(this["PortabilityCompressionLevel"]));
            }
            set {
                this["PortabilityCompressionLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1048576")]
        public int PortabilityCopyBufferSize {
            get {
                return ((int)(this["PortabilityCopyBufferSize"]));
            }
            set {
                this["PortabilityCopyBufferSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityDeelevate {
            get {
                return ((bool)(this["PortabilityDeelevate"]));
            }
            set {
                this["PortabilityDeelevate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PortabilityDisableHashing {
            get {
                return ((string)(this["PortabilityDisableHashing"]));
            }
            set {
                this["PortabilityDisableHashing"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityForceBackup {
            get {
                return ((bool)(this["PortabilityForceBackup"]));
            }
            set {
                this["PortabilityForceBackup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityForceRestore {
            get {
                return ((bool)(this["PortabilityForceRestore"]));
            }
            set {
                this["PortabilityForceRestore"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("V3")]
        public string PortabilityFormat {
            get {
                return ((string)(this["PortabilityFormat"]));
            }
            set {
                this["PortabilityFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityHashFilesForDebugging {
            get {
                return ((bool)(this["PortabilityHashFilesForDebugging"]));
            }
            set {
                this["PortabilityHashFilesForDebugging"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityLogoffParallelRules {
            get {
                return ((bool)(this["PortabilityLogoffParallelRules"]));
            }
            set {
                this["PortabilityLogoffParallelRules"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityLogonParallelRules {
            get {
                return ((bool)(this["PortabilityLogonParallelRules"]));
            }
            set {
                this["PortabilityLogonParallelRules"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityParallelRegAndFile {
            get {
                return ((bool)(this["PortabilityParallelRegAndFile"]));
            }
            set {
                this["PortabilityParallelRegAndFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityPerArchiveErrorHandling {
            get {
                return ((bool)(this["PortabilityPerArchiveErrorHandling"]));
            }
            set {
                this["PortabilityPerArchiveErrorHandling"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityPostToEventLogOnFailure {
            get {
                return ((bool)(this["PortabilityPostToEventLogOnFailure"]));
            }
            set {
                this["PortabilityPostToEventLogOnFailure"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityPostToEventLogOnSuccess {
            get {
                return ((bool)(this["PortabilityPostToEventLogOnSuccess"]));
            }
            set {
                this["PortabilityPostToEventLogOnSuccess"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PortabilityRegFormat {
            get {
                return ((string)(this["PortabilityRegFormat"]));
            }
            set {
                this["PortabilityRegFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilitySaveDespiteErrors {
            get {
                return ((bool)(this["PortabilitySaveDespiteErrors"]));
            }
            set {
                this["PortabilitySaveDespiteErrors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilitySkipFileArchiveCreationIfEmpty {
            get {
                return ((bool)(this["PortabilitySkipFileArchiveCreationIfEmpty"]));
            }
            set {
                this["PortabilitySkipFileArchiveCreationIfEmpty"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PortabilitySupportLegacyFormat {
            get {
                return ((bool)(this["PortabilitySupportLegacyFormat"]));
            }
            set {
                this["PortabilitySupportLegacyFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortabilityUnlockFilesEnabled {
            get {
                return ((bool)(this["PortabilityUnlockFilesEnabled"]));
            }
            set {
                this["PortabilityUnlockFilesEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PostflightDelayInMs {
            get {
                return ((int)(this["PostflightDelayInMs"]));
            }
            set {
                this["PostflightDelayInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PostflightEarlyViaKix {
            get {
                return ((bool)(this["PostflightEarlyViaKix"]));
            }
            set {
                this["PostflightEarlyViaKix"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int PowershellScriptFilterTimeoutMs {
            get {
                return ((int)(this["PowershellScriptFilterTimeoutMs"]));
            }
            set {
                this["PowershellScriptFilterTimeoutMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int PrintersConnectTimeoutInMs {
            get {
                return ((int)(this["PrintersConnectTimeoutInMs"]));
            }
            set {
                this["PrintersConnectTimeoutInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PrintersDisablePostflight {
            get {
                return ((bool)(this["PrintersDisablePostflight"]));
            }
            set {
                this["PrintersDisablePostflight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int PrintersMaxAttemptsToAdd {
            get {
                return ((int)(this["PrintersMaxAttemptsToAdd"]));
            }
            set {
                this["PrintersMaxAttemptsToAdd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int PrintersWaitBetweenRetriesInMs {
            get {
                return ((int)(this["PrintersWaitBetweenRetriesInMs"]));
            }
            set {
                this["PrintersWaitBetweenRetriesInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProfileDiskHealthCheck {
            get {
                return ((bool)(this["ProfileDiskHealthCheck"]));
            }
            set {
                this["ProfileDiskHealthCheck"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProfileUnityRelativePath {
            get {
                return ((string)(this["ProfileUnityRelativePath"]));
            }
            set {
                this["ProfileUnityRelativePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RegistryLocalBackupRestoreForAdmxModule {
            get {
                return ((bool)(this["RegistryLocalBackupRestoreForAdmxModule"]));
            }
            set {
                this["RegistryLocalBackupRestoreForAdmxModule"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RegistryLocalBackupRestoreForRegModule {
            get {
                return ((bool)(this["RegistryLocalBackupRestoreForRegModule"]));
            }
            set {
                this["RegistryLocalBackupRestoreForRegModule"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string S3ReadWriteTimeoutMs {
            get {
                return ((string)(this["S3ReadWriteTimeoutMs"]));
            }
            set {
                this["S3ReadWriteTimeoutMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string S3TimeoutMs {
            get {
                return ((string)(this["S3TimeoutMs"]));
            }
            set {
                this["S3TimeoutMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ScriptName {
            get {
                return ((string)(this["ScriptName"]));
            }
            set {
                this["ScriptName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ShortcutModuleVersion {
            get {
                return ((string)(this["ShortcutModuleVersion"]));
            }
            set {
                this["ShortcutModuleVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ShortcutPostFlightWaitMs {
            get {
                return ((int)(this["ShortcutPostFlightWaitMs"]));
            }
            set {
                this["ShortcutPostFlightWaitMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Silent {
            get {
                return ((bool)(this["Silent"]));
            }
            set {
                this["Silent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipAdUserFieldPreload {
            get {
                return ((bool)(this["SkipAdUserFieldPreload"]));
            }
            set {
                this["SkipAdUserFieldPreload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Splash {
            get {
                return ((bool)(this["Splash"]));
            }
            set {
                this["Splash"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SuppressErrors {
            get {
                return ((bool)(this["SuppressErrors"]));
            }
            set {
                this["SuppressErrors"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SyncModule {
            get {
                return ((bool)(this["SyncModule"]));
            }
            set {
                this["SyncModule"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int TimeoutMsForIsRDSWmi {
            get {
                return ((int)(this["TimeoutMsForIsRDSWmi"]));
            }
            set {
                this["TimeoutMsForIsRDSWmi"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection PortabilityUnlockFiles {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PortabilityUnlockFiles"]));
            }
            set {
                this["PortabilityUnlockFiles"] = value;
            }
        }
    }
}
