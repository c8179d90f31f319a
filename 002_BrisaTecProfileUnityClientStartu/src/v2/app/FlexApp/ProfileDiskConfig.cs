/*
 * Turns the profile disk feature on or off on this machine. It edits the BrivoTra.exe.config file,
 * the network provider order and service keys in the registry, and the monitored process list and
 * handler flag of the VirtFs service config. Configure gates on the install flag, loaded client
 * settings, the existence of the config file and a recognised disk mode, and a failed gate returns
 * false. Past the gates it sets the SAN policy and updates the config file. It then either removes
 * the registry entries, for the modes that skip them, or adds the VirtFs and registry settings and
 * returns true. IsConfigured reads only the provider order list.
 */
using System;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp;

internal class ProfileDiskConfig : IProfileDiskConfig
{
    /// <summary>
    ///     value for xml node
    /// </summary>
    internal const string DiskModeFlexDiskNoCSmonitor = "FlexDisk_NO_CSmonitor";

    /// <summary>
    ///     value for xml node
    /// </summary>
    internal const string DiskModeFlexDisk = "FlexDisk";

    /// <summary>
    ///     value for xml node
    /// </summary>
    internal const string DiskModeVhd = "VHD";

    private readonly IClientSettingsManager _clientSettingsManager;
    private readonly IComputerInfo _computerInfo;
    private readonly IConfigurationManager _configurationManager;
    private readonly IDiskPartCommandExe _diskPartCommandExe;
    /// <summary>
    /// Configure does anything only at Install level or higher.
    /// </summary>
    private readonly InstallFlag _installFlag;
    private readonly ILogManager _logManager;
    private readonly IRegistryManager _registryManager;
    private readonly IVirtFsServiceDllConfig _virtFsServiceExeConfig;
    /// <summary>
    /// Kept as text and parsed only when the registry is written, so an empty or non-numeric value
    /// leaves PdSkipLocalUsers unwritten.
    /// </summary>
    private readonly string _setPdSkipLocalUsers;
    /// <summary>
    /// Each of these flags, when set, adds its DWORD value of 1, and only if that value is absent.
    /// </summary>
    private readonly bool _setPdsecure;
    private readonly bool _setPdUseJunction;
    private readonly bool _setPdusecontainerservice;
    private readonly string _sourceRoot;

    public ProfileDiskConfig(
        IRegistryManager registryManager,
        IConfigurationManager configurationManager,
        ILogManager logManager,
        IComputerInfo computerInfo,
        IDiskPartCommandExe diskPartCommandExe,
        IClientSettingsManager clientSettingsManager,
        IVirtFsServiceDllConfig virtFsServiceExeConfig)
    {
        _registryManager = registryManager;
        _configurationManager = configurationManager;
        _logManager = logManager;
        _computerInfo = computerInfo;
        _diskPartCommandExe = diskPartCommandExe;
        _clientSettingsManager = clientSettingsManager;
        _virtFsServiceExeConfig = virtFsServiceExeConfig;

        // The flags are read once here, while the destination and source paths are read from the
        // configuration manager again at each use.
        _sourceRoot = configurationManager.SourcePathCalculated;
        _installFlag = configurationManager.InstallFlexApp_ProfileDisk;
        _setPdusecontainerservice =
            configurationManager.InstallFlexApp_ProfileDisk_SetPdusecontainerservice;
        _setPdsecure = configurationManager.InstallFlexApp_ProfileDisk_SetPdsecure;
        _setPdUseJunction = configurationManager.InstallFlexApp_ProfileDisk_SetPdUseJunction;
        _setPdSkipLocalUsers = configurationManager.InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers;
    }

