/*
 * Collects the tail of the client's user logs as a health check. ExecuteCheck wraps UserLogsResult
 * in a task group named after this class. UserLogsResult hands the log manager, the cloud file
 * system and the configured log path to a shared DomainHealth helper and stores what it returns as
 * the task's items.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    public class ProfileUnityUserLogsTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly ICloudFileSystem _cloudFileSystem;
        private readonly IConfigFileManager _configFileManager;
        private readonly ILogManager _logManager;

        public ProfileUnityUserLogsTask(IDiagnosticManager diagnosticManager, ICloudFileSystem cloudFileSystem, IConfigFileManager configFileManager, ILogManager logManager) : base(Category.ProUHealth)
        {
            _diagnosticManager = diagnosticManager;
            _cloudFileSystem = cloudFileSystem;
            _configFileManager = configFileManager;
            _logManager = logManager;
        }

        public new TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name, () => TaskResultBuilder("Client Module Processing Times", "Lists client user logs found in User Logs location.", UserLogsResult, true));
        }

        private void UserLogsResult(TaskResult taskResult)
        {
            // The log path is read from the config file manager on every run, so a changed path is
            // used by the next check; 50 goes to the helper unchanged.
            var result = DomainHealth.Common.GetLogLastLinesResult(_logManager, _cloudFileSystem, _configFileManager.GetLogPath(), 50);
            // Assigning replaces any items already in Results, and ToList enumerates the helper's
            // sequence once, here.
            taskResult.Results = result.ToList();
        }
    }
}
