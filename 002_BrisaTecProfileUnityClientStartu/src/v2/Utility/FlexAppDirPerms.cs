/*
 * Ensures the FlexApp temp directory named by IAppPaths exists. IFlexAppDirManager.SetPermissions
 * is called only right after the directory is first created. If the directory already exists, Run
 * ends at once, so its permissions are never reapplied, even if they have changed since.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Module;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class FlexAppDirPerms : IFlexAppDirPerms
    {
        private readonly IAppPaths _appPaths;
        private readonly IFlexAppDirManager _flexAppDirManager;
        private readonly ILogManager _logManager;

        public FlexAppDirPerms(IAppPaths appPaths, IFlexAppDirManager flexAppDirManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _flexAppDirManager = flexAppDirManager;
            _logManager = logManager;
        }

        [Log]
        public virtual void Run()
        {
            var flexAppDiaTemp = _appPaths.FlexAppDiaTemp;
            _logManager.WriteDebug("flexAppDiaTemp : " + flexAppDiaTemp);
            if (Directory.Exists(flexAppDiaTemp))
            {
                _logManager.WriteDebug("path exists, done");
                return;
            }
            Directory.CreateDirectory(flexAppDiaTemp);
            _flexAppDirManager.SetPermissions();
        }
    }
}
