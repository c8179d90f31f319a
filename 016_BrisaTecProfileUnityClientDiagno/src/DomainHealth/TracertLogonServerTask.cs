/*
 * Traces the route to the server named in the logonserver environment variable as one task result,
 * using the hop limit and timeout from the trace-route settings.
 */
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class TracertLogonServerTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;

        public TracertLogonServerTask(IDiagnosticManager diagnosticManager)
            : base(Category.DomainHealth)
        {
            _diagnosticManager = diagnosticManager;
        }

        public new TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name,
               () => { return TaskResultBuilder(DiagToolResources.TraceartLogonserver, DiagToolResources.TraceartLogonserverDes, TracertLogonServerResult, true); }
           );
        }

        private void TracertLogonServerResult(TaskResult taskResult)
        {
            // Uses the same clean-up as the ping task: "\\DC1" becomes "DC1". A missing variable
            // yields an empty host name, which is passed to TracertTask.
            var server = System.Environment.GetEnvironmentVariable("logonserver") ?? "";
            server = server.TrimStart('\\');
            taskResult.Results.Add(Common.TracertTask("Tracing route to %logonserver%", server, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.MaxHops, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.Timeout, _diagnosticManager));
        }
    }
}
