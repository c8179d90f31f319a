/*
 * Shuts down or restarts the computer after a logoff when either setting asks for it, after an
 * optional delay in milliseconds. Restart wins: when both LogoffShutsdown and LogoffRestarts are
 * true, Shutdown receives true and builds the restart command.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    /// <summary>
    /// This extra shuts down or restarts the computer after a logoff, when the settings ask for it.
    /// </summary>
    internal class LogoffShutdown : ILogoffShutdown
    {
        private readonly IComputerInfo    _computerInfo;
        private readonly ILogManager      _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly ICommandLineManager _commandLineManager;

        public LogoffShutdown(
            IComputerInfo computerInfo,
            ILogManager logManager,
            ISettingsManager settingsManager,
            ICommandLineManager commandLineManager)
        {
            _computerInfo = computerInfo;
            _logManager = logManager;
            _settingsManager = settingsManager;
            _commandLineManager = commandLineManager;
        }

        [LogAttribute]
        public virtual void Run()
        {
            if (!_settingsManager.LogoffShutsdown && !_settingsManager.LogoffRestarts)
            {
                _logManager.WriteDebug("LogoffShutsdown == false && LogoffRestarts == false, done");
                return;
            }

            // The delay blocks the calling thread. Zero or negative values skip it; for example,
            // 5000 waits five seconds before shutdown.exe is started.
            if (_settingsManager.LogoffShutdownRestartDelayMs > 0)
            {
                _logManager.WriteDebug($"LogoffShutdownRestartDelayMs is '{_settingsManager.LogoffShutdownRestartDelayMs}', waiting");
                System.Threading.Thread.Sleep(_settingsManager.LogoffShutdownRestartDelayMs);
            }

            Shutdown(_settingsManager.LogoffRestarts);
        }

        [LogAttribute]
        protected virtual void Shutdown(bool restart)
        {
            // C:\windows\system32\shutdown -s -t 3
            // -s shutdown
            // -r restart
            // -t <num> delay
            string shutdownExe = Path.Combine(_computerInfo.EnvironmentSystemDirectory, "shutdown.exe");
            // Both commands give shutdown.exe a three-second timer. The path comes from the system
            // directory, for example C:\Windows\System32\shutdown.exe.
            string shutdownArgs = restart ? "-r -t 3" : "-s -t 3";
            _commandLineManager.RunAsync(shutdownExe, shutdownArgs);
        }
    }
}
