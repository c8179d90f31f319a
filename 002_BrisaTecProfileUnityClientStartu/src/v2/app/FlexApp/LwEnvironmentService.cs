/*
 * Registers and unregisters the environment service by running the association manager executable
 * with --install-service or --uninstall-service. Install runs only at the Install level or above,
 * while Uninstall runs every time. Both log a nonzero exit code as a warning instead of throwing,
 * and both log the captured standard output and error at debug level.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using System;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    internal class LwEnvironmentService : ILwEnvironmentService
    {
        private readonly InstallFlag _installFlag;
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        
        public LwEnvironmentService(IAppPaths appPaths,ICommandLineManager commandLineManager, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _installFlag = configurationManager.InstallFlexApp_LwEnvironmentService;
        }
        

        [Log]
        public virtual void Install()
        {
            if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag : {_installFlag}, done");
                return;
            }
            
            // The executable is chosen by process bitness, since a pointer size of 8 means a
            // 64-bit process. The other FlexApp services here choose by operating system bitness
            // instead.
            var file = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            var arguments = "--install-service";

            var exitCode = _commandLineManager.Run(
                file,
                arguments,
                out var standardOutput,
                out var standardError
            );
                
            // A nonzero exit code is only logged; Install returns normally, so the caller gets no
            // failure signal.
            if (exitCode != 0)
            {
                _logManager.WriteWarning($"exitCode       : {exitCode}");
            }
            else
            {
                _logManager.WriteDebug($"exitCode       : {exitCode}");
            }

            // The captured output is written at debug level in both cases, so the detail behind a
            // warning appears only when debug logging is enabled.
            _logManager.WriteDebug($"StandardOutput : {standardOutput}");
            _logManager.WriteDebug($"StandardError  : {standardError}");
        }


        [Log]
        public virtual void Uninstall()
        {
            // Uninstall has no install-flag check and makes the same bitness choice as Install.
            var file = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            var arguments = "--uninstall-service";

            var exitCode = _commandLineManager.Run(
                file,
                arguments,
                out var standardOutput,
                out var standardError
            );
                
            if (exitCode != 0)
            {
                _logManager.WriteWarning($"exitCode       : {exitCode}");
            }
            else
            {
                _logManager.WriteDebug($"exitCode       : {exitCode}");
            }

            _logManager.WriteDebug($"StandardOutput : {standardOutput}");
            _logManager.WriteDebug($"StandardError  : {standardError}");
        }
    }
}
