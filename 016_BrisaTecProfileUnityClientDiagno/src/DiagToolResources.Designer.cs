namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// The diagnostic tool's strings (DiagToolResources.resx): report labels, registry keys and paths it checks, and
    /// the Option_* category names /Help lists.
    /// </summary>
    internal class DiagToolResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BrisaTec.ProfileUnity.Client.Diagnostic.DiagToolResources", typeof(DiagToolResources).Assembly);
                return resourceMan;
            }
        }

        internal static string AdminRightsNOTDetected => ResourceManager.GetString("AdminRightsNOTDetected");

        internal static string CheckAdminRights => ResourceManager.GetString("CheckAdminRights");

        internal static string CheckAdminRightsDes => ResourceManager.GetString("CheckAdminRightsDes");

        internal static string CommandName => ResourceManager.GetString("CommandName");

        internal static string ConnectionStringTasks => ResourceManager.GetString("ConnectionStringTasks");

        internal static string ConnectionStringTasksDes => ResourceManager.GetString("ConnectionStringTasksDes");

        internal static string CreateDifferencing => ResourceManager.GetString("CreateDifferencing");

        internal static string CreateVHD => ResourceManager.GetString("CreateVHD");

        internal static string DisplayName => ResourceManager.GetString("DisplayName");

        internal static string DomainControllersFiles => ResourceManager.GetString("DomainControllersFiles");

        internal static string DomainControllersFilesDes => ResourceManager.GetString("DomainControllersFilesDes");

        internal static string EnabledName => ResourceManager.GetString("EnabledName");

        internal static string EntryName => ResourceManager.GetString("EntryName");

        internal static string EventIDLabel => ResourceManager.GetString("EventIDLabel");

        internal static string FileName => ResourceManager.GetString("FileName");

        internal static string FlexDiskConnectionString => ResourceManager.GetString("FlexDiskConnectionString");

        internal static string FlexDiskConnectionStringRegistry => ResourceManager.GetString("FlexDiskConnectionStringRegistry");

        internal static string FlexDiskConnectionString_BrivoTra_Exe_Config => ResourceManager.GetString("FlexDiskConnectionString_BrivoTra_Exe_Config");

        internal static string FsLogicKey => ResourceManager.GetString("FsLogicKey");

        internal static string HotfixName => ResourceManager.GetString("HotfixName");

        internal static string INIException => ResourceManager.GetString("INIException");

        internal static string INIFilters => ResourceManager.GetString("INIFilters");

        internal static string INIFiltersDes => ResourceManager.GetString("INIFiltersDes");

        internal static string INIPathName => ResourceManager.GetString("INIPathName");

        internal static string INIPermissions => ResourceManager.GetString("INIPermissions");

        internal static string INIPermissionsDes => ResourceManager.GetString("INIPermissionsDes");

        internal static string InstalledHotfixes => ResourceManager.GetString("InstalledHotfixes");

        internal static string InstalledHotfixesDes => ResourceManager.GetString("InstalledHotfixesDes");

        internal static string InstalledSoftwareDes => ResourceManager.GetString("InstalledSoftwareDes");

        internal static string LicensingConnectionString => ResourceManager.GetString("LicensingConnectionString");

        internal static string LicensingConnectionStringRegistry => ResourceManager.GetString("LicensingConnectionStringRegistry");

        internal static string ListAllDC => ResourceManager.GetString("ListAllDC");

        internal static string MQConnectionString => ResourceManager.GetString("MQConnectionString");

        internal static string MQConnectionStringRegistry => ResourceManager.GetString("MQConnectionStringRegistry");

        internal static string MQConnectionString_BrivoTra_Exe_Config => ResourceManager.GetString("MQConnectionString_BrivoTra_Exe_Config");

        internal static string MachineNameLabel => ResourceManager.GetString("MachineNameLabel");

        internal static string MemoryAvailable => ResourceManager.GetString("MemoryAvailable");

        internal static string MemoryCached => ResourceManager.GetString("MemoryCached");

        internal static string MemoryDumpDes => ResourceManager.GetString("MemoryDumpDes");

        internal static string MemoryDumps => ResourceManager.GetString("MemoryDumps");

        internal static string MemoryDumpsException => ResourceManager.GetString("MemoryDumpsException");

        internal static string MemoryFree => ResourceManager.GetString("MemoryFree");

        internal static string MemoryHardwareReserved => ResourceManager.GetString("MemoryHardwareReserved");

        internal static string MemoryInUse => ResourceManager.GetString("MemoryInUse");

        internal static string MemoryInformation => ResourceManager.GetString("MemoryInformation");

        internal static string MemoryInformationDes => ResourceManager.GetString("MemoryInformationDes");

        internal static string MemoryInstalled => ResourceManager.GetString("MemoryInstalled");

        internal static string MemoryModified => ResourceManager.GetString("MemoryModified");

        internal static string MemoryName => ResourceManager.GetString("MemoryName");

        internal static string MemoryStandBy => ResourceManager.GetString("MemoryStandBy");

        internal static string MemoryTotal => ResourceManager.GetString("MemoryTotal");

        internal static string MessageLabel => ResourceManager.GetString("MessageLabel");

        internal static string MountDifferencing => ResourceManager.GetString("MountDifferencing");

        internal static string MountVHD => ResourceManager.GetString("MountVHD");

        internal static string NetworkProvider_Key => ResourceManager.GetString("NetworkProvider_Key");

        internal static string NotFound => ResourceManager.GetString("NotFound");

        internal static string OSName => ResourceManager.GetString("OSName");

        internal static string OSProcessorBits => ResourceManager.GetString("OSProcessorBits");

        internal static string OSProgramBits => ResourceManager.GetString("OSProgramBits");

        internal static string OSVersion => ResourceManager.GetString("OSVersion");

        internal static string OperatingSystem => ResourceManager.GetString("OperatingSystem");

        internal static string OperatingSystemDes => ResourceManager.GetString("OperatingSystemDes");

        internal static string PageFileSettingName => ResourceManager.GetString("PageFileSettingName");

        internal static string Parameters20_Key => ResourceManager.GetString("Parameters20_Key");

        internal static string Parameters22_Key => ResourceManager.GetString("Parameters22_Key");

        internal static string Parameters24_Key => ResourceManager.GetString("Parameters24_Key");

        internal static string PingDomainControllers => ResourceManager.GetString("PingDomainControllers");

        internal static string PingDomainControllersDes => ResourceManager.GetString("PingDomainControllersDes");

        internal static string PingLogonserver => ResourceManager.GetString("PingLogonserver");

        internal static string PingLogonserverDes => ResourceManager.GetString("PingLogonserverDes");

        internal static string PortabilityPath => ResourceManager.GetString("PortabilityPath");

        internal static string PrintACLPermissions => ResourceManager.GetString("PrintACLPermissions");

        internal static string PrintACLPermissionsDes => ResourceManager.GetString("PrintACLPermissionsDes");

        internal static string ProfileUnityRegKeys => ResourceManager.GetString("ProfileUnityRegKeys");

        internal static string ProfileUnityRegKeysDes => ResourceManager.GetString("ProfileUnityRegKeysDes");

        internal static string RDSHRoleInstalled => ResourceManager.GetString("RDSHRoleInstalled");

        internal static string Regedit => ResourceManager.GetString("Regedit");

        internal static string Regedit32 => ResourceManager.GetString("Regedit32");

        internal static string Regedit32PathName => ResourceManager.GetString("Regedit32PathName");

        internal static string RegeditPathName => ResourceManager.GetString("RegeditPathName");

        internal static string RegistryAllValues => ResourceManager.GetString("RegistryAllValues");

        internal static string RegistryAllValuesDes => ResourceManager.GetString("RegistryAllValuesDes");

        internal static string ReturnedNoData => ResourceManager.GetString("ReturnedNoData");

        internal static string RollUpProULogs => ResourceManager.GetString("RollUpProULogs");

        internal static string RollUpProULogsDes => ResourceManager.GetString("RollUpProULogsDes");

        internal static string RunningServicesDes => ResourceManager.GetString("RunningServicesDes");

        internal static string ServiceName => ResourceManager.GetString("ServiceName");

        internal static string Set => ResourceManager.GetString("Set");

        internal static string SetDes => ResourceManager.GetString("SetDes");

        internal static string SoftwareName => ResourceManager.GetString("SoftwareName");

        internal static string SourceLabel => ResourceManager.GetString("SourceLabel");

        internal static string TempPath => ResourceManager.GetString("TempPath");

        internal static string TimeWrittenLabel => ResourceManager.GetString("TimeWrittenLabel");

        internal static string TraceartLogonserver => ResourceManager.GetString("TraceartLogonserver");

        internal static string TraceartLogonserverDes => ResourceManager.GetString("TraceartLogonserverDes");

        internal static string TracertDomainControllers => ResourceManager.GetString("TracertDomainControllers");

        internal static string TracertDomainControllersDes => ResourceManager.GetString("TracertDomainControllersDes");

        internal static string UnMountDifferencing => ResourceManager.GetString("UnMountDifferencing");

        internal static string UnMountVHD => ResourceManager.GetString("UnMountVHD");

        internal static string Usbstor => ResourceManager.GetString("Usbstor");

        internal static string UsbstorPathName => ResourceManager.GetString("UsbstorPathName");

        internal static string UserShellFolders_Key => ResourceManager.GetString("UserShellFolders_Key");

        internal static string VHDPortabilityPath => ResourceManager.GetString("VHDPortabilityPath");

        internal static string VHDPortabilityPathDes => ResourceManager.GetString("VHDPortabilityPathDes");

        internal static string VHDTempPath => ResourceManager.GetString("VHDTempPath");

        internal static string VHDTempPathDes => ResourceManager.GetString("VHDTempPathDes");

        internal static string Win32_PageFileSetting => ResourceManager.GetString("Win32_PageFileSetting");

        internal static string adminRights_Key => ResourceManager.GetString("adminRights_Key");

        internal static string adminRights_Value => ResourceManager.GetString("adminRights_Value");

        internal static string installedSoftwareKey => ResourceManager.GetString("installedSoftwareKey");

        internal static string installedSoftwareKey64 => ResourceManager.GetString("installedSoftwareKey64");

        internal static string installedSoftwareKeyHKLM => ResourceManager.GetString("installedSoftwareKeyHKLM");

        internal static string logoffKey => ResourceManager.GetString("logoffKey");

        internal static string logonKey => ResourceManager.GetString("logonKey");

        internal static string proUFilePath => ResourceManager.GetString("proUFilePath");

        internal static string proULocalMachine64Key => ResourceManager.GetString("proULocalMachine64Key");

        internal static string proULocalMachineKey => ResourceManager.GetString("proULocalMachineKey");

        internal static string profileListKey => ResourceManager.GetString("profileListKey");

        internal static string profileUnityKey => ResourceManager.GetString("profileUnityKey");

        internal static string profileUnityValue => ResourceManager.GetString("profileUnityValue");

        internal static string providerOrderKey => ResourceManager.GetString("providerOrderKey");

        internal static string providerOrderValue => ResourceManager.GetString("providerOrderValue");

        internal static string regedit32Path => ResourceManager.GetString("regedit32Path");

        internal static string regeditPath => ResourceManager.GetString("regeditPath");

        internal static string runOnceKey => ResourceManager.GetString("runOnceKey");

        internal static string shutdownKey => ResourceManager.GetString("shutdownKey");

        internal static string startupKey => ResourceManager.GetString("startupKey");

        internal static string usbStorPath => ResourceManager.GetString("usbStorPath");

        internal static string userInitKey => ResourceManager.GetString("userInitKey");

        internal static string userInitValue => ResourceManager.GetString("userInitValue");

        internal static string vhdChildFileName => ResourceManager.GetString("vhdChildFileName");

        internal static string vhdFileName => ResourceManager.GetString("vhdFileName");
    }
}
