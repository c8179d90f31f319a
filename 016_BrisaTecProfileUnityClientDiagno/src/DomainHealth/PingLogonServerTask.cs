/*
 * Pings the server named in the logonserver environment variable as one task result, using the
 * ping threshold from the domain-health settings.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class PingLogonServerTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;

        public PingLogonServerTask(IDiagnosticManager diagnosticManager)
            : base(Category.DomainHealth)
        {
            _diagnosticManager = diagnosticManager;
        }

        public new TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name,
               () => { return TaskResultBuilder(DiagToolResources.PingLogonserver, DiagToolResources.PingLogonserverDes, PingLogonServerResult, true); }
           );
        }

        private void PingLogonServerResult(TaskResult taskResult)
        {
            // The variable usually holds a name like "\\DC1", and trimming the backslashes leaves
            // "DC1" for the ping. An unset variable becomes an empty string instead of null.
            var server = System.Environment.GetEnvironmentVariable("logonserver") ?? "";
            server = server.TrimStart('\\');
            taskResult.Results.AddRange(Common.PingTask("Pinging %logonserver%", server, ConfigSettings.DomainHealthSettings.PingLogOnTaskSettings.Settings.Threshold, _diagnosticManager));
        }
    }
}
