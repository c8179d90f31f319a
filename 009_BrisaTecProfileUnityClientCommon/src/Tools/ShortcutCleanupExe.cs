using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    /// <summary>
    /// Starts the shortcut cleanup program without waiting; it waits for the caller's processes to
    /// end itself.
    /// </summary>
    public class ShortcutCleanupExe : IShortcutCleanupExe
    {
        private const string ExeName = "BrisaTec.ProfileUnity.Client.ShortcutCleanup";

        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public ShortcutCleanupExe(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void RunAsync(bool ifNotAlreadyRunning)
        {
            if (ifNotAlreadyRunning && Process.GetProcessesByName(ExeName).Length > 0)
            {
                _logManager.WriteDebug(ExeName + " is already running, done");
                return;
            }
            _commandLineManager.RunAsync(Path.Combine(_appPaths.ClientDotNetPath, ExeName + ".exe"), "");
        }
    }
}
