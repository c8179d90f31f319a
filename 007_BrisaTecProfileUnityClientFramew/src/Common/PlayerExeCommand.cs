using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>
    /// Runs the FlexApp player on a captured package folder: /replay plays its changes onto the
    /// system, /reverse takes them back out.
    /// </summary>
    public class PlayerExeCommand : IPlayerExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly ITriggerExeCommand _triggerExeCommand;

        public PlayerExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager, ITriggerExeCommand triggerExeCommand)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _triggerExeCommand = triggerExeCommand;
        }

        [Log(Args = true)]
        public virtual void ReplayAsync(string capDirectory, bool sessionLock, bool elevate = false, string logPath = null)
        {
            var exe = _appPaths.BrisatecUserAppPlayerExe;
            // Example: ("c:\cap", true, logPath null) gives /replay "c:\cap" /sessionlock /log
            // "<log directory>".
            var args = $"/replay \"{capDirectory}\"" + (sessionLock ? " /sessionlock" : "") + LogArgs(logPath);
            // When elevated, the player call is wrapped in a trigger /elevate call. Passing true
            // adds /async, so the trigger returns without waiting for the player.
            if (elevate)
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args, true, logPath);
            // No exit code is checked, so a failed replay raises nothing here.
            _commandLineManager.RunAsync(exe, args);
        }

        [Log(Args = true)]
        public virtual void Reverse(string capDirectory, bool force, bool elevate = false, string logPath = null)
        {
            var command = ReverseCommand(capDirectory, force, logPath);
            var exe = command.FileName;
            var args = command.Arguments;
            if (elevate)
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args, false, logPath);
            var exitCode = _commandLineManager.Run(new Command(exe, args));
            if (exitCode != 0)
                throw new Exception($"{exe} {args} failed with exit code {exitCode}");
        }

        /// <summary>
        /// Built without elevation, so callers get the bare player command. Reverse wraps it only
        /// when asked.
        /// </summary>
        public virtual Command ReverseCommand(string capDirectory, bool force, string logPath = null)
        {
            return new Command(_appPaths.BrisatecUserAppPlayerExe, $"/reverse \"{capDirectory}\"" + (force ? " /force" : "") + LogArgs(logPath));
        }

        private string LogArgs(string logPath)
        {
            // A null logPath falls back to the log manager's directory.
            return $" /log \"{logPath ?? _logManager.LogDirectory}\"";
        }
    }
}