    [Log]
    public virtual bool Configure()
    {
        // Below Install level this returns false without undoing anything, unlike the four gates
        // that follow, which each call Unconfigure.
        if (!_installFlag.AtLeast(InstallFlag.Install))
        {
            _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
            return false;
        }

        var clientSettings = _clientSettingsManager.Get(true, _configurationManager.SourcePathCalculated);

        // Existence is checked here for logging and for the gate, and ConfigureBrivoTraExeConfig
        // checks again before writing.
        var brivoTraExeConfigFile = BrivoTraExeConfigFile();
        var isBrivoTraExeConfigFileExists = File.Exists(brivoTraExeConfigFile);

        _logManager.WriteDebug($"clientSettings                      : {clientSettings}");
        _logManager.WriteDebug($"brivoTraExeConfigFile       : {brivoTraExeConfigFile}");
        _logManager.WriteDebug($"brivoTraExeConfigFileExists : {isBrivoTraExeConfigFileExists}");

        // A null result means there is no settings xml and leads to full unconfiguration.
        if (clientSettings == null)
        {
            _logManager.WriteError("settings xml does not exist, done");
            Unconfigure();
            return false;
        }

        if (!isBrivoTraExeConfigFileExists)
        {
            _logManager.WriteError("config does not exist, done");
            Unconfigure();
            return false;
        }

        _logManager.WriteDebug($"clientSettings.DiskMode       : {clientSettings.DiskMode}");
        // The comparison is ordinal and case sensitive, so "vhd" or "flexdisk" fail this gate.
        if (clientSettings.DiskMode != DiskModeVhd &&
            clientSettings.DiskMode != DiskModeFlexDisk &&
            clientSettings.DiskMode != DiskModeFlexDiskNoCSmonitor)
        {
            _logManager.WriteDebug("clientSettings has no valid diskmode, skipping");
            Unconfigure();
            return false;
        }

        // Paths are deduplicated, so groups with paths "X", "X" and "" give ["X", ""], a count of
        // 2. A null path stays in the list as one entry.
        var virtualDiskPaths = clientSettings.Groups.Select(x => x.VirtualDiskPath).Distinct().ToList();
        _logManager.WriteDebug($"virtualDiskPaths.Count == 0                : {virtualDiskPaths.Count == 0}");
        _logManager.WriteDebug(
            $"virtualDiskPaths.All(string.IsNullOrEmpty) : {virtualDiskPaths.All(string.IsNullOrEmpty)}");
        // Only VHD mode needs a disk path, and the FlexDisk modes pass even with no groups. For
        // paths ["", null], All(IsNullOrEmpty) is true and the machine is unconfigured.
        if (clientSettings.DiskMode == DiskModeVhd)
            if (virtualDiskPaths.Count == 0 || virtualDiskPaths.All(string.IsNullOrEmpty))
            {
                _logManager.WriteDebug(
                    "diskmode is vhd and clientSettings contains no groups, or all groups have empty path, done");
                Unconfigure();
                return false;
            }


        // The SAN policy and the config file are applied for each mode that gets this far,
        // including the two below that then strip the registry settings.
        SetSanPolicy();
        ConfigureBrivoTraExeConfig(clientSettings);

        _logManager.WriteDebug("clientSettings.DiskMode : " + clientSettings.DiskMode);
        _logManager.WriteDebug($"_computerInfo.IsRemoteDesktopServicesRoleInstalled : {_computerInfo.IsRemoteDesktopServicesRoleInstalled}");

        // This path returns false but leaves the config file and the VirtFs settings in place,
        // removing only the registry entries.
        if (clientSettings.DiskMode == DiskModeFlexDiskNoCSmonitor)
        {
            _logManager.WriteDebug("clientSettings.DiskMode == " + clientSettings.DiskMode +
                                  ", so undo reg keys, done");
            UnconfigureRegistry();
            return false;
        }

        // FlexDisk on a host with the Remote Desktop Services role is handled the same way.
        // Without the role it falls through to the full setup.
        if (clientSettings.DiskMode == DiskModeFlexDisk && _computerInfo.IsRemoteDesktopServicesRoleInstalled)
        {
            _logManager.WriteDebug("clientSettings.DiskMode == " +
                                  clientSettings.DiskMode +
                                  " and rdsr == true, so undo reg keys, done");
            UnconfigureRegistry();
            return false;
        }

        // The VirtFs service is configured before the registry, and inside ConfigureRegistry
        // pdenabled is written last.
        ConfigureVirtFsService();
        ConfigureRegistry();
        return true;
    }

