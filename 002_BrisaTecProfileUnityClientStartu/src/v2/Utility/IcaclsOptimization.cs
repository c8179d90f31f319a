/*
 * Creates the disk temp folder only if it is missing. It then restricts the folder with icacls to
 * full control for Authenticated Users, with inherited entries removed, and marks it hidden.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class IcaclsOptimization : IIcaclsOptimization
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public IcaclsOptimization(IAppPaths appPaths, ILogManager logManager, ICommandLineManager commandLineManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
            _commandLineManager = commandLineManager;
        }

        [Log]
        public virtual void Run()
        {
            var flexAppDiaTempPath = _appPaths.FlexAppDiaTemp;
            _logManager.WriteDebug("flexAppDiaTemp : " + flexAppDiaTempPath);

            // An existing folder is left alone, so permissions and the hidden attribute are set
            // only on the run that creates it and are never reapplied.
            if (Directory.Exists(flexAppDiaTempPath))
            {
                // already exists, nothing to do here
                _logManager.WriteDebug("path exists, done");
                return;
            }

            Directory.CreateDirectory(flexAppDiaTempPath);

            var icaclsPath = Environment.ExpandEnvironmentVariables(@"%windir%\system32\icacls.exe");
            _commandLineManager.RunAndLogOutput(icaclsPath,
                "\"" + flexAppDiaTempPath + "\" /grant:r *S-1-5-11:(OI)(CI)F /inheritance:r");

            var directoryInfo = new DirectoryInfo(flexAppDiaTempPath);
            // The |= adds Hidden without clearing any other attributes on the folder.
            directoryInfo.Attributes |= FileAttributes.Hidden;
        }
    }
}
