/*
 * Launches the client executable with an argument file. It wraps the command so the client runs
 * elevated or de-elevated, as the settings say.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.RunOnce
{
    internal class Main : IMain
    {
        private readonly ITriggerExeCommand _triggerExeCommand;
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;

        public Main(ITriggerExeCommand triggerExeCommand, ILogManager logManager, ISettingsManager settingsManager,
            IAppPaths appPaths, ICommandLineManager commandLineManager)
        {
            _triggerExeCommand = triggerExeCommand;
            _logManager = logManager;
            _settingsManager = settingsManager;
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
        }

        /// <summary>
        /// Kept virtual so a class-based interception proxy can wrap it for the logging attribute.
        /// </summary>
        [Log]
        public virtual void Run()
        {
            // The settings are read at call time, so they reflect the mapped command line.
            GenerateRunOnceCommandLine(_settingsManager.ArgFile, _settingsManager.Elevate,
                out var deviceTransferExe, out var deviceTransferExeArgs);

            _commandLineManager.RunAsync(deviceTransferExe, deviceTransferExeArgs);
        }

        /// <summary>
        /// For argFile C:\cfg\a.args the starting args are /ArgFile "C:\cfg\a.args". The trigger
        /// command then rewrites exe and args in place by reference.
        /// </summary>
        private void GenerateRunOnceCommandLine(string argFile, bool elevated, out string exe, out string args)
        {
            exe = _appPaths.ProfileUnityNetClientExe;
            args = $@"/ArgFile ""{argFile}""";

            // The elevation flag only picks which of the two rewrites is applied.
            if (elevated)
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args);
            else
                _triggerExeCommand.BuildDeelevateCommand(ref exe, ref args);
        }
    }
}
