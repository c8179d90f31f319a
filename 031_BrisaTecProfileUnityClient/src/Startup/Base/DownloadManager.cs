/*
 * Keeps a local copy of a set of files together with a version marker. Exists reports a copy as
 * present only when the version file and every named file are found. Copy rebuilds the folder by
 * deleting its files, writing the version, then copying the named files.
 */
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.Startup.Base
{
    internal class DownloadManager : IDownloadManager
    {
        private readonly IDirectoryManager _directoryManager;
        private readonly IFileManager _fileManager;
        private readonly ILogManager _logManager;

        public DownloadManager(IFileManager fileManager, IDirectoryManager directoryManager, ILogManager logManager)
        {
            _fileManager = fileManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
        }

        /// <summary>
        /// Checks the version file first; with an empty name list, the version file alone is enough
        /// to return true.
        /// </summary>
        [Log(EntryOnly = true)]
        public virtual bool Exists(string destinationPath, string versionFileName, IEnumerable<string> fileNames)
        {
            if (!_fileManager.Exists(Path.Combine(destinationPath, versionFileName)))
            {
                return false;
            }

            foreach (var zipFile in fileNames)
            {
                if (!_fileManager.Exists(Path.Combine(destinationPath, zipFile)))
                {
                    return false;
                }
            }

            return true;
        }

        [Log]
        public virtual void Copy(string sourcePath, string destinationPath, string versionFileName, string version, IEnumerable<string> fileNames)
        {
            if (!_directoryManager.Exists(destinationPath))
            {
                _directoryManager.CreateDirectory(destinationPath);
            }

            // Old files are deleted before the copy, and although the version file is written
            // first, Exists still requires every named file, so a partial copy reads as absent.
            _directoryManager.DeleteFiles(destinationPath);

            _fileManager.WriteAllText(Path.Combine(destinationPath, versionFileName), version);

            _fileManager.Copy(sourcePath, destinationPath, fileNames);
        }
    }
}
