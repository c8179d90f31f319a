/*
 * Decides whether the profile-disk feature applies to this machine and makes the registry match.
 * Deploy checks, in order, the install flag, the client settings, the FlexApp config file, the
 * disk mode, the group disk paths and the Remote Desktop role. It either registers a network
 * credential provider through WriteRegistryKeys or removes it through UndoRegistryKeys. Every
 * false return after the install-flag check first undoes the registry values, so a machine that no
 * longer qualifies is cleaned up. On four server OS versions Deploy also tries to set the SAN
 * policy to OnlineAll, and it rewrites the FlexApp config whenever the disk mode is valid.
 */
using System;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using static BrisaTec.ProfileUnity.Client.Framework.Sys.Info.OsVersion;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal class ProfileDiskConfigManager : IProfileDiskConfigManager
    {
        /// <summary>
        /// The three disk modes Deploy accepts; any other value, including a different letter case,
        /// makes it undo the registry values and return false.
        /// </summary>
        internal const string DiskModeFlexDiskNoCSmonitor = "FlexDisk_NO_CSmonitor";

        internal const string DiskModeFlexDisk = "FlexDisk";

        internal const string DiskModeVhd = "VHD";

        private readonly IClientSettingsManager _clientSettingsManager;

        private readonly IComputerInfo _computerInfo;

        private readonly IConfigurationManager _configurationManager;

        private readonly IDiskPartCommandExe _diskPartCommandExe;

        private readonly ILogManager _logManager;

        private readonly IRegistryManager _registryManager;

        public ProfileDiskConfigManager(IRegistryManager registryManager, IConfigurationManager configurationManager,
            ILogManager logManager, IComputerInfo computerInfo, IDiskPartCommandExe diskPartCommandExe,
            IClientSettingsManager clientSettingsManager)
        {
            _registryManager = registryManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
            _computerInfo = computerInfo;
            _diskPartCommandExe = diskPartCommandExe;
            _clientSettingsManager = clientSettingsManager;
        }

        /// <summary>
        /// Returns true only when the registry values were written.
        /// </summary>
        [Log]
        public virtual bool Deploy()
        {
            // Below the Install level Deploy returns without reading settings or touching the
            // registry.
            if (!_configurationManager.InstallFlexApp_ProfileDisk.AtLeast(InstallFlag.Install))
            {
                _logManager.WriteDebug(string.Format("installFlag: '{0}', done",
                    _configurationManager.InstallFlexApp_ProfileDisk));
                return false;
            }

            var clientSettings = _clientSettingsManager.Get(true, _configurationManager.SourcePathCalculated);
            // The config file lives in a FlexApp subfolder of the calculated destination path.
            var brivoTraExeConfigFile = Path.Combine(
                Path.Combine(_configurationManager.DestinationPathCalculated, "FlexApp"),
                "BrivoTra.exe.config");

            var brivoTraExeConfigFileExists = File.Exists(brivoTraExeConfigFile);

            _logManager.WriteDebug(string.Format("clientSettings                      : {0}", clientSettings));
            _logManager.WriteDebug("brivoTraExeConfigFile       : " + brivoTraExeConfigFile);
            _logManager.WriteDebug(string.Format("brivoTraExeConfigFileExists : {0}",
                brivoTraExeConfigFileExists));

            if (clientSettings == null)
            {
                _logManager.WriteDebug("clientSettings does not exist... done");
                UndoRegistryKeys();
                return false;
            }

            if (!brivoTraExeConfigFileExists)
            {
                _logManager.WriteDebug("config does not exist... done");
                UndoRegistryKeys();
                return false;
            }

            _logManager.WriteDebug("clientSettings.DiskMode       : " + clientSettings.DiskMode);

            // C# string comparison is ordinal and case-sensitive, so for example "vhd" or
            // "Flexdisk" fails this check.
            if (clientSettings.DiskMode != DiskModeVhd && clientSettings.DiskMode != DiskModeFlexDisk &&
                clientSettings.DiskMode != DiskModeFlexDiskNoCSmonitor)
            {
                _logManager.WriteDebug("clientSettings has no valid diskmode, skipping");
                UndoRegistryKeys();
                return false;
            }

            // Distinct paths across all groups; for example, two groups with empty paths give a
            // one-item list [""], so Count is 1 but All(IsNullOrEmpty) is true.
            var virtualDiskPaths = clientSettings.Groups.Select(x => x.VirtualDiskPath).Distinct().ToList();

            _logManager.WriteDebug(string.Format("virtualDiskPaths.Count == 0                : {0}",
                virtualDiskPaths.Count == 0));
            _logManager.WriteDebug(string.Format("virtualDiskPaths.All(string.IsNullOrEmpty) : {0}",
                virtualDiskPaths.All(string.IsNullOrEmpty)));

            // Only VHD mode needs a disk path; both FlexDisk modes carry on even with no groups.
            if (clientSettings.DiskMode == DiskModeVhd)
                if (virtualDiskPaths.Count == 0 || virtualDiskPaths.All(string.IsNullOrEmpty))
                {
                    _logManager.WriteDebug("clientSettings contains no groups, or all groups have empty path, " +
                                           "and diskmode is vhd, skipping");
                    UndoRegistryKeys();
                    return false;
                }

            _logManager.WriteDebug(string.Format("_computerInfo.OsVersion : {0}", _computerInfo.OsVersion));
            // Only these four OS versions touch the SAN policy; on any other version this block is
            // skipped.
            if (_computerInfo.OsVersion == Win2008R2 || _computerInfo.OsVersion == Win2012R2 ||
                _computerInfo.OsVersion == Win2016 || _computerInfo.OsVersion == Win2019)
                try
                {
                    // The policy is set only when it differs, then read back to check it. A failed
                    // set or any exception is only logged, so deployment continues either way.
                    if (_diskPartCommandExe.GetSanPolicy() != SanPolicyType.OnlineAll)
                    {
                        _logManager.WriteInfo("setting san policy to OnlineAll");
                        _diskPartCommandExe.SetSanPolicy(SanPolicyType.OnlineAll);

                        if (_diskPartCommandExe.GetSanPolicy() != SanPolicyType.OnlineAll)
                        {
                            _logManager.WriteWarning("unable to set san policy to OnlineAll");
                        }
                    }
                }
                catch (Exception ex)

                {
                    _logManager.WriteWarning(ex, "there was an error trying to set san policy to OnlineAll");
                }

            _logManager.WriteDebug("updating BrivoTra.exe.config");
            // The config is rewritten for all three modes, including the two that go on to undo
            // the registry values and return false.
            BrivoTraExeConfig.Update(clientSettings, brivoTraExeConfigFile, null);

            if (clientSettings.DiskMode == DiskModeFlexDiskNoCSmonitor)
            {
                _logManager.WriteDebug("clientSettings.DiskMode == FlexDisk_NO_CSmonitor, so undo reg keys");

                UndoRegistryKeys();
                return false;
            }

            _logManager.WriteDebug(string.Format("_computerInfo.IsRemoteDesktopServicesRoleInstalled : {0}",
                _computerInfo.IsRemoteDesktopServicesRoleInstalled));

            // Only FlexDisk is stopped by the Remote Desktop role; VHD mode writes the registry
            // values even on such a host.
            if (clientSettings.DiskMode == DiskModeFlexDisk && _computerInfo.IsRemoteDesktopServicesRoleInstalled)
            {
                _logManager.WriteDebug(
                    "clientSettings.DiskMode == FlexDisk and IsRemoteDesktopServicesRoleInstalled == true, so undo reg keys");

                UndoRegistryKeys();

                return false;
            }

            _logManager.WriteDebug("write reg keys");
            WriteRegistryKeys();

            return true;
        }

        [Log]
        public virtual void ReverseDeploy()
        {
            UndoRegistryKeys();
        }

        /// <summary>
        /// Adds the provider to the network provider order list, then creates the provider's
        /// service values. Values that already exist are left unchanged.
        /// </summary>
        [Log]
        protected virtual void WriteRegistryKeys()
        {
            // When ProviderOrder is absent, it is created holding the provider name alone.
            if (!_registryManager.HasValue(
                @"HKEY_LOCAL_MACHINE\" +
                @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder", RegistryView.Default))
            {
                _registryManager.SetValue(@"HKEY_LOCAL_MACHINE\" +
                                          @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder",
                    "BrisatecCredMgr", RegistryValueKind.String, RegistryView.Default);
            }
            else
            {
                // A null read is treated as an empty string, which then becomes the provider name
                // alone.
                var path = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\" +
                                                     @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                                                     "ProviderOrder", RegistryView.Default) ?? "";

                // The substring check stops the name from being appended twice, so repeated Deploy
                // runs leave the list unchanged.
                if (!path.Contains("BrisatecCredMgr"))
                {
                    // The new name is joined with a comma. For example, "RDPNP,LanmanWorkstation"
                    // becomes "RDPNP,LanmanWorkstation,BrisatecCredMgr", "A," becomes
                    // "A,BrisatecCredMgr", and an empty value becomes just "BrisatecCredMgr".
                    var newPath = path.Equals(string.Empty)
                        ? "BrisatecCredMgr"
                        : (path.EndsWith(",") ? path + "BrisatecCredMgr" : path + ",BrisatecCredMgr");

                    _registryManager.SetValue(@"HKEY_LOCAL_MACHINE\" +
                                              @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder",
                        newPath, RegistryValueKind.String, RegistryView.Default);
                }
            }

            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr", "Group",
                "NetworkProvider", RegistryValueKind.String);

            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider",
                "Name",
                "Brisatec Credential Manager", RegistryValueKind.String);

            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider",
                "Class",
                2, RegistryValueKind.DWord);

            // The DLL path is chosen by OS bitness; the value is only written if ProviderPath is
            // missing, so an existing path is kept.
            var brisatecCredMgrValue = _computerInfo.Is64BitOperatingSystem
                ? "C:\\Program Files\\ProfileUnity\\FlexApp\\brisatec_cred_mgr64.dll"
                : "C:\\Program Files\\ProfileUnity\\FlexApp\\brisatec_cred_mgr.dll";

            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider",
                "ProviderPath",
                brisatecCredMgrValue
                , RegistryValueKind.String);

            // The two optional flags are each written only when their setting is on, and never
            // removed here when it is off.
            if (_configurationManager.InstallFlexApp_ProfileDisk_SetPdusecontainerservice)
            {
                AddRegistryValueIfMissing(
                    @"HKEY_LOCAL_MACHINE\" + @"Software\Renvetor Labs\ProfileUnity",
                    "Pdusecontainerservice", 1, RegistryValueKind.DWord);
            }
            else
            {
                _logManager.WriteDebug("setPdusercontainerservice is false, will not set");
            }

            if (_configurationManager.InstallFlexApp_ProfileDisk_SetPdsecure)
            {
                AddRegistryValueIfMissing(
                    @"HKEY_LOCAL_MACHINE\" + @"Software\Renvetor Labs\ProfileUnity",
                    "Pdsecure", 1, RegistryValueKind.DWord);
            }
            else
            {
                _logManager.WriteDebug("setPdsecure is false, will not set");
            }
        }

        /// <summary>
        /// Never overwrites: an existing value stays as it is even if it differs from the one
        /// passed in.
        /// </summary>
        [Log(Args = true)]
        protected virtual void AddRegistryValueIfMissing(string key, string valueName, object value,
            RegistryValueKind valueKind)
        {
            if (!_registryManager.HasValue(key, valueName, RegistryView.Default))
            {
                _registryManager.SetValue(key, valueName, value, valueKind, RegistryView.Default);
            }
        }

        /// <summary>
        /// Checks first, so DeleteValue is only called for values that are present.
        /// </summary>
        private void RemoveRegistryValueIfExists(string key, string valueName)
        {
            if (_registryManager.HasValue(key, valueName, RegistryView.Default))
            {
                _registryManager.DeleteValue(key, valueName, RegistryView.Default);
            }
        }

        /// <summary>
        /// Reverses WriteRegistryKeys and also runs from ReverseDeploy and from each rejecting
        /// branch of Deploy. Only values are deleted; the keys themselves stay.
        /// </summary>
        [Log]
        protected virtual void UndoRegistryKeys()
        {
            // When ProviderOrder is absent, the order list is left alone and only the service
            // values below are removed.
            if (_registryManager.HasValue(
                @"HKEY_LOCAL_MACHINE\" +
                @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder", RegistryView.Default))
            {
                var path = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\" +
                                                     @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                                                     "ProviderOrder", RegistryView.Default) ?? "";

                if (path.Contains("BrisatecCredMgr"))
                {
                    // For example, "A,BrisatecCredMgr" becomes "A" and "BrisatecCredMgr" alone
                    // becomes an empty string. The value is written back as empty instead of being
                    // deleted.
                    var newPath = path.Equals("BrisatecCredMgr")
                        ? ""
                        : (path.Contains(",BrisatecCredMgr") ? path.Replace(",BrisatecCredMgr", "") : path.Replace("BrisatecCredMgr", ""));

                    _registryManager.SetValue(@"HKEY_LOCAL_MACHINE\" +
                                              @"SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                        "ProviderOrder",
                        newPath, RegistryValueKind.String, RegistryView.Default);
                }
            }

            // These deletes run whether or not the provider was in the order list.
            RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\" +
                                        @"SYSTEM\ControlSet001\Services\BrisatecCredMgr", "Group");

            RemoveRegistryValueIfExists(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider", "Name");

            RemoveRegistryValueIfExists(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider",
                "ProviderPath");

            RemoveRegistryValueIfExists(
                @"HKEY_LOCAL_MACHINE\" + @"SYSTEM\ControlSet001\Services\BrisatecCredMgr\NetworkProvider",
                "Class");

            // Both optional flags are removed whatever the current configuration says, since
            // WriteRegistryKeys may have set them on an earlier run.
            RemoveRegistryValueIfExists(
                @"HKEY_LOCAL_MACHINE\" + @"Software\Renvetor Labs\ProfileUnity",
                "Pdusecontainerservice");

            RemoveRegistryValueIfExists(
                @"HKEY_LOCAL_MACHINE\" + @"Software\Renvetor Labs\ProfileUnity",
                "Pdsecure");
        }
    }
}