    /// <summary>
    /// Undoes the registry entries, then the VirtFs settings, then the config file. The registry
    /// and file steps check for presence first, so this can run on a machine that was never
    /// configured.
    /// </summary>
    [Log]
    public virtual void Unconfigure()
    {
        UnconfigureRegistry();
        UnconfigureVirtFsService();
        UnconfigureFile();
    }

    /// <summary>
    /// A missing value reads as an empty string, so the result is false rather than an exception.
    /// </summary>
    [Log]
    public virtual bool IsConfigured()
    {
        // This is a substring test, so any provider name that contains BrisatecCredMgr also counts
        // as configured.
        return (_registryManager.GetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                    "ProviderOrder")
                ?? "")
            .Contains("BrisatecCredMgr");
    }

    [Log]
    protected virtual void SetSanPolicy()
    {
        _logManager.WriteDebug($"_computerInfo.OsVersion : {_computerInfo.OsVersion}");

        // Only the listed server versions get a SAN policy change, and any other OsVersion value
        // returns here.
        if (_computerInfo.OsVersion != OsVersion.Win2008R2 &&
            _computerInfo.OsVersion != OsVersion.Win2012R2 &&
            _computerInfo.OsVersion != OsVersion.Win2016 &&
            _computerInfo.OsVersion != OsVersion.Win2019 &&
            _computerInfo.OsVersion != OsVersion.Win2022
           )
        {
            _logManager.WriteDebug("wrong os, done");
            return;
        }

        // Errors from diskpart are logged and swallowed, so Configure goes on with the config file
        // and the registry even when the policy cannot be read or set.
        try
        {
            // Setting is skipped when the policy already reads OnlineAll, and the policy is read
            // again afterward to confirm. A mismatch only logs a warning.
            if (_diskPartCommandExe.GetSanPolicy() != SanPolicyType.OnlineAll)
            {
                _logManager.WriteInfo("setting san policy to OnlineAll");

                _diskPartCommandExe.SetSanPolicy(SanPolicyType.OnlineAll);

                if (_diskPartCommandExe.GetSanPolicy() != SanPolicyType.OnlineAll)
                    _logManager.WriteWarning("unable to set san policy to OnlineAll");
            }
        }
        catch (Exception ex)
        {
            _logManager.WriteError(ex, "there was an error trying to set san policy to OnlineAll".ToUpper());
        }
    }

    /// <summary>
    /// Builds destination\FlexApp\BrivoTra.exe.config from the destination at each call; Configure,
    /// ConfigureBrivoTraExeConfig and UnconfigureFile all use it.
    /// </summary>
    protected string BrivoTraExeConfigFile()
    {
        return Path.Combine(Path.Combine(_configurationManager.DestinationPathCalculated, "FlexApp"),
            "BrivoTra.exe.config");
    }

    [Log]
    protected virtual void ConfigureBrivoTraExeConfig(ClientSettings clientSettings)
    {
        var brivoTraExeConfigFile = BrivoTraExeConfigFile();

        if (!File.Exists(brivoTraExeConfigFile))
        {
            _logManager.WriteDebug("config does not exist, done");
            return;
        }

        // UnconfigureFile makes this same call with null in place of the settings.
        BrivoTraExeConfig.Update(clientSettings,
            brivoTraExeConfigFile,
            null,
            _logManager);
    }

    [Log]
    protected virtual void UnconfigureFile()
    {
        var brivoTraExeConfigFile = BrivoTraExeConfigFile();

        if (!File.Exists(brivoTraExeConfigFile))
        {
            _logManager.WriteDebug("config does not exist, done");
            return;
        }

        // The MQ connection string is logged before and after the null update so the change shows
        // in the debug log.
        _logManager.WriteDebug("currentMq : " +
                              BrivoTraExeConfig.GetMqConnectionString(brivoTraExeConfigFile));
        BrivoTraExeConfig.Update(null,
            brivoTraExeConfigFile,
            null,
            _logManager);
        _logManager.WriteDebug("newMq     : " +
                              BrivoTraExeConfig.GetMqConnectionString(brivoTraExeConfigFile));
    }

    [Log]
    protected virtual void ConfigureRegistry()
    {
        // The related registry values are logged before and after, with markers for missing keys
        // or values.
        PrinterRegistryConfiguration("initial");

        // With no ProviderOrder value, the provider becomes the only entry in the list.
        if (!_registryManager.HasValue(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder"))
        {
            SetRegistryValue(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                "ProviderOrder",
                "BrisatecCredMgr",
                RegistryValueKind.String);
        }
        else
        {
            var current =
                _registryManager.GetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                    "ProviderOrder") ?? "";
            // The provider is appended last, so "A,B" becomes "A,B,BrisatecCredMgr" and "A,"
            // becomes "A,BrisatecCredMgr".
            if (!current.Contains("BrisatecCredMgr"))
            {
                string newValue;
                // A value that exists but reads as null is treated as empty through the ?? above.
                if (current.Equals(string.Empty))
                    newValue = "BrisatecCredMgr";
                else if (current.EndsWith(","))
                    newValue = current + "BrisatecCredMgr";
                else
                    newValue = current + ",BrisatecCredMgr";

                SetRegistryValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                    "ProviderOrder",
                    newValue,
                    RegistryValueKind.String);
            }
        }

        // These values are added only when absent, so an existing Group, Name, Class or
        // ProviderPath is kept as found and only logged.
        AddRegistryValueIfMissing(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr",
            "Group",
            "NetworkProvider",
            RegistryValueKind.String);

        AddRegistryValueIfMissing(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "Name",
            "Brisatec Credential Manager",
            RegistryValueKind.String);

        AddRegistryValueIfMissing(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "Class",
            2,
            RegistryValueKind.DWord);

        var destination = Path.Combine(_configurationManager.DestinationPathCalculated, "FlexApp");
        // The DLL name follows the OS bitness, brisatec_cred_mgr64.dll on a 64-bit system. Because
        // the value is added only when missing, a path written earlier stays even if the
        // destination changes.
        var providerPath = _computerInfo.Is64BitOperatingSystem
            ? Path.Combine(destination, "brisatec_cred_mgr64.dll")
            : Path.Combine(destination, "brisatec_cred_mgr.dll");

        AddRegistryValueIfMissing(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "ProviderPath",
            providerPath,
            RegistryValueKind.String);

        if (_setPdusecontainerservice)
            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                "Pdusecontainerservice",
                1,
                RegistryValueKind.DWord);
        else
            _logManager.WriteDebug("setPdusecontainerservice is false, will not set");

        if (_setPdsecure)
            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                "Pdsecure",
                1,
                RegistryValueKind.DWord);
        else
            _logManager.WriteDebug("setPdsecure is false, will not set");

        if (_setPdUseJunction)
            AddRegistryValueIfMissing(
                @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                "Pdusejunction",
                1,
                RegistryValueKind.DWord);
        else
            _logManager.WriteDebug("setPdUseJunction is false, will not set");

        if (!string.IsNullOrEmpty(_setPdSkipLocalUsers))
        {
            // Only integer text is written, so "1" becomes DWORD 1 and "yes" is logged and
            // skipped.
            if (int.TryParse(_setPdSkipLocalUsers, out var setPdSkipLocalUsers))
                AddRegistryValueIfMissing(
                    @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                    "PdSkipLocalUsers",
                    setPdSkipLocalUsers,
                    RegistryValueKind.DWord);
            else
                _logManager.WriteDebug("PdSkipLocalUsers value " + _setPdSkipLocalUsers +
                                      " could not be parsed");
        }
        else
        {
            _logManager.WriteDebug("PdSkipLocalUsers is null or empty, will not set");
        }

        // pdenabled is overwritten with 1 on each run, unlike the optional values above, and is
        // written after them.
        SetRegistryValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
            "pdenabled",
            1,
            RegistryValueKind.DWord);

        PrinterRegistryConfiguration("final");
    }

    [Log(Args = true)]
    protected virtual void PrinterRegistryConfiguration(string message)
    {
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
            "ProviderOrder");

        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr",
            "Group");

        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "Name");
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "Class");
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr\NetworkProvider",
            "ProviderPath");

        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "Pdusecontainerservice");
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "Pdsecure");
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "Pdusejunction");
        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "PdSkipLocalUsers");

        PrinterRegistryEntry(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
            "pdenabled");
    }

    /// <summary>
    /// A missing key and a missing value get distinct markers so the log tells them apart.
    /// </summary>
    protected virtual void PrinterRegistryEntry(string key, string valueName)
    {
        _logManager.WriteDebug("key       : " + key);
        _logManager.WriteDebug("valueName : " + valueName);

        string value;
        if (!_registryManager.HasKey(key))
            value = "<key does not exist>";
        else if (!_registryManager.HasValue(key, valueName))
            value = "<valueName does not exist>";
        else
            value = _registryManager.GetValue(key, valueName);

        _logManager.WriteDebug("value     : " + value);
    }

    /// <summary>
    /// Internal rather than protected, so code in the same assembly can call it. Configure calls it
    /// alone for the modes that keep the file and VirtFs changes.
    /// </summary>
    [Log]
    internal virtual void UnconfigureRegistry()
    {
        PrinterRegistryConfiguration("initial");

        if (_registryManager.HasValue(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder"))
        {
            var initialValue =
                _registryManager.GetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                    "ProviderOrder") ?? "";
            _logManager.WriteDebug("initial ProviderOrder : " + initialValue);
            if (initialValue.Contains("BrisatecCredMgr"))
            {
                string newValue;
                // The comma form is removed so the list stays well formed: "A,BrisatecCredMgr,B"
                // becomes "A,B", "BrisatecCredMgr,B" becomes "B", and "BrisatecCredMgr" on its own
                // becomes an empty string.
                if (initialValue.Equals("BrisatecCredMgr"))
                    newValue = "";
                else if (initialValue.Contains(",BrisatecCredMgr,"))
                    newValue = initialValue.Replace(",BrisatecCredMgr", "");
                else if (initialValue.Contains(",BrisatecCredMgr"))
                    newValue = initialValue.Replace(",BrisatecCredMgr", "");
                else if (initialValue.Contains("BrisatecCredMgr,"))
                    newValue = initialValue.Replace("BrisatecCredMgr,", "");
                else
                    newValue = initialValue.Replace("BrisatecCredMgr", "");

                // The result is written even when empty, so the value stays present as an empty
                // string rather than being deleted.
                _registryManager.SetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order",
                    "ProviderOrder",
                    newValue,
                    RegistryValueKind.String);
                _logManager.WriteDebug("new ProviderOrder     : " + newValue);
            }
        }
        else
        {
            _logManager.WriteDebug("ProviderOrder not found");
        }

        // The whole service key and its NetworkProvider subkey are deleted at once, removing
        // Group, Name, Class and ProviderPath together.
        var key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BrisatecCredMgr";
        if (_registryManager.HasKey(key))
            _registryManager.DeleteSubKeyTree(key);

        // These values are removed whatever the flags are, so values set by other means are
        // removed too. SOFTWARE and Software name the same key, since registry paths are case
        // insensitive.
        RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "Pdusecontainerservice");
        RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
            "Pdsecure");
        RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
            "Pdusejunction");
        RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
            "PdSkipLocalUsers");
        RemoveRegistryValueIfExists(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity",
            "pdenabled");
        // Names a ProviderOrder key holding a value named after the provider, apart from the
        // ProviderOrder value edited above; it is removed only if present.
        RemoveRegistryValueIfExists(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\ProviderOrder",
            "BrisatecCredMgr");

        PrinterRegistryConfiguration("final");
    }

    /// <summary>
    /// Values already present keep their data, so repeated Configure runs do not overwrite values
    /// written earlier.
    /// </summary>
    [Log(Args = true)]
    protected virtual void AddRegistryValueIfMissing(string key, string valueName, object value,
        RegistryValueKind valueKind)
    {
        if (!_registryManager.HasValue(key, valueName))
            _registryManager.SetValue(key, valueName, value, valueKind);
        else
            _logManager.WriteDebug("registry already has key, value name, will not set value, already is " +
                                  _registryManager.GetValue(key, valueName));
    }

    [Log(Args = true)]
    protected virtual void SetRegistryValue(string key, string valueName, object value,
        RegistryValueKind valueKind)
    {
        _registryManager.SetValue(key, valueName, value, valueKind);
    }

    private void RemoveRegistryValueIfExists(string key, string valueName)
    {
        if (_registryManager.HasValue(key, valueName))
            _registryManager.DeleteValue(key, valueName);
        else
            _logManager.WriteDebug("registry does not have key, value name, will not delete value");
    }

    /// <summary>
    /// Adds explorer.exe to the monitored processes and turns the handler on, reading both before
    /// and after so the debug log shows the change. A null process list logs as empty.
    /// </summary>
    [Log]
    protected virtual void ConfigureVirtFsService()
    {
        var initialMonitoredProcesses = _virtFsServiceExeConfig.ListMonitoredProcesses();
        var initialOneDriveHandlerEnabled = _virtFsServiceExeConfig.GetOneDriveHandlerEnabled();

        _virtFsServiceExeConfig.AddMonitoredProcesses("explorer.exe");
        _virtFsServiceExeConfig.UpdateOneDriveHandlerEnabled(true);

        var finalMonitoredProcesses = _virtFsServiceExeConfig.ListMonitoredProcesses();
        var finalOneDriveHandlerEnabled = _virtFsServiceExeConfig.GetOneDriveHandlerEnabled();

        _logManager.WriteDebug("initialMonitoredProcesses     : " +
                              (initialMonitoredProcesses == null
                                  ? ""
                                  : string.Join(",", initialMonitoredProcesses)));
        _logManager.WriteDebug("finalMonitoredProcesses       : " +
                              (finalMonitoredProcesses == null
                                  ? ""
                                  : string.Join(",", finalMonitoredProcesses)));
        _logManager.WriteDebug("initialOneDriveHandlerEnabled : " + initialOneDriveHandlerEnabled);
        _logManager.WriteDebug("finalOneDriveHandlerEnabled   : " + finalOneDriveHandlerEnabled);
    }

    /// <summary>
    /// Mirrors ConfigureVirtFsService: it removes explorer.exe and turns the handler off, without
    /// checking the earlier state.
    /// </summary>
    [Log]
    protected virtual void UnconfigureVirtFsService()
    {
        var initialMonitoredProcesses = _virtFsServiceExeConfig.ListMonitoredProcesses();
        var initialOneDriveHandlerEnabled = _virtFsServiceExeConfig.GetOneDriveHandlerEnabled();
        _virtFsServiceExeConfig.RemoveMonitoredProcesses("explorer.exe");
        _virtFsServiceExeConfig.UpdateOneDriveHandlerEnabled(false);
        var finalMonitoredProcesses = _virtFsServiceExeConfig.ListMonitoredProcesses();
        var finalOneDriveHandlerEnabled = _virtFsServiceExeConfig.GetOneDriveHandlerEnabled();

        _logManager.WriteDebug("initialMonitoredProcesses     : " +
                              (initialMonitoredProcesses == null
                                  ? ""
                                  : string.Join(",", initialMonitoredProcesses)));
        _logManager.WriteDebug("finalMonitoredProcesses       : " +
                              (finalMonitoredProcesses == null
                                  ? ""
                                  : string.Join(",", finalMonitoredProcesses)));
        _logManager.WriteDebug("initialOneDriveHandlerEnabled : " + initialOneDriveHandlerEnabled);
        _logManager.WriteDebug("finalOneDriveHandlerEnabled   : " + finalOneDriveHandlerEnabled);
    }
}
