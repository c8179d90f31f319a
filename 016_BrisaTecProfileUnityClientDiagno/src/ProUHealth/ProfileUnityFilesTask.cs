/*
 * Adds one ProUHealth check that lists the files under the folder named by
 * DiagToolResources.proUFilePath. ExecuteCheck hands the construction of the group and the result
 * to the Task base class. It passes HashProfileUnityResult as the callback that fills the
 * TaskResult.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth;
using BrisaTec.ProfileUnity.Client.Diagnostic.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    public class ProfileUnityFilesTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly ICloudFileSystemReadOnly _fileSystem;

        public ProfileUnityFilesTask(IDiagnosticManager diagnosticManager, IFilesystemSearch safeFilesystemSearch, ICloudFileSystemReadOnly fileSystem)
            : base(Category.ProUHealth)
        {
            _diagnosticManager = diagnosticManager;
            _safeFilesystemSearch = safeFilesystemSearch;
            _fileSystem = fileSystem;
        }

        public TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name, () => TaskResultBuilder("ProfileUnity Files",
                                                                            "Lists application files, hashes, and version information.",
                                                                            HashProfileUnityResult, true));
        }

        private void HashProfileUnityResult(TaskResult taskResult)
        {
            // ListFiles returns a single item for the whole folder. It is built with the
            // diagnostic manager, the filesystem search and the read-only cloud file system given
            // to the constructor.
            taskResult.Results.Add(DomainHealth.Common.ListFiles("List files on " + DiagToolResources.proUFilePath, DiagToolResources.proUFilePath, _diagnosticManager, _safeFilesystemSearch, _fileSystem, true, true, false));
        }
    }
}
