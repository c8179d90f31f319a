/*
 * Keeps the AppStream prewarm manifest under ProgramData merged with an append-list file that sits
 * beside the executing assembly. Run checks a setting, the Photon agent service and whether the
 * append list exists, and only then calls Initialize. Initialize merges once and then starts two
 * delayed folder watchers, one for each file. A change to either file raises the same handler,
 * which repeats the merge. Dispose stops both watchers and clears them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class AppStreamPrewarm : IAppStreamPrewarm, IDisposable
    {
        // https://console.aws.amazon.com/appstream2/ ...
        // read  : https://docs.aws.amazon.com/appstream2/latest/developerguide/prewarm-custom-appwarm.html
        // write : C:\ProgramData\Amazon\Photon\Prewarm\PrewarmManifest.txt

        private const string PrewarmManifestFile               = @"C:\ProgramData\Amazon\Photon\Prewarm\PrewarmManifest.txt";
        private const string PrewarmManifestFileName           = @"PrewarmManifest.txt";
        private const string PrewarmManifestFolder             = @"C:\ProgramData\Amazon\Photon\Prewarm";

        private const string PrewarmManifestAppendListFileName = @"PrewarmManifest-APPEND_LIST.txt";

        private readonly ILogManager             _logManager;
        private readonly IPhotonAgentService     _photonAgentService;
        private readonly ISettingsManager        _settingsManager;
        private          FolderWatcherWithDelay  _folderWatcher1;
        private          FolderWatcherWithDelay  _folderWatcher2;

        public AppStreamPrewarm(ILogManager logManager, IPhotonAgentService photonAgentService, ISettingsManager settingsManager)
        {
            _logManager         = logManager;
            _photonAgentService = photonAgentService;
            _settingsManager    = settingsManager;
        }

        [Log]
        public virtual void Run()
        {
            // If any precondition fails, Run ends with a debug line and creates no watchers, so
            // later edits to either file go unnoticed until Run is called again with the
            // conditions met.
            if (!TestIfInitializeShouldRun())
            {
                _logManager.WriteDebug(" AppStreamPrewarm.Run.Task TestIfInitializeShouldRun == false, done");
                return;
            }

            Initialize();
        }

        [Log]
        protected virtual bool TestIfInitializeShouldRun()
        {
            if (!_settingsManager.AppStreamPrewarm)
            {
                _logManager.WriteDebug(" config.AppStreamPrewarm == false, done");
                return false;
            }

            if (!_photonAgentService.IsInstalled())
            {
                _logManager.WriteDebug(" photonAgentService.IsInstalled() == false, done");
                return false;
            }

            // The append list is looked for beside the executing assembly, not in the manifest
            // folder; if it is missing the feature stays off even when the setting is on.
            var prewarmManifestAppendListFile = PrewarmManifestAppendListFile();
            if (!File.Exists(prewarmManifestAppendListFile))
            {
                _logManager.WriteDebug($" prewarmManifestAppendListFile not found at '{prewarmManifestAppendListFile}', done");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hook for subclasses to skip a merge on a change event; here every event is acted on.
        /// </summary>
        [Log]
        protected virtual bool TestIfFolderWatcherShouldAct()
        {
            return true;
        }

        [Log]
        protected virtual bool Initialize()
        {
            // _folderWatcher1 serves as the "already initialized" marker, so a second call returns
            // true without merging again or attaching a second pair of handlers.
            if (_folderWatcher1 != null)
            {
                return true;
            }

            var prewarmManifestAppendListFile = PrewarmManifestAppendListFile();
            _logManager.WriteDebug($" prewarmManifestAppendListFile = '{prewarmManifestAppendListFile}'");

            // The first merge runs before either watcher exists, so its own write to the manifest
            // is not watched; a 500 ms pause follows before watching starts.
            AppendFile(prewarmManifestAppendListFile, PrewarmManifestFile);
            Thread.Sleep(500);

            _folderWatcher1 = new FolderWatcherWithDelay(PrewarmManifestFolder, PrewarmManifestFileName, _settingsManager.DataWatcherDelayInMs);
            _folderWatcher1.FolderChanged += FolderWatcher_FolderChanged;
            _logManager.WriteDebug($" AppStreamPrewarm.Initialize is now watching for changes to '{PrewarmManifestFile}'");

            var appendFileFolder = Path.GetDirectoryName(prewarmManifestAppendListFile);
            // The second watcher covers the assembly folder but filters on the append-list name
            // only; both watchers share DataWatcherDelayInMs and one handler.
            _folderWatcher2 = new FolderWatcherWithDelay(appendFileFolder, PrewarmManifestAppendListFileName, _settingsManager.DataWatcherDelayInMs);
            _folderWatcher2.FolderChanged += FolderWatcher_FolderChanged;
            _logManager.WriteDebug($" AppStreamPrewarm.Initialize is now watching for changes to '{prewarmManifestAppendListFile}'");

            return true;
        }

        private string PrewarmManifestAppendListFile()
        {
            // If the assembly location yields no directory, the empty fallback leaves the bare
            // file name, which file APIs resolve against the current directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", PrewarmManifestAppendListFileName);
        }

        private void FolderWatcher_FolderChanged(object sender, EventArgs e)
        {

            if (!TestIfFolderWatcherShouldAct())
            {
                _logManager.WriteDebug("TestIfFolderWatcherShouldAct == false, will not respond to folder changed event, done");
                return;
            }

            try
            {
                // The handler is detached from both watchers while the merge runs and re-attached
                // in finally, whether AppendFile succeeds or throws; exceptions are logged as
                // warnings and not rethrown.
                _folderWatcher1.FolderChanged -= FolderWatcher_FolderChanged;
                _folderWatcher2.FolderChanged -= FolderWatcher_FolderChanged;

                var prewarmManifestAppendListFile = PrewarmManifestAppendListFile();
                AppendFile(prewarmManifestAppendListFile, PrewarmManifestFile);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($" FolderWatcher_FolderChanged exception {ex.GetType().Name} {ex.Message}");
                _logManager.WriteWarning(ex);
            }
            finally
            {
                _folderWatcher1.FolderChanged += FolderWatcher_FolderChanged;
                _folderWatcher2.FolderChanged += FolderWatcher_FolderChanged;
            }
        }

        [Log]
        protected virtual void AppendFile(string fromFile, string toFile)
        {

            // A missing source or target makes the call a no-op, so the manifest is only ever
            // rewritten here, never created.
            if (!File.Exists(fromFile))
            {
                _logManager.WriteDebug($" fromFile not found at '{fromFile}', done");
                return;
            }

            if (!File.Exists(toFile))
            {
                _logManager.WriteDebug($" toFile not found at '{toFile}', done");
                return;
            }

            // combine and dedupe lines, then sort lines

            var toFileContent      = File.ReadAllText(toFile);
            var fromFileContent    = File.ReadAllText(fromFile);
            // Only CRLF splits lines and blank lines are dropped, so a file using bare LF is read
            // as one long line.
            var toFileContentLines = toFileContent.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            var fromFileContentLines = fromFileContent.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

            _logManager.WriteDebug($" toFileContentLines.Length   : {toFileContentLines.Length}");
            _logManager.WriteDebug($" fromFileContentLines.Length : {fromFileContentLines.Length}");

            // Union keeps the first spelling among case-insensitive duplicates, taking manifest
            // lines before append-list lines, and then sorts. Example: manifest "b\r\nA\r\n" plus
            // append list "a\r\nc" gives b, A, c (a matches A), sorted to A, b, c.
            var newFileContentLines =
                toFileContentLines
                    .Union(fromFileContentLines, StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x)
                    .ToArray();

            _logManager.WriteDebug($" newFileContentLines.Length  : {newFileContentLines.Length}");

            // No trailing CRLF is added, so the example becomes "A\r\nb\r\nc", which differs from
            // the old text and is written; merging again yields identical text and writes nothing.
            var newFileContent = string.Join("\r\n", newFileContentLines);

            // The comparison is ordinal and case-sensitive over the whole text, so even a changed
            // line ending or trailing newline causes a write.
            if (toFileContent.Equals(newFileContent))
            {
                _logManager.WriteDebug($" content is unchanged, will not write");
                return;
            }

            _logManager.WriteDebug($" writing new file content");
            File.WriteAllText(toFile, newFileContent);
        }

        public void Dispose()
        {
            // Setting both fields to null after disposing lets a later Initialize build new
            // watchers.
            _folderWatcher1?.Dispose();
            _folderWatcher2?.Dispose();
            _folderWatcher1 = null;
            _folderWatcher2 = null;
        }
    }
}
