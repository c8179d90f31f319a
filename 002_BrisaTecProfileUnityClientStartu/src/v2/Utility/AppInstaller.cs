/*
 * Classifies an install destination: a version file in it means UpToDate, a missing destination or
 * one with no files directly inside it means InstallNeeded, and a populated destination without
 * the version file means UpdateNeeded. Only top-level files are counted, so a destination holding
 * only subfolders counts as empty. Each input and the chosen status are written to the debug log.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class AppInstaller : IAppInstaller
    {
        private readonly BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager _logManager;

        public AppInstaller(BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager logManager)
        {
            _logManager = logManager;
        }

        [Log]
        public virtual CurrentInstallStatus GetCurrentInstallStatus(string destination, string versionFileName)
        {
            var destExists = Directory.Exists(destination);
            // destExists short-circuits the check, because Directory.GetFiles throws on a
            // directory that does not exist.
            var destHasFiles = destExists && Directory.GetFiles(destination).Length != 0;
            var versionFileExists = File.Exists(Path.Combine(destination, versionFileName));

            _logManager.WriteDebug($"destination          : " + destination);
            _logManager.WriteDebug($"destExists           : {destExists}");
            _logManager.WriteDebug($"destHasFiles         : {destHasFiles}");
            _logManager.WriteDebug($"versionFileName      : " + versionFileName);
            _logManager.WriteDebug($"versionFileExists    : {versionFileExists}");

            CurrentInstallStatus currentInstallStatus;
            if (versionFileExists)
                currentInstallStatus = CurrentInstallStatus.UpToDate;
            else if (!destExists || !destHasFiles)
                currentInstallStatus = CurrentInstallStatus.InstallNeeded;
            else
                currentInstallStatus = CurrentInstallStatus.UpdateNeeded;

            _logManager.WriteDebug($"currentInstallStatus : {currentInstallStatus}");
            return currentInstallStatus;
        }
    }
}
