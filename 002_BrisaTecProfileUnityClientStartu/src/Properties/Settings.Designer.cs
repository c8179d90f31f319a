namespace BrisaTec.ProfileUnity.Client.Startup.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    [global::System.Configuration.SettingsGroupNameAttribute("BrisaTec.ProfileUnity.Client.Startup.Settings")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.5b6")]
        public string ClientVersion {
            get {
                return ((string)(this["ClientVersion"]));
            }
            set {
                this["ClientVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.5b6")]
        public string ElevationVersion {
            get {
                return ((string)(this["ElevationVersion"]));
            }
            set {
                this["ElevationVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.5b6")]
        public string FlexAppVersion {
            get {
                return ((string)(this["FlexAppVersion"]));
            }
            set {
                this["FlexAppVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.5b6")]
        public string ProfileVersion {
            get {
                return ((string)(this["ProfileVersion"]));
            }
            set {
                this["ProfileVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.5b6")]
        public string ClientDotNetVersion {
            get {
                return ((string)(this["ClientDotNetVersion"]));
            }
            set {
                this["ClientDotNetVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SourcePath {
            get {
                return ((string)(this["SourcePath"]));
            }
            set {
                this["SourcePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DestinationPath {
            get {
                return ((string)(this["DestinationPath"]));
            }
            set {
                this["DestinationPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Debug")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("%windir%\\system32\\userinit.exe")]
        public string UserInitToReplaceFileNameAndPath {
            get {
                return ((string)(this["UserInitToReplaceFileNameAndPath"]));
            }
            set {
                this["UserInitToReplaceFileNameAndPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Install")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallTools {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallTools"]));
            }
            set {
                this["InstallTools"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallStartMenu {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallStartMenu"]));
            }
            set {
                this["InstallStartMenu"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallElevation {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallElevation"]));
            }
            set {
                this["InstallElevation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallElevation_BrisatecElevationService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallElevation_BrisatecElevationService"]));
            }
            set {
                this["InstallElevation_BrisatecElevationService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DontDeploy")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallProfile {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallProfile"]));
            }
            set {
                this["InstallProfile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DontDeploy")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallProfile_BrisatecProfileService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallProfile_BrisatecProfileService"]));
            }
            set {
                this["InstallProfile_BrisatecProfileService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp"]));
            }
            set {
                this["InstallFlexApp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_BrisatecContainerService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_BrisatecContainerService"]));
            }
            set {
                this["InstallFlexApp_BrisatecContainerService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_BrisatecProcInfoService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_BrisatecProcInfoService"]));
            }
            set {
                this["InstallFlexApp_BrisatecProcInfoService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_BrisatecUserAppService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_BrisatecUserAppService"]));
            }
            set {
                this["InstallFlexApp_BrisatecUserAppService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DontDeploy")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_ProfileDisk {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_ProfileDisk"]));
            }
            set {
                this["InstallFlexApp_ProfileDisk"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DontDeploy")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_FlexAppSandboxInstall {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_FlexAppSandboxInstall"]));
            }
            set {
                this["InstallFlexApp_FlexAppSandboxInstall"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallFlexApp_LwEnvironmentService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallFlexApp_LwEnvironmentService"]));
            }
            set {
                this["InstallFlexApp_LwEnvironmentService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallClientDotNet {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallClientDotNet"]));
            }
            set {
                this["InstallClientDotNet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallClientDotNet_ProuNetCmdService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallClientDotNet_ProuNetCmdService"]));
            }
            set {
                this["InstallClientDotNet_ProuNetCmdService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallClientDotNet_ProuNetClientService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallClientDotNet_ProuNetClientService"]));
            }
            set {
                this["InstallClientDotNet_ProuNetClientService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Start")]
        public global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag InstallClientDotNet_ProuNetClientLicenseService {
            get {
                return ((global::BrisaTec.ProfileUnity.Client.Startup.InstallFlag)(this["InstallClientDotNet_ProuNetClientLicenseService"]));
            }
            set {
                this["InstallClientDotNet_ProuNetClientLicenseService"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers {
            get {
                return ((string)(this["InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers"]));
            }
            set {
                this["InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RunChainLoader {
            get {
                return ((bool)(this["RunChainLoader"]));
            }
            set {
                this["RunChainLoader"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Uninstall {
            get {
                return ((bool)(this["Uninstall"]));
            }
            set {
                this["Uninstall"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Debug {
            get {
                return ((bool)(this["Debug"]));
            }
            set {
                this["Debug"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CleanupSource {
            get {
                return ((bool)(this["CleanupSource"]));
            }
            set {
                this["CleanupSource"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipApplicationSetup {
            get {
                return ((bool)(this["SkipApplicationSetup"]));
            }
            set {
                this["SkipApplicationSetup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipDotNetInstall {
            get {
                return ((bool)(this["SkipDotNetInstall"]));
            }
            set {
                this["SkipDotNetInstall"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PureDotNet {
            get {
                return ((bool)(this["PureDotNet"]));
            }
            set {
                this["PureDotNet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PreInstallVhdDriver {
            get {
                return ((bool)(this["PreInstallVhdDriver"]));
            }
            set {
                this["PreInstallVhdDriver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InstallFlexApp_ProfileDisk_SetPdusecontainerservice {
            get {
                return ((bool)(this["InstallFlexApp_ProfileDisk_SetPdusecontainerservice"]));
            }
            set {
                this["InstallFlexApp_ProfileDisk_SetPdusecontainerservice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InstallFlexApp_ProfileDisk_SetPdsecure {
            get {
                return ((bool)(this["InstallFlexApp_ProfileDisk_SetPdsecure"]));
            }
            set {
                this["InstallFlexApp_ProfileDisk_SetPdsecure"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InstallFlexApp_ProfileDisk_SetPdUseJunction {
            get {
                return ((bool)(this["InstallFlexApp_ProfileDisk_SetPdUseJunction"]));
            }
            set {
                this["InstallFlexApp_ProfileDisk_SetPdUseJunction"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InstallFlexApp_BrisatecContainerService_RunAsServiceAccount {
            get {
                return ((bool)(this["InstallFlexApp_BrisatecContainerService_RunAsServiceAccount"]));
            }
            set {
                this["InstallFlexApp_BrisatecContainerService_RunAsServiceAccount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowRebootOnContainerServiceUpgrade {
            get {
                return ((bool)(this["AllowRebootOnContainerServiceUpgrade"]));
            }
            set {
                this["AllowRebootOnContainerServiceUpgrade"] = value;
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
        public bool EnableMPRNotifications {
            get {
                return ((bool)(this["EnableMPRNotifications"]));
            }
            set {
                this["EnableMPRNotifications"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ClientServiceUseSystem {
            get {
                return ((bool)(this["ClientServiceUseSystem"]));
            }
            set {
                this["ClientServiceUseSystem"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowRebootWhenCredMgrIsLocked {
            get {
                return ((bool)(this["AllowRebootWhenCredMgrIsLocked"]));
            }
            set {
                this["AllowRebootWhenCredMgrIsLocked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool NoTrace {
            get {
                return ((bool)(this["NoTrace"]));
            }
            set {
                this["NoTrace"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableLockDiagnostics {
            get {
                return ((bool)(this["EnableLockDiagnostics"]));
            }
            set {
                this["EnableLockDiagnostics"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int ServiceTimeoutInMs {
            get {
                return ((int)(this["ServiceTimeoutInMs"]));
            }
            set {
                this["ServiceTimeoutInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int DecompressZipRetryCount {
            get {
                return ((int)(this["DecompressZipRetryCount"]));
            }
            set {
                this["DecompressZipRetryCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int MaxWaitTimeForClientExeToFinishInMs {
            get {
                return ((int)(this["MaxWaitTimeForClientExeToFinishInMs"]));
            }
            set {
                this["MaxWaitTimeForClientExeToFinishInMs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int WaitTimeIfAppStreamDetectedInMs {
            get {
                return ((int)(this["WaitTimeIfAppStreamDetectedInMs"]));
            }
            set {
                this["WaitTimeIfAppStreamDetectedInMs"] = value;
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
        public string InstallStandaloneLogOffScript {
            get {
                return ((string)(this["InstallStandaloneLogOffScript"]));
            }
            set {
                this["InstallStandaloneLogOffScript"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EnableProUClient {
            get {
                return ((string)(this["EnableProUClient"]));
            }
            set {
                this["EnableProUClient"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserINIPath {
            get {
                return ((string)(this["UserINIPath"]));
            }
            set {
                this["UserINIPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string INIPath {
            get {
                return ((string)(this["INIPath"]));
            }
            set {
                this["INIPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClientServiceCredsPath {
            get {
                return ((string)(this["ClientServiceCredsPath"]));
            }
            set {
                this["ClientServiceCredsPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClientSettingsPath {
            get {
                return ((string)(this["ClientSettingsPath"]));
            }
            set {
                this["ClientSettingsPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MountProUServiceAccount {
            get {
                return ((string)(this["MountProUServiceAccount"]));
            }
            set {
                this["MountProUServiceAccount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MountProULocalAccount {
            get {
                return ((string)(this["MountProULocalAccount"]));
            }
            set {
                this["MountProULocalAccount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AmazonS3StorageCreds {
            get {
                return ((string)(this["AmazonS3StorageCreds"]));
            }
            set {
                this["AmazonS3StorageCreds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrimaryAzureStorageCreds {
            get {
                return ((string)(this["PrimaryAzureStorageCreds"]));
            }
            set {
                this["PrimaryAzureStorageCreds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SecondaryAzureStorageCreds {
            get {
                return ((string)(this["SecondaryAzureStorageCreds"]));
            }
            set {
                this["SecondaryAzureStorageCreds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GoogleStorageCreds {
            get {
                return ((string)(this["GoogleStorageCreds"]));
            }
            set {
                this["GoogleStorageCreds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SecondaryPaths {
            get {
                return ((string)(this["SecondaryPaths"]));
            }
            set {
                this["SecondaryPaths"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicenseServerConnectionString {
            get {
                return ((string)(this["LicenseServerConnectionString"]));
            }
            set {
                this["LicenseServerConnectionString"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UninstallDrivers {
            get {
                return ((string)(this["UninstallDrivers"]));
            }
            set {
                this["UninstallDrivers"] = value;
            }
        }
    }
}
