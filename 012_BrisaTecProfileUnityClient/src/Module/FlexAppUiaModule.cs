/*
 * Attaches and replays a per-user application layer stored on a virtual disk at logon, and removes
 * it at logoff, for a list of configured entries. Logon and Logoff act only when the list is
 * non-empty, the Remote Desktop Services role is absent and at least one entry passes its filter.
 * Logon first runs the logoff path over every entry, then tries entries in order until
 * ProcessLogon for one of them returns true. The nested Data class derives the disk, mount,
 * package, log and redirect paths from an entry, so logon, logoff and both reports use the same
 * locations. After a replay, the package database path is written to the registry, and the
 * products listed in that database are added to the inventory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.Inventory;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Microsoft.Win32;
using Path = System.IO.Path;

#nullable disable
namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FlexAppUiaModule : IFlexAppUiaModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPlayerExeCommand _playerExeCommand;
        private readonly IRegistryManager _registryManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IAppPaths _appPaths;

        public FlexAppUiaModule(
            ILogManager logManager,
            IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand,
            IPlayerExeCommand playerExeCommand,
            IComputerInfo computerInfo,
            IModuleErrorHandler moduleErrorHandler,
            // ReSharper disable once SuggestBaseTypeForParameter
            IRegistryManager registryManager,
            ISettingsManager settingsManager,
            ICommandLineManager commandLineManager,
            IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _playerExeCommand = playerExeCommand;
            _computerInfo = computerInfo;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
            _settingsManager = settingsManager;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
        }

        public virtual void Logon(IList<FlexAppUia> flexAppUias)
        {
            if (ShouldProcessingBePerformed(flexAppUias)) ProcessLogon(flexAppUias);
        }

        public virtual void Logoff(IList<FlexAppUia> flexAppUias)
        {
            if (ShouldProcessingBePerformed(flexAppUias)) ProcessLogoff(flexAppUias);
        }

        /// <summary>
        /// Short-circuits in order: an empty list returns false without consulting any filter, and
        /// a host with the Remote Desktop Services role returns false whatever the filters say.
        /// Otherwise it returns true as soon as one entry's filter passes. Each entry's filter is
        /// checked again later, one entry at a time.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppUia> flexAppUias)
        {
            if (!flexAppUias.Any()) return false;
            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
            {
                _logManager.WriteDebug("terminal server == true, will not process");
                return false;
            }

            return flexAppUias.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<FlexAppUia> flexAppUias)
        {
            // logoff is first to ensure that we don't have inadvertent flexapp layering
            ProcessLogoff(flexAppUias);
            // Entries are tried in list order. An entry that fails its filter returns false and
            // the next one is tried. The first entry that returns true ends the loop, so later
            // entries are ignored even when their filters would pass.
            foreach (var appUia in flexAppUias)
                if (ProcessLogon(appUia))
                {
                    if (flexAppUias.Count > 1)
                        _logManager.WriteDebug("first filter=true flexappuia processed, no more entries will be processed.");
                    break;
                }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff(IList<FlexAppUia> flexAppUias)
        {
            // Every entry goes through logoff in its own Handle call tagged FlexAppUIA, so logoff
            // runs once per entry rather than once for the whole list.
            foreach (var appUia in flexAppUias)
                _moduleErrorHandler.Handle(Model.Module.FlexAppUIA, () => ProcessLogoff(appUia));
        }

        [Log(Args = true)]
        protected virtual bool ProcessLogon(FlexAppUia flexAppUia)
        {
            // Handle's result goes back to the loop in ProcessLogon(IList). The lambda returns
            // false only when the filter fails, and true once mounting, replay and both reports
            // are done.
            return _moduleErrorHandler.Handle(
                Model.Module.FlexAppUIA,
                () =>
                {
                    if (!_filterModule.Process(flexAppUia.Filter))
                    {
                        _logManager.WriteDebug("Filter == false, will not process");
                        return false;
                    }

                    // Example: VhdPath "D:\Layers", drive letter F, RootFolder "pkg" give the disk
                    // file "D:\Layers\flexapp.vhd", the mount "F:", the package directory "F:\pkg"
                    // and the logs "F:\logs".
                    var data = new Data(flexAppUia);
                    var vhdDirectory = Path.GetDirectoryName(data.VhdFildNameAndPath) ?? "";
                    if (!Directory.Exists(vhdDirectory)) Directory.CreateDirectory(vhdDirectory);

                    // An existing disk file is reused as is. Only a missing one is created, using
                    // the entry's size in GB, its compression flag and whether its type is Fixed.
                    if (!File.Exists(data.VhdFildNameAndPath))
                        _vhdExeCommand.Create(
                            data.VhdFildNameAndPath,
                            flexAppUia.VhdSizeInGb,
                            flexAppUia.EnableVhdCompression,
                            flexAppUia.VhdType == VirtualDiskType.Fixed);

                    // For a folder mount point, any existing folder is deleted recursively with
                    // its contents and then recreated empty before mounting. Drive-letter mounts
                    // skip this step.
                    if (flexAppUia.MountLocation == DiskMountLocationType.Path)
                    {
                        if (Directory.Exists(data.VhdMountPath))
                        {
                            _logManager.WriteDebug($"Deleting folder {data.VhdMountPath}");
                            Directory.Delete(data.VhdMountPath, true);
                        }

                        _logManager.WriteDebug($"Creating folder {data.VhdMountPath}");
                        Directory.CreateDirectory(data.VhdMountPath);
                    }

                    // Mounting must come before the following directory steps, because the package
                    // directory and redirect path lie inside the mounted volume.
                    _vhdExeCommand.Mount(data.VhdFildNameAndPath, data.VhdMountPath);

                    // create here or will get vmdkfileout not found error
                    if (!Directory.Exists(data.VhdCapDirectory)) Directory.CreateDirectory(data.VhdCapDirectory);

                    // set volume label
                    if (flexAppUia.MountLocation == DiskMountLocationType.DriveLetter)
                        SetVolumnLabel("FlexApp", flexAppUia.DriveLetter.ToString());

                    // set redirects
                    if (!Directory.Exists(data.RedirectPath)) Directory.CreateDirectory(data.RedirectPath);
                    // The redirect configuration points at RedirectPath, which Data sets equal to
                    // the package directory.
                    _vhdExeCommand.SetConfigXml(data.RedirectPath, true);

                    // replay
                    _playerExeCommand.ReplayAsync(data.VhdCapDirectory, true, data.VhdLogPath);

                    // report statistics
                    ReportStatistics(flexAppUia);
                    // Both reports build the database path from the mount location of the disk.
                    ReportInventory(flexAppUia);
                    // Returning true makes the outer loop stop, so no further entries are mounted
                    // in this logon.
                    return true;
                });
        }

        [Log]
        protected virtual void ReportStatistics(FlexAppUia flexAppUia)
        {
            // The key sits under HKCU and is named after the current script name. The value is
            // written whether or not the database file exists.
            var regKey = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity\" + _settingsManager.ScriptName;
            // For mount "F:" and RootFolder "pkg", this gives "F:\pkg\flexapp.db".
            var flexAppDbFileNameAndPath = new Data(flexAppUia).VhdCapDirectory + @"\flexapp.db";
            _logManager.WriteDebug(
                $"setting regkey {regKey}|FlexAppDb with value {flexAppDbFileNameAndPath} ");
            _registryManager.SetValue(regKey, "FlexAppDb", flexAppDbFileNameAndPath, RegistryValueKind.String);
        }

        [Log]
        protected virtual void ReportInventory(FlexAppUia flexAppUia)
        {
            // Inventory needs both the database file and the sqlite3 executable. If either is
            // missing, a warning is logged and the method returns without throwing.
            var flexAppDbFileNameAndPath = new Data(flexAppUia).VhdCapDirectory + @"\flexapp.db";
            if (!File.Exists(flexAppDbFileNameAndPath))
            {
                _logManager.WriteWarning(
                    $"could not find flexAppDb: {flexAppDbFileNameAndPath}, skipping");
                return;
            }

            var sqlite3Exe = _appPaths.Sqlite3Exe;
            if (!File.Exists(sqlite3Exe))
            {
                _logManager.WriteWarning(
                    $"could not find sqlite3Exe: {sqlite3Exe}, skipping");
                return;
            }

            // The query joins install to product on productid and selects product name and
            // installer name. The sqlite3 shell's default output puts one row per line, with
            // columns separated by "|".
            var arguments =
                $"\"{flexAppDbFileNameAndPath}\" \"select product.productname, install.installername from install join product on install.productid = product.productid\"";
            var exitCode = _commandLineManager.Run(
                sqlite3Exe,
                arguments,
                out var standardOutput,
                out var standardError);

            _logManager.WriteDebug($"exitcode       : {exitCode}");
            _logManager.WriteDebug($"standardOutput : {standardOutput}");
            _logManager.WriteDebug($"standardError  : {standardError}");

            // A nonzero exit code adds nothing to the inventory; the output has already been
            // logged above for diagnosis.
            if (exitCode != 0)
            {
                _logManager.WriteWarning($"exitCode: {exitCode}, skipping");
                return;
            }

            // Splitting is on CRLF only, and empty lines are dropped.
            var lines = standardOutput.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                // A row must yield exactly two non-empty tokens, e.g. "Editor|setup.exe" gives
                // AddFlexApp("Editor", "setup.exe"). An empty column or an extra "|" inside a name
                // changes the count, and the row is skipped.
                var tokens = line.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length != 2)
                {
                    _logManager.WriteWarning($"unexpected format, skipping line {line}");
                    continue;
                }

                var productName = tokens[0];
                var installerName = tokens[1];
                InventoryModule.AddFlexApp(productName, installerName, _logManager);
            }
        }

        [Log(Args = true)]
        protected virtual void ProcessLogoff(FlexAppUia flexAppUia)
        {
            // Entries that fail their filter are left untouched at logoff.
            if (!_filterModule.Process(flexAppUia.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            var data = new Data(flexAppUia);

            // The package is reversed before the disk is unmounted, because the package directory
            // lives on the mounted volume. Each step runs only when its directory or file exists,
            // so logoff on an entry that never mounted does nothing.
            if (Directory.Exists(data.VhdCapDirectory))
            {
                _logManager.WriteDebug("reversing package");
                _playerExeCommand.Reverse(data.VhdCapDirectory, true, data.VhdLogPath);
            }

            if (File.Exists(data.VhdFildNameAndPath))
            {
                _logManager.WriteDebug("unmounting vhd");
                _vhdExeCommand.Unmount(data.VhdFildNameAndPath);
            }
        }

        private static void SetVolumnLabel(string label, string driveLetter)
        {
            // Finds the logical disk whose DeviceID is the letter plus ":" (e.g. "F:") through WMI
            // and writes its VolumeName. First() throws InvalidOperationException when no disk
            // matches.
            var mc = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_LogicalDisk where DeviceID='" + driveLetter + ":'").Get().Cast<ManagementObject>()
                .First();
            mc.SetPropertyValue("VolumeName", label);
            mc.Put();
        }

        internal class Data
        {
            public Data(FlexAppUia flexAppUia)
            {
                // The disk file name is always "flexapp.vhd", inside the entry's VhdPath.
                VhdFildNameAndPath = Path.Combine(flexAppUia.VhdPath, "flexapp.vhd");

                if (flexAppUia.MountLocation == DiskMountLocationType.DriveLetter)
                {
                    // A drive-letter mount gives a bare drive such as "F:", without a backslash.
                    VhdMountPath = flexAppUia.DriveLetter + ":";
                }
                else if (flexAppUia.MountLocation == DiskMountLocationType.Path)
                {
                    // A trailing backslash is trimmed, e.g. "C:\Mount\App\" becomes
                    // "C:\Mount\App", so the "\" appended below is not doubled.
                    VhdMountPath = flexAppUia.MountPath;
                    if (VhdMountPath != null && VhdMountPath.EndsWith(@"\"))
                        VhdMountPath = VhdMountPath.Substring(0, VhdMountPath.Length - 1);
                }
                else throw new Exception($"unexpected DiskMountLocationType = {flexAppUia.MountLocation}");

                // A backslash is appended before combining, so "F:" plus "pkg" becomes "F:\pkg"
                // rather than a drive-relative "F:pkg".
                VhdCapDirectory = Path.Combine(VhdMountPath + @"\", flexAppUia.RootFolder);
                VhdLogPath = Path.Combine(VhdMountPath + @"\", "logs");
                RedirectPath = VhdCapDirectory;
            }

            public string VhdFildNameAndPath { get; }
            public string VhdMountPath { get; }
            public string VhdCapDirectory { get; }
            public string VhdLogPath { get; }
            public string RedirectPath { get; }
        }
    }
}
