/*
 * Sets up and tears down the start menu helper. Configure writes the helper folder into the
 * registry and registers its COM DLLs through regsvr32; Unconfigure reverses both. The folder is
 * the "Start Menu" subfolder of the configured destination and is fixed at construction along with
 * the install flag. Configure does nothing unless that flag is at least Install, while Unconfigure
 * always runs. COM is registered after the registry value is written and unregistered before the
 * keys are deleted.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
    internal class StartMenuConfig : IStartMenuConfig
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public StartMenuConfig(
            IRegistryManager registryManager,
            ICommandLineManager commandLineManager,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            IComputerInfo computerInfo)
        {
            _registryManager = registryManager;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _computerInfo = computerInfo;

            // The stored path has no trailing separator; for example, a destination of D gives
            // D\Start Menu.
            var subFolder = "Start Menu";
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, subFolder);
            _installFlag = configurationManager.InstallStartMenu;
        }

        [Log]
        public virtual void Configure()
        {
            if (!_installFlag.AtLeast(InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            ConfigureRegistry();
            ConfigureCom();
        }

        [Log]
        public virtual void Unconfigure()
        {
            UnconfigureCom();
            UnconfigureRegistry();
        }

        [Log]
        protected virtual void ConfigureCom()
        {
            // The 32-bit DLL is always handled; the 64-bit DLL is added only on a 64-bit OS.
            RegisterComDll(Path.Combine(_destination, "BRISATECStartMenuHelper32.dll"), true);
            if (_computerInfo.Is64BitOperatingSystem)
            {
                RegisterComDll(Path.Combine(_destination, "BRISATECStartMenuHelper64.dll"), true);
            }
        }

        [Log]
        protected virtual void UnconfigureCom()
        {
            RegisterComDll(Path.Combine(_destination, "BRISATECStartMenuHelper32.dll"), false);
            if (_computerInfo.Is64BitOperatingSystem)
            {
                RegisterComDll(Path.Combine(_destination, "BRISATECStartMenuHelper64.dll"), false);
            }
        }

        [Log]
        protected virtual void ConfigureRegistry()
        {
            // A trailing backslash is appended, so D\Start Menu is stored as D\Start Menu\.
            _registryManager.SetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\BRISATECStartMenu",
                "Path", _destination + "\\",
                RegistryValueKind.String, RegistryView.Default
            );
        }

        [Log]
        protected virtual void UnconfigureRegistry()
        {
            // Per-user deletions go through this helper, so a failing hive is logged as a warning
            // and the loop moves on to the next one.
            void TryDeleteKey(string key)
            {
                try
                {
                    _registryManager.DeleteSubKeyTree(key, RegistryView.Default);
                }
                catch (Exception exception)
                {
                    _logManager.WriteWarning($"could not remove '{key}', message: {exception.Message}");
                }
            }

            // These four machine and current-user deletions are not wrapped, so if any of them
            // throws, Unconfigure exits before the per-user pass runs.
            _registryManager.DeleteSubKeyTree(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\BRISATECStartMenu", RegistryView.Default);
            _registryManager.DeleteSubKeyTree(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\BRISATECStartMenu", RegistryView.Default);
            _registryManager.DeleteSubKeyTree(
                @"HKEY_CURRENT_USER\SOFTWARE\Renvetor Labs\BRISATECStartMenu", RegistryView.Default);
            _registryManager.DeleteSubKeyTree(
                @"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\Renvetor Labs\BRISATECStartMenu", RegistryView.Default);
            var subKeys = _registryManager.GetSubKeys(@"HKEY_USERS\", RegistryView.Default);
            // A null subkey list skips the per-user pass; otherwise each hive is tried in both the
            // native and WOW6432Node locations.
            if (subKeys == null) return;
            foreach (var subKey in subKeys)
            {
                TryDeleteKey(@"HKEY_USERS\" + subKey + @"\SOFTWARE\Renvetor Labs\BRISATECStartMenu");
                TryDeleteKey(@"HKEY_USERS\" + subKey + @"\SOFTWARE\WOW6432Node\Renvetor Labs\BRISATECStartMenu");
            }
        }

        [Log(Args = true)]
        protected virtual void RegisterComDll(string dllFile, bool register)
        {
            // If the systemroot variable is missing, this yields the relative path
            // system32\regsvr32.exe, which the existence check below then judges.
            var command = Path.Combine(Environment.GetEnvironmentVariable("systemroot") ?? "",
                @"system32\regsvr32.exe");
            // /s suppresses dialogs and /u unregisters; for example, register false with X.dll
            // gives the arguments /s /u "X.dll".
            var args = register ? "/s \"" + dllFile + "\"" : "/s /u \"" + dllFile + "\"";

            // A missing DLL or a missing regsvr32 only logs a warning, so unregistering after the
            // files have been removed doesn't fail.
            if (!File.Exists(dllFile))
            {
                _logManager.WriteWarning("dll does not exist, done");
                return;
            }

            if (!File.Exists(command))
            {
                _logManager.WriteWarning("regsvr32 does not exist, done");
                return;
            }

            _commandLineManager.Run(command, args);
        }
    }
}
