/*
 * Reads an export command from the machine registry for the SID reported by the computer info and,
 * when one is set, starts it through the command shell. Run checks ShouldLogonBePerformed.
 * LogonInternal then passes LogonInternal2 to the module error handler, tagged with the
 * ProfileDisk module, and LogonInternal2 does the lookup and launch. The lookup tries the native
 * registry view first and the WOW6432Node view second.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    class ProfileDiskModule : IProfileDiskModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _registryManager;

        public ProfileDiskModule(
            ILogManager logManager,
            ICommandLineManager commandLineManager,
            IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler,
            IRegistryManager registryManager,
            IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
            _computerInfo = computerInfo;
        }

        public virtual void Run()
        {
            if (ShouldLogonBePerformed()) 
                LogonInternal();
        }

        /// <summary>
        /// Returns true unconditionally, so every Run call goes on to LogonInternal.
        /// </summary>
        private bool ShouldLogonBePerformed()
        {
            return true;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LogonInternal()
        {
            // LogonInternal2 is passed as a delegate along with the ProfileDisk module tag, so
            // what happens when the lookup or launch throws is decided by the error handler.
            _moduleErrorHandler.Handle(Model.Module.ProfileDisk, LogonInternal2);
        }

        [Log]
        protected virtual void LogonInternal2()
        {
            // The SID is appended to both key paths, so it selects which settings subkey is read.
            var sid = _computerInfo.Sid;
            _logManager.WriteDebug("sid            : " + sid);

            var settingKeyName1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileDisk\" + sid;
            var exportCommand1 = _registryManager.GetValue(settingKeyName1, "ExportCommand");

            var settingKeyName2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileDisk\" + sid;
            var exportCommand2 = _registryManager.GetValue(settingKeyName2, "ExportCommand");

            // The ?? operator falls back only on null. If the native key holds an empty string,
            // that empty value wins over the WOW6432Node value, and the check below then stops
            // processing.
            var exportCommand = exportCommand1 ?? exportCommand2;

            _logManager.WriteDebug("exportCommand1 : " + exportCommand1);
            _logManager.WriteDebug("exportCommand2 : " + exportCommand2);
            _logManager.WriteDebug("exportCommand  : " + exportCommand);

            if (string.IsNullOrEmpty(exportCommand))
            {
                _logManager.WriteDebug($"ExportCommand is null or empty, will not process");
            }
            else
            {
                // Running through cmd.exe /C lets the stored value use shell syntax such as
                // built-in commands or redirection. This method does not read RunAsync's result or
                // check the command's exit.
                var app = "cmd.exe";
                var cmd = "/C " + exportCommand;
                _commandLineManager.RunAsync(app, cmd);
            }
        }
    }
}
