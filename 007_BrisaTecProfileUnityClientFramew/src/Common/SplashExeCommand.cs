/*
 * Starts the executable at ProfileUnityNetSplashExe through the command-line manager's RunAsync,
 * passing only the caller's log level and quoted log directory as arguments.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

    public class SplashExeCommand: ISplashExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public SplashExeCommand
        ( IAppPaths appPaths
        , ICommandLineManager commandLineManager
        , ILogManager logManager
        )
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        public virtual void RunAsync()
        {
            string file = _appPaths.ProfileUnityNetSplashExe;
            string args = $"/LogLevel {_logManager.LogLevelAsString} /LogPath \"{_logManager.LogDirectory}\"";
            // No result is returned to the caller here, unlike the AppVExeCommand queries, which
            // test the value that RunAndLogOutput returns.
            _commandLineManager.RunAsync(file, args);
        }
    }
}
