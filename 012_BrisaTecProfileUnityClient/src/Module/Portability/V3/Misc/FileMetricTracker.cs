/*
 * Times work per file with stopwatches kept in a static dictionary keyed by file path, so every
 * instance shares the same timings, and one static lock guards all access to it. Start creates and
 * runs a timer, Finish stops it, and Log writes every entry's elapsed time grouped by folder;
 * entries remain after Log, so later calls report them again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc
{
    internal class FileMetricTracker : IFileMetricTracker
    {
        #region Constructor

        public FileMetricTracker(ILogManager logManager,IHashManager hashManager, IPortabilitySettings settingsManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _hashManager = hashManager;
            _settingsManager = settingsManager;
            _archiveFileSystem = archiveFileSystem;
        }

        #endregion

        #region Fields

        private static readonly Dictionary<string, Stopwatch> FilesAndStopWatches = new Dictionary<string, Stopwatch>();
        /// <summary>
        /// Static to match the static dictionary; a per-instance lock would not serialise calls
        /// from different instances.
        /// </summary>
        private static readonly object Locker = new object();
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        private readonly IPortabilitySettings _settingsManager;

        #endregion

        #region Functions
        /// <summary>
        /// Groups by directory using the archive file system's path rules rather than System.IO.
        /// </summary>
        private string GetEntryDirectory(KeyValuePair<string,Stopwatch> x)
        {
            return _archiveFileSystem.Path.GetDirectoryName(x.Key);
        }
        private IEnumerable<string> GetDirectoryFiles(string x)
        {
            return _archiveFileSystem.Directory.GetFiles(x);
        }

        public void Start(string file)
        {
            lock (Locker)
            {
                // A second Start for the same path is ignored, so the first start time stands and
                // a finished timer is never restarted.
                if (!FilesAndStopWatches.ContainsKey(file))
                {
                    var timer = new Stopwatch();
                    FilesAndStopWatches.Add(file, timer);
                    timer.Start();
                }
            }
        }

        public void Finish(string file)
        {
            lock (Locker)
            {
                // Finish for a path that was never started does nothing.
                if (FilesAndStopWatches.ContainsKey(file))
                {
                    FilesAndStopWatches[file].Stop();
                }
            }
        }

        /// <summary>
        /// Logs each timed file with its elapsed time, grouped by folder.
        /// </summary>
        public void Log()
        {
            lock (Locker)
            {
                foreach (var folder in System.Linq.Enumerable.GroupBy(FilesAndStopWatches, GetEntryDirectory))
                {
                    _logManager.WriteDebug("file metrics for " + folder.Key);
                    foreach (var entry in folder)
                    {
                        // A timer that was started but not finished shows the time elapsed up to
                        // now.
                        _logManager.WriteDebug("   " + entry.Key + " : " + entry.Value.Elapsed);
                    }
                }
            }
        }

        #endregion
    }
}
