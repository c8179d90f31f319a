/*
 * Turns the system drive and a configured relative root into absolute paths for the client's
 * folders, executables and config files. Most paths are built by chaining read-only properties
 * from ProfileUnityPath, so changing the root or its setting moves all of them together. Nothing
 * is cached: each getter re-reads the drive and settings on every access, two exe paths also
 * re-read the OS bitness, and ProfileUnityIniPathInRegistry reads the registry configuration each
 * time. The three injected dependencies, set once in the constructor, are the only state.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public class AppPaths : IAppPaths
    {
        /// <summary>
        /// Supplies the relative install root; a leading backslash on it is tolerated because
        /// ProfileUnityPath trims it.
        /// </summary>
        private readonly IAppPathSettings _appPathSettings;
        private readonly IComputerInfo _computerInfo;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;

        public AppPaths(IAppPathSettings appPathSettings, IComputerInfo computerInfo, IRegistryConfigurationManager registryConfigurationManager)
        {
            _appPathSettings = appPathSettings;
            _computerInfo = computerInfo;
            _registryConfigurationManager = registryConfigurationManager;
        }


        /// <summary>
        /// The backslash is appended to the drive because Path.Combine adds no separator after a
        /// drive colon, so "C:" plus "X" would give the drive-relative "C:X". Leading backslashes
        /// are trimmed because Path.Combine returns a rooted second argument on its own, which
        /// would drop the drive. Example: drive "C:" and relative path "\ProfileUnity" become "C:\"
        /// and "ProfileUnity", combined to "C:\ProfileUnity".
        /// </summary>
        public string ProfileUnityPath => Path.Combine(_computerInfo.EnvironmentSystemDrive + @"\", _appPathSettings.ProfileUnityRelativePath.TrimStart('\\'));

        /// <summary>
        /// Root for the FlexApp binaries, XML files, CTL tools, container service configs and
        /// restriction policies below.
        /// </summary>
        private string FlexAppPath => Path.Combine(ProfileUnityPath, "FlexApp");
        private string CTLPath => Path.Combine(FlexAppPath, "CTL");
        private string ElevationPath => Path.Combine(ProfileUnityPath, "Elevation");
        /// <summary>
        /// A segment that already holds a backslash goes into Path.Combine as one piece, so the
        /// result is ClientDotNetPath followed by "pinner\x64".
        /// </summary>
        private string PinnerPath => Path.Combine(ClientDotNetPath, @"pinner\x64");
        private string SetLocalePath => Path.Combine(ClientDotNetPath, "SetLocale");

        private string FlexAppTrigger64Exe => Path.Combine(FlexAppPath, "brisatec_userapp_trigger64.exe");
        private string FlexAppTrigger32Exe => Path.Combine(FlexAppPath, "brisatec_userapp_trigger.exe");

        private string BrisatecUserAppPlayer64Exe => Path.Combine(FlexAppPath, "brisatec_userapp_player64.exe");
        private string BrisatecUserAppPlayer32Exe => Path.Combine(FlexAppPath, "brisatec_userapp_player.exe");

        public string PinnerExe => Path.Combine(PinnerPath, "pinner.exe");
        public string SetLocaleExe => Path.Combine(SetLocalePath, "SetLocale.exe");


        public string ProfileUnityNetClientExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.exe");
        public string ProfileUnityNetSplashExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Splash.exe");
        /// <summary>
        /// Subfolder of Client.NET; the system tray executable on the next line is the only path
        /// here resolved inside it rather than directly in Client.NET.
        /// </summary>
        public string ProfileUnityCore10Path => Path.Combine(ClientDotNetPath, "net10.0-windows7.0");
        public string ProfileUnityNetClientSysTrayExe => Path.Combine(ProfileUnityCore10Path, "BrisaTec.ProfileUnity.Client.FlexApp.SysTray.exe");
        public string ProfileUnityNetAppVExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.AppV.exe");
        public string ProfileUnityNetClientRSyncPlus => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.RSyncPlus.exe");
        public string ProfileUnityNetClientNotificationExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Notification.exe");
        public string ProfileUnityLegacyClientExe => Path.Combine(ProfileUnityPath, "client.exe");

        /// <summary>
        /// Spells out "Client.NET" instead of using ClientDotNetPath, but resolves to the same
        /// folder's "CmdServiceData" subfolder.
        /// </summary>
        public string CmdServiceDataPath => Path.Combine(ProfileUnityPath, @"Client.NET\CmdServiceData");
        public string AppRestrictionDataPath => Path.Combine(FlexAppPath, @"policies\restriction");
        public string ClientDotNetPath => Path.Combine(ProfileUnityPath, "Client.NET");
        public string ProfileUnityToolsPath => Path.Combine(ProfileUnityPath, "Tools");

        public string RsyncToolsPath => Path.Combine(ClientDotNetPath, "RsyncTools");
        public string FileAssocPath => Path.Combine(ClientDotNetPath, "fileassoc");
        public string MapiPath => Path.Combine(ClientDotNetPath, "mapi");
        public string ProfileUnityPrf => Path.Combine(MapiPath, "profileunity.prf");
        public string ProfileUnity2k3Prf => Path.Combine(MapiPath, "profileunity-2k3.prf");

        /// <summary>
        /// Exposes the private Elevation folder unchanged; the two elevation service XML paths
        /// below sit in that same folder.
        /// </summary>
        public string ElevationDataPath => ElevationPath;

        /// <summary>
        /// Chosen on every read: the 64-suffixed trigger when Is64BitOperatingSystem is true,
        /// otherwise the unsuffixed name.
        /// </summary>
        public string BrisatecUserAppTriggerExe => _computerInfo.Is64BitOperatingSystem ? FlexAppTrigger64Exe : FlexAppTrigger32Exe;
        public string VhdExe => Path.Combine(FlexAppPath, "vhd.exe");
        public string CimExe => Path.Combine(FlexAppPath, "cim.exe");
        /// <summary>
        /// Resolves to the same file as BrivoTraExe further down.
        /// </summary>
        public string LogonNotifierExe => Path.Combine(FlexAppPath, "BrivoTra.exe");

        public string LwChildVhdExe => Path.Combine(FlexAppPath, "lw_child_vhd.exe");
        public string LwChildVhd64Exe => Path.Combine(FlexAppPath, "lw_child_vhd64.exe");
        public string BrisatecAssocMgrExe => Path.Combine(FlexAppPath, "lw_assoc_mgr.exe");
        public string BrisatecAssocMgr64Exe => Path.Combine(FlexAppPath, "lw_assoc_mgr64.exe");
        /// <summary>
        /// Same bitness choice as the trigger: the 64-suffixed player when Is64BitOperatingSystem
        /// is true, otherwise the unsuffixed one.
        /// </summary>
        public string BrisatecUserAppPlayerExe => _computerInfo.Is64BitOperatingSystem ? BrisatecUserAppPlayer64Exe : BrisatecUserAppPlayer32Exe;
        public string BrisatecUserAppXml => Path.Combine(FlexAppPath, "brisatec_userapp.xml");
        public string BrisatecUserAppPlayerXml => Path.Combine(FlexAppPath, "brisatec_userapp_player.xml");

        public string JitCutExe => Path.Combine(CTLPath, "JitCut.exe");
        public string JitCutExeConfig => Path.Combine(CTLPath, "JitCut.exe.config");

        public string BrivoTraExe => Path.Combine(FlexAppPath, "BrivoTra.exe");
        public string BrivoTraExeConfig => Path.Combine(FlexAppPath, "BrivoTra.exe.config");

        public string BrisatecElevationServiceXml => Path.Combine(ElevationPath, "brisatec_elevation_service.xml");
        public string DefaultBrisatecElevationServiceXml => Path.Combine(ElevationPath, "default_brisatec_elevation_service.xml");

        /// <summary>
        /// The inner Path.Combine builds FlexApp\ContainerService\x64 before the file name is
        /// added; the x86 variant differs only in that folder.
        /// </summary>
        public string VirtFsServiceExeConfigx64 => Path.Combine(Path.Combine(FlexAppPath, @"ContainerService\x64"), "VirtFsService.dll.config");
        public string VirtFsServiceExeConfigx86 => Path.Combine(Path.Combine(FlexAppPath, @"ContainerService\x86"), "VirtFsService.dll.config");

        public string BrisaTecProfileUnityClientConfigureExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Configure.exe");
        public string BrisaTecProfileUnityClientRefreshExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Refresh.exe");
        public string BrisaTecProfileUnityClientRunOnceExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.RunOnce.exe");
        public string BrisaTecProfileUnityClientFlexAppExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.FlexApp.exe");

        public string BrisaTecProfileUnityClientCmdServiceExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.CmdService.exe.Config");
        public string BrisaTecProfileUnityClientExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.exe.Config");
        public string BrisaTecProfileUnityClientLogoffExe => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Logoff.exe");
        public string BrisaTecProfileUnityClientLogoffExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Logoff.exe.Config");
        public string BrisaTecProfileUnityClientServiceExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Service.exe.Config");
        public string BrisaTecProfileUnityClientServiceManagerExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.ServiceManager.exe.Config");
        public string BrisaTecProfileUnityClientStartupExeConfig => Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.Startup.exe.Config");
        public string BrisaTecProfileUnityClientUserInitExeConfig=> Path.Combine(ClientDotNetPath, "BrisaTec.ProfileUnity.Client.UserInit.exe.Config");

        /// <summary>
        /// Not derived from the install root: it is read from the registry configuration on each
        /// access, the same failover user INI path ClientExeCommand uses for non-machine-level
        /// runs.
        /// </summary>
        public string ProfileUnityIniPathInRegistry => _registryConfigurationManager.GetRegistryConfiguration().GetFailoverUserIniPath();

        /// <summary>
        /// Rooted at the system drive itself, not under ProfileUnityPath, so it stays put when the
        /// install root changes; the two folders below are subfolders of it. Example: drive "C:"
        /// gives "C:\F".
        /// </summary>
        public string FlexAppDiaTemp => Path.Combine(_computerInfo.EnvironmentSystemDrive + @"\", "F");

        public string FlexAppDiaTempVhdMount => Path.Combine(FlexAppDiaTemp, "M");

        public string FlexAppDiaTempChildVhdFolder => Path.Combine(FlexAppDiaTemp, "W");

        /// <summary>
        /// Mount roots of earlier versions, which kept their child disks in "children-vhd" beside
        /// the FlexApp files; callers hide or delete what is left there.
        /// </summary>
        public string[] FlexAppDiaTempOld => new[] { Path.Combine(FlexAppPath, "children-vhd") };
    }
}
