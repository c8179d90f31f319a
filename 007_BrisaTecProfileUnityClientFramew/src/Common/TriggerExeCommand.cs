using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>
    /// Runs programs through the FlexApp trigger, which starts them elevated (through the
    /// elevation service) or de-elevated (as the signed-in user): the trigger takes its switches,
    /// then the program to run and that program's arguments, as 012's trigger points pass them.
    /// </summary>
    public class TriggerExeCommand : ITriggerExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public TriggerExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void AssociateFileExtension(string extension, string progId)
        {
            // Both values are passed unquoted, so each must be a single token without spaces.
            Run($"/assoc {extension} {progId}");
        }

        [Log(Args = true)]
        public virtual void AssociateBrowser(string progId)
        {
            Run($"/browser {progId}");
        }

        /// <summary>
        /// Rewrites the pair in place. Afterwards fileNameAndPath is the trigger, and arguments
        /// holds the mode, switches, the quoted original program and its arguments.
        /// </summary>
        public virtual void BuildElevateCommand(ref string fileNameAndPath, ref string arguments, bool useAsyncFlag = false, string logPath = null)
        {
            Build("/elevate", ref fileNameAndPath, ref arguments, useAsyncFlag, logPath);
        }

        public virtual void BuildDeelevateCommand(ref string fileNameAndPath, ref string arguments, bool useAsyncFlag = false, string logPath = null)
        {
            Build("/deelevate", ref fileNameAndPath, ref arguments, useAsyncFlag, logPath);
        }

        [Log(Args = true)]
        public virtual void RunElevated(string fileNameAndPath, string arguments)
        {
            BuildElevateCommand(ref fileNameAndPath, ref arguments);
            _commandLineManager.Run(new Command(fileNameAndPath, arguments));
        }

        [Log(Args = true)]
        public virtual void RunElevatedAsync(string fileNameAndPath, string arguments, bool useAsyncFlag = false)
        {
            BuildElevateCommand(ref fileNameAndPath, ref arguments, useAsyncFlag);
            // useAsyncFlag only adds /async to the trigger's switches; the call is RunAsync either
            // way.
            _commandLineManager.RunAsync(fileNameAndPath, arguments);
        }

        [Log(Args = true)]
        public virtual void RunDeelevated(string fileNameAndPath, string arguments)
        {
            BuildDeelevateCommand(ref fileNameAndPath, ref arguments);
            _commandLineManager.Run(new Command(fileNameAndPath, arguments));
        }

        [Log(Args = true)]
        public virtual void RunDeelevatedAsync(string fileNameAndPath, string arguments, bool useAsyncFlag)
        {
            BuildDeelevateCommand(ref fileNameAndPath, ref arguments, useAsyncFlag);
            _commandLineManager.RunAsync(fileNameAndPath, arguments);
        }

        /// <summary>
        /// /async makes the trigger return without waiting for the program; /log names its log
        /// folder. Example: ("/elevate", "c:\a.exe", "/x 1") gives trigger.exe with
        /// "/elevate /log "..." "c:\a.exe" /x 1".
        /// </summary>
        private void Build(string mode, ref string fileNameAndPath, ref string arguments, bool useAsyncFlag, string logPath)
        {
            // The program path is quoted, but its arguments are appended verbatim. They must
            // already be quoted the way that program expects.
            var args = mode + (useAsyncFlag ? " /async" : "") + $" /log \"{logPath ?? _logManager.LogDirectory}\" \"{fileNameAndPath}\"";
            // Null or empty arguments add nothing, leaving no trailing space after the quoted
            // path.
            if (!string.IsNullOrEmpty(arguments))
                args += " " + arguments;
            // Order matters: args must be built from the caller's path before fileNameAndPath is
            // overwritten with the trigger's.
            fileNameAndPath = _appPaths.BrisatecUserAppTriggerExe;
            arguments = args;
        }

        /// <summary>
        /// Used for the trigger's own verbs (/assoc, /browser). A non-zero exit code throws.
        /// </summary>
        private void Run(string args)
        {
            var exitCode = _commandLineManager.Run(new Command(_appPaths.BrisatecUserAppTriggerExe, args));
            if (exitCode != 0)
                throw new Exception($"{_appPaths.BrisatecUserAppTriggerExe} {args} failed with exit code {exitCode}");
        }
    }
}
