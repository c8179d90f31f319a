/*
 * Tests network reach to each domain controller the diagnostic manager reports, using ping, trace
 * route and a file listing of a share path rebuilt on each controller. ExecuteCheck queues four
 * results in order, and the first fills the _domainControllers field that the other three read, so
 * it has to run first. If no controllers come back, that first step throws a TaskGroupExcpetion
 * carrying a failed item. Ping, Tracert and Files number their items from 1, one number per
 * controller. DomainControllerResults builds the same three results into a caller's list from its
 * own fresh lookup instead of the field.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class DomainControllerTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly IRegistryManager _registryManager;
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        /// <summary>
        /// Shared between the steps of one ExecuteCheck call. It is null until GetDomainControllers
        /// runs and is replaced on each run.
        /// </summary>
        List<DomainController> _domainControllers;

        public DomainControllerTask(IDiagnosticManager diagnosticManager, IRegistryManager registryManager, IFilesystemSearch safeFilesystemSearch, ICloudFileSystemReadOnly fileSystem)
            : base(Category.DomainHealth)
        {
            _diagnosticManager = diagnosticManager;
            _registryManager = registryManager;
            _safeFilesystemSearch = safeFilesystemSearch;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// The listing step uses its own name as its description. The order of the four lambdas is
        /// the order in which the shared field is written and then read.
        /// </summary>
        public new TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name,
                () => { return TaskResultBuilder(DiagToolResources.ListAllDC, DiagToolResources.ListAllDC, GetDomainControllers, false); },
                () => { return TaskResultBuilder(DiagToolResources.PingDomainControllers, DiagToolResources.PingDomainControllersDes, PingResult, true); },
                () => { return TaskResultBuilder(DiagToolResources.TracertDomainControllers, DiagToolResources.TracertDomainControllersDes, TracertResult, true); },
                () => { return TaskResultBuilder(DiagToolResources.DomainControllersFiles, DiagToolResources.DomainControllersFilesDes, FilesResult, true); }
            );
        }

        private void GetDomainControllers(TaskResult taskResult)
        {
            _domainControllers = _diagnosticManager.GetDomainControllers();
            if (_domainControllers == null || _domainControllers.Count == 0)
                throw new TaskGroupExcpetion(new TaskItem { Name = DiagToolResources.ListAllDC, Passed = false, Value = "error: domain controllers=n/a" });
        }

        private void PingResult(TaskResult taskResult)
        {
            Ping(taskResult, "Pinging Domain Controller", _domainControllers);
        }

        private void TracertResult(TaskResult taskResult)
        {
            Tracert(taskResult, "Tracing route to Domain Controller", _domainControllers);
        }

        private void FilesResult(TaskResult taskResult)
        {
            Files(taskResult, "Files on Domain Controller", _domainControllers);
        }

        /// <summary>
        /// On a null or empty list it adds one result holding a single failed "n/a" item and
        /// returns, so no ping, trace or file results are produced.
        /// </summary>
        private void DomainControllerResults(List<TaskResult> taskResults)
        {
            var domainControllers = _diagnosticManager.GetDomainControllers();
            if (domainControllers == null || domainControllers.Count == 0)
            {
                taskResults.Add(new TaskResult() { Results = new List<TaskItem>() { new TaskItem { Name = DiagToolResources.ListAllDC, Passed = false, Value = "error: domain controllers=n/a" } } });
                return;
            }

            var taskResult = new TaskResult() { Name = DiagToolResources.PingDomainControllers, Description = DiagToolResources.PingDomainControllersDes };
            taskResults.Add(taskResult);
            Ping(taskResult, "Pinging Domain Controller", domainControllers);

            taskResult = new TaskResult() { Name = DiagToolResources.TracertDomainControllers, Description = DiagToolResources.TracertDomainControllersDes };
            taskResults.Add(taskResult);
            Tracert(taskResult, "Tracing route to Domain Controller", domainControllers);

            taskResult = new TaskResult() { Name = DiagToolResources.DomainControllersFiles, Description = DiagToolResources.DomainControllersFilesDes };
            taskResults.Add(taskResult);
            Files(taskResult, "Files on Domain Controller", domainControllers);
        }

        /// <summary>
        /// A controller may add several items, because PingTask returns a collection. All of them
        /// share the numbered name, such as "Pinging Domain Controller 2" for the second
        /// controller, and use the ping threshold from the domain-health settings.
        /// </summary>
        private void Ping(TaskResult taskResult, string taskItemName, List<DomainController> domainControllers)
        {
            var count = 1;
            foreach (var domainController in domainControllers)
            {
                taskResult.Results.AddRange(Common.PingTask(taskItemName + " " + count, domainController.Name, ConfigSettings.DomainHealthSettings.PingLogOnTaskSettings.Settings.Threshold, _diagnosticManager));
                count++;
            }
        }

        /// <summary>
        /// Adds one item per controller, using the hop limit and timeout from the miscellaneous
        /// trace-route settings.
        /// </summary>
        private void Tracert(TaskResult taskResult, string taskItemName, List<DomainController> domainControllers)
        {
            var count = 1;
            foreach (var domainController in domainControllers)
            {
                taskResult.Results.Add(Common.TracertTask(taskItemName + " " + count, domainController.Name, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.MaxHops, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.Timeout, _diagnosticManager));
                count++;
            }
        }

        /// <summary>
        /// Takes a registry path, strips its leading backslashes and replaces its first segment,
        /// the server, with each controller's name. For example, "\\srv\share\dir" splits to [srv,
        /// share, dir], which for controller dc1 becomes "\\dc1\share\dir". The array is reused
        /// across iterations, which works because only index 0 changes. A value with no backslash
        /// leaves just "\\" plus the controller name.
        /// </summary>
        private void Files(TaskResult taskResult, string taskItemName, List<DomainController> domainControllers)
        {
            var paths = Utilities.PrintRegistryCheckResults(_registryManager, DiagToolResources.profileUnityKey, DiagToolResources.profileUnityValue, false).Value.TrimStart('\\').Split('\\');

            var count = 1;

            foreach (var domainController in domainControllers)
            {
                paths[0] = domainController.Name;
                var path = @"\\" + String.Join(@"\", paths);
                taskResult.Results.Add(Common.ListFiles(taskItemName + " " + count, path, _diagnosticManager, _safeFilesystemSearch, _fileSystem, true, true, false));
                count++;
            }
        }
    }
}
