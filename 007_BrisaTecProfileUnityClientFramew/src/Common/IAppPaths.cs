/*
 * Declares read-only string properties for folder, program, configuration and XML file locations,
 * plus one registry-related entry and a group of temporary folder entries. The blank lines group
 * related members. No member has a setter, so the values are decided entirely by whichever class
 * implements the interface, and callers can only read them. FlexAppDiaTempOld is the only member
 * that returns an array rather than a single string.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    #region Interface

    public interface IAppPaths
    {
        /// <summary>
        /// Data folder entries; like every member here they are get-only, so changing a location
        /// means changing the implementing class, not the caller.
        /// </summary>
        string CmdServiceDataPath { get; }
        string AppRestrictionDataPath { get; }
        string ElevationDataPath { get; }

        string ClientDotNetPath { get; }

        string RsyncToolsPath { get; }
        string FileAssocPath { get; }
        string ProfileUnityToolsPath { get; }

        /// <summary>
        /// Executable and file entries follow; the property type is only a string, so whether a
        /// value is a bare name or a full path depends on the implementer.
        /// </summary>
        string ProfileUnityPrf { get; }
        string ProfileUnity2k3Prf { get; }
        string ProfileUnityNetClientExe { get; }
        string ProfileUnityNetSplashExe { get; }
        string ProfileUnityNetClientSysTrayExe { get; }
        string ProfileUnityNetAppVExe { get; }
        string ProfileUnityNetClientRSyncPlus { get; }
        string ProfileUnityNetClientNotificationExe { get; }
        string ProfileUnityLegacyClientExe { get; }
        string LogonNotifierExe { get; }

        string BrisatecUserAppTriggerExe { get; }
        string BrisaTecProfileUnityClientConfigureExe { get; }
        string BrisaTecProfileUnityClientRefreshExe { get; }
        string BrisaTecProfileUnityClientRunOnceExe { get; }
        string BrisaTecProfileUnityClientFlexAppExe { get; }

        string VhdExe { get; }
        string CimExe { get; }
        string LwChildVhdExe { get; }
        string LwChildVhd64Exe { get; }
        string BrisatecUserAppPlayerExe { get; }
        string BrisatecAssocMgrExe { get; }
        string BrisatecAssocMgr64Exe { get; }
        string PinnerExe { get; }
        string SetLocaleExe { get; }

        string BrisatecUserAppXml { get; }
        string BrisatecUserAppPlayerXml { get; }

        string JitCutExe { get; }
        string JitCutExeConfig { get; }
        string BrivoTraExe { get; }
        string BrivoTraExeConfig { get; }
        string BrisatecElevationServiceXml { get; }
        string DefaultBrisatecElevationServiceXml { get; }
        string VirtFsServiceExeConfigx64 { get; }
        string VirtFsServiceExeConfigx86 { get; }

        string BrisaTecProfileUnityClientCmdServiceExeConfig { get; }
        string BrisaTecProfileUnityClientExeConfig { get; }
        string BrisaTecProfileUnityClientLogoffExe { get; }
        string BrisaTecProfileUnityClientLogoffExeConfig { get; }
        string BrisaTecProfileUnityClientServiceExeConfig { get; }
        string BrisaTecProfileUnityClientServiceManagerExeConfig { get; }
        string BrisaTecProfileUnityClientStartupExeConfig { get; }
        string BrisaTecProfileUnityClientUserInitExeConfig { get; }

        /// <summary>
        /// This value may point into the registry rather than the file system, so check the
        /// implementing class before passing it to file APIs.
        /// </summary>
        string ProfileUnityIniPathInRegistry { get; }

        string FlexAppDiaTemp { get; }
        string FlexAppDiaTempVhdMount { get; }
        string FlexAppDiaTempChildVhdFolder { get; }
        /// <summary>
        /// Can hold several entries, so callers should loop over it and cope with an empty array.
        /// </summary>
        string[] FlexAppDiaTempOld { get; }
    }

    #endregion
}
