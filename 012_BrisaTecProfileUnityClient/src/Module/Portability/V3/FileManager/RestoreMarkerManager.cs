using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// A "restore once" rule leaves a marker file after its first restore: in its tracking
    /// folder, or the per-user cache when it has none, named by the rule and its archive folder.
    /// </summary>
    internal class RestoreMarkerManager : IRestoreMarkerManager
    {
        private readonly ILogManager _logManager;
        private readonly IHashManager _hashManager;

        public RestoreMarkerManager(ILogManager logManager, IHashManager hashManager)
        {
            _logManager = logManager;
            _hashManager = hashManager;
        }

        public bool Exists(string archivePath, string restoreOnceTrackingPath, string portabilitySettingUid)
        {
            return File.Exists(MarkerFile(archivePath, restoreOnceTrackingPath, portabilitySettingUid));
        }

        public void Save(string archivePath, string restoreOnceTrackingPath, string portabilitySettingUid)
        {
            var file = MarkerFile(archivePath, restoreOnceTrackingPath, portabilitySettingUid);
            // The tracking folder or the cache may not exist yet. CreateDirectory does nothing
            // when it does.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Exists only checks that the file is there, so the UTC time written is for people
            // reading it.
            File.WriteAllText(file, DateTime.UtcNow.ToString("o"));
            _logManager.WriteDebug("restore marker written " + file);
        }

        private string MarkerFile(string archivePath, string restoreOnceTrackingPath, string portabilitySettingUid)
        {
            // Environment variables are expanded so one tracking path setting can point into each
            // user's own folders.
            var folder = string.IsNullOrEmpty(restoreOnceTrackingPath) ? ConfigManager.CachePath() : Environment.ExpandEnvironmentVariables(restoreOnceTrackingPath);
            // Lowercasing before hashing gives one marker for paths that differ only in case. A
            // null archive path is hashed as an empty string. For uid "r1" the name is
            // "r1.<hash>.restored".
            return Path.Combine(folder, portabilitySettingUid + "." + _hashManager.HashString((archivePath ?? "").ToLowerInvariant()) + ".restored");
        }
    }
}
