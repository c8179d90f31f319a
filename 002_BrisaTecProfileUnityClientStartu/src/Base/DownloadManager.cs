/*
 * Checks whether a destination folder already holds a version marker file and every named file,
 * and refreshes that folder from a source folder. Exists returns false at the first missing path,
 * so an empty name list reduces the check to the marker file alone. Copy creates the folder if
 * needed, clears its files, writes the version text into the marker and then copies the named
 * files.
 */
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Startup.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.Base {
    internal class DownloadManager : IDownloadManager {
        private readonly IDirectoryManager _directoryManager;
        private readonly IFileManager _fileManager;
        private readonly ILogManager _logManager;

        public DownloadManager(IFileManager fileManager, IDirectoryManager directoryManager, ILogManager logManager) {
            _fileManager = fileManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
        }

        [Log(EntryOnly = true)]
        public virtual bool Exists(string destinationPath, string versionFileName, IEnumerable<string> fileNames) {
            // The marker is checked before any named file; a missing marker returns false no
            // matter what else is present.
            if (!_fileManager.Exists(Path.Combine(destinationPath, versionFileName))) {
                return false;
            }
            foreach (var fileName in fileNames) {
                if (!_fileManager.Exists(Path.Combine(destinationPath, fileName))) {
                    return false;
                }
            }
            return true;
        }

        [Log]
        public virtual void Copy(string sourcePath, string destinationPath, string versionFileName, string version, IEnumerable<string> fileNames) {
            if (!_directoryManager.Exists(destinationPath)) {
                _directoryManager.CreateDirectory(destinationPath);
            }

            // Clearing the folder first means files left by an earlier version are gone before the
            // new set is copied in.
            _directoryManager.DeleteFiles(destinationPath);
            // The marker is written before the copy, but Exists also requires each named file, so
            // a folder that is missing a file is still reported as absent.
            _fileManager.WriteAllText(Path.Combine(destinationPath, versionFileName), version);
            _fileManager.Copy(sourcePath, destinationPath, fileNames);
        }
    }
}
