/*
 * Builds command lines for the executable at ProfileUnityNetAppVExe and runs them through the
 * command-line manager, with one method per verb. Every call uses the same executable path from
 * IAppPaths and ends with /LogLevel and a quoted /LogPath taken from the log manager, so the
 * helper gets the caller's log level and log directory. The two query methods turn the value
 * returned by RunAndLogOutput into a bool; the other methods discard it. The class keeps no state
 * beyond the three injected services, so the methods can be called in any order.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    using System;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using Sys.Shell;

    public class AppVExeCommand : IAppVExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public AppVExeCommand(
            IAppPaths appPaths,
            ICommandLineManager commandLineManager,
            ILogManager logManager)
        {
            this._appPaths = appPaths;
            this._commandLineManager = commandLineManager;
            this._logManager = logManager;
        }

        [Log(Args = true)]
        public virtual bool IsEnabled()
        {
            string file = this._appPaths.ProfileUnityNetAppVExe;
            string args = $"IsEnabled /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            // Only a result of exactly zero counts as enabled; any other value yields false.
            return 0 == this._commandLineManager.RunAndLogOutput(file, args);
        }
        
        [Log(Args = true)]
        public virtual void EnableAppV()
        {
            string file = this._appPaths.ProfileUnityNetAppVExe;
            string args = $"EnableAppV /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            this._commandLineManager.RunAndLogOutput(file, args);
        }

        [Log(Args = true)]
        public virtual void Reverse(string file, bool remove)
        {
            string cmdFile = this._appPaths.ProfileUnityNetAppVExe;
            // The path and the flag are both quoted, and a bool interpolates as True or False, so
            // Reverse("C:\a.xml", true) passes Reverse "C:\a.xml" "True" followed by the log
            // switches.
            string cmdArgs = $"Reverse \"{file}\" \"{remove}\" /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            this._commandLineManager.RunAndLogOutput(cmdFile, cmdArgs);
        }

        [Log(Args = true)]
        public virtual void ReverseAll()
        {
            string file = this._appPaths.ProfileUnityNetAppVExe;
            string args = $"ReverseAll /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            this._commandLineManager.RunAndLogOutput(file, args);
        }

        [Log(Args = true)]
        public virtual bool AppVClientIsHealthy()
        {
            string file = this._appPaths.ProfileUnityNetAppVExe;
            string args = $"AppVClientIsHealthy /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            return 0 == this._commandLineManager.RunAndLogOutput(file, args);
        }

        [Log(Args = true)]
        public virtual void Replay(string file, bool globalScope)
        {
            string cmdFile = this._appPaths.ProfileUnityNetAppVExe;
            string cmdArgs = $"Replay \"{file}\" \"{globalScope}\" /LogLevel {this._logManager.LogLevelAsString} /LogPath \"{this._logManager.LogDirectory}\"";
            this._commandLineManager.RunAndLogOutput(cmdFile, cmdArgs);
        }

        [Log(Args = true)]
        public virtual void ReplayWithConfig(string file, bool globalScope, string deploymentConfigPath = null, string userConfigPath = null)
        {
            string cmdFile = _appPaths.ProfileUnityNetAppVExe;
            string cmdArgs = $"ReplayWithConfig \"{file}\" \"{globalScope}\"";

            // A null or empty config path is sent as the literal quoted word null rather than left
            // out, so the user config path always stays in the fourth position. For example, file
            // f.xml with globalScope false, no deployment path and user path u.xml gives
            // ReplayWithConfig "f.xml" "False" "null" "u.xml".
            if (!String.IsNullOrEmpty(deploymentConfigPath))
            {
                cmdArgs = $"{cmdArgs} \"{deploymentConfigPath}\"";
            }
            else
            {
                cmdArgs = $"{cmdArgs} \"null\"";
            }

            if (!String.IsNullOrEmpty(userConfigPath))
            {
                cmdArgs = $"{cmdArgs} \"{userConfigPath}\"";
            }
            else {
                cmdArgs = $"{cmdArgs} \"null\"";
            }

            cmdArgs = $"{cmdArgs} /LogLevel {_logManager.LogLevelAsString} /LogPath \"{_logManager.LogDirectory}\"";
            _commandLineManager.RunAndLogOutput(cmdFile, cmdArgs);
        }
    }
}
