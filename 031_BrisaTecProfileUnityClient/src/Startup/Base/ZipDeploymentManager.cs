/*
 * Extracts a zip into a subfolder of the configured destination with no service handling. Deploy
 * checks the OS and a version marker file, purges the folder in place, extracts with verified
 * retries, writes the version file and blanks zone marks. ReverseDeploy purges and deletes the
 * folder. Deploy sets DestinationPath and SourcePath and ReverseDeploy sets only DestinationPath,
 * for the hooks that subclasses override to read. Unlike ServiceDeploymentManager, a failed
 * extraction makes Deploy return false.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.Startup.Base
{
    internal abstract class ZipDeploymentManager
    {
        internal const string ZoneIdentifier = ":Zone.Identifier";
        private readonly ICompressionManager _compressionManager;
        private readonly IWin32FileManager _win32FileManager;

        protected readonly IComputerInfo ComputerInfo;
        protected readonly IConfigurationManager ConfigurationManager;
        protected readonly IDirectoryManager DirectoryManager;
        protected readonly IFileManager FileManager;
        protected readonly ILogManager LogManager;

        /// <summary>
        /// Reset on each Deploy call, and DestinationPath also on each ReverseDeploy call, so hooks
        /// always see the current subfolder.
        /// </summary>
        protected string DestinationPath;
        protected string SourcePath;

        protected ZipDeploymentManager(IComputerInfo computerInfo, IFileManager fileManager,
            IWin32FileManager win32FileManager, IDirectoryManager directoryManager,
            IConfigurationManager configurationManager, ILogManager logManager,
            ICompressionManager compressionManager)
        {
            ComputerInfo = computerInfo;
            FileManager = fileManager;
            _win32FileManager = win32FileManager;
            DirectoryManager = directoryManager;
            ConfigurationManager = configurationManager;
            LogManager = logManager;
            _compressionManager = compressionManager;
        }

        /// <summary>
        /// Returns true only after a verified extraction. It returns false when the OS check or an
        /// existing version file halts it, or when every extraction attempt fails. The zip check is
        /// not gated by halt, so a missing zip throws even on an up-to-date machine.
        /// </summary>
        [Log]
        protected virtual bool Deploy(string name, string appVersion, string appVersionFileName, string subFolderName,
            string zipFileName)
        {
            var osVersion = ComputerInfo.OsVersion;

            SourcePath = ConfigurationManager.SourcePathCalculated;

            DestinationPath = Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName);

            var sourceZipFileNameAndPath = Path.Combine(SourcePath, zipFileName);
            var destinationVersionFileNameAndPath = Path.Combine(DestinationPath, appVersionFileName);

            LogManager.WriteDebug("osVersion: " + osVersion);
            LogManager.WriteDebug("appVersion: " + appVersion);
            LogManager.WriteDebug("sourcePath: " + SourcePath);
            LogManager.WriteDebug("sourceZipFileNameAndPath: " + sourceZipFileNameAndPath);
            LogManager.WriteDebug("destinationPath: " + DestinationPath);
            LogManager.WriteDebug("destinationVersionFileNameAndPath: " + destinationVersionFileNameAndPath);

            var halt = false;

            if (!IsValidForOsVersion(osVersion))
            {
                LogManager.WriteDebug(name + " exiting, os is not valid");

                halt = true;
            }

            // Only the file's presence is checked, not its contents, so a new appVersion does not
            // redeploy while the old marker exists.
            if (FileManager.Exists(destinationVersionFileNameAndPath))
            {
                LogManager.WriteDebug(name + " exiting, file destinationVersionFileNameAndPath exists.");

                halt = true;
            }

            if (!FileManager.Exists(sourceZipFileNameAndPath))
            {
                LogManager.WriteDebug(name + " exiting, sourceZipFileNameAndPath does not exist.");

                throw new FileNotFoundException("elevation.zip missing");
            }

            if (!halt)
            {
                // Runs before the folder is created or purged.
                PreDeployWork();

                if (!DirectoryManager.Exists(DestinationPath))
                {
                    LogManager.WriteDebug("CreateDirectory destinationPath Running...");

                    DirectoryManager.CreateDirectory(DestinationPath);
                }

                LogManager.WriteDebug("DirectoryManager TryDeleteFiles DeleteSubFolders Running...");

                // Empties the existing folder so files from an earlier version do not remain
                // beside the new ones.
                DirectoryManager.Purge(DestinationPath);

                var retryCount = ConfigurationManager.DecompressZipRetryCount;
                var bVerificationSuccess = false;
                var index = 0;

                // Each pass re-extracts and re-verifies. With DecompressZipRetryCount 2 and two
                // failed verifications, the loop ends at index 2 and Deploy returns false. A count
                // of zero or less never extracts and also returns false.
                while (!bVerificationSuccess && index < retryCount)
                {
                    index++; //= initial run starts at 1, keeping math clear and obvious

                    if (index > 1) //= only log retry attempts
                        LogManager.WriteInfo("Extraction of zip incomplete, retrying...");

                    _compressionManager.DecompressAllFiles(sourceZipFileNameAndPath, DestinationPath);

                    bVerificationSuccess = _compressionManager.VerifyDecompression(sourceZipFileNameAndPath, DestinationPath, out var missingFiles,
                                                            out var missingFolders);

                    if (bVerificationSuccess == false || missingFiles.Count > 0 || missingFolders.Count > 0)
                    {
                        LogManager.WriteError("Error extracting files!");
                        if (missingFiles.Count > 0)
                        {
                            LogManager.WriteError("Missing files:");
                            foreach (var file in missingFiles)
                                LogManager.WriteError("   " + file);
                        }
                        if (missingFolders.Count > 0)
                        {
                            LogManager.WriteError("Missing folders:");
                            foreach (var folder in missingFolders)
                                LogManager.WriteError("   " + folder);
                        }
                    }
                    else LogManager.WriteInfo("verified successful extraction");
                }

                // On failure the version file, zone blanking and PostDeployWork are all skipped,
                // so the next call tries the whole deploy again.
                if (!bVerificationSuccess)
                    return false;

                LogManager.WriteDebug("FileManager WriteAllText destinationVersionFileNameAndPath Running...");

                FileManager.WriteAllText(destinationVersionFileNameAndPath, appVersion);

                // Zone marks are cleared only after the version file is written.
                BlankOutZoneIdentifiers(DestinationPath);

                PostDeployWork();
            }

            return !halt;
        }

        /// <summary>
        /// When the folder is absent, this only sets DestinationPath and skips both reverse hooks.
        /// Purge and delete are retried with 10, 500 and false, and whether the folder is gone
        /// afterwards is not checked.
        /// </summary>
        [Log]
        protected virtual void ReverseDeploy(string name, string subFolderName)
        {
            DestinationPath = Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName);

            LogManager.WriteDebug("destinationPath: " + DestinationPath);

            if (DirectoryManager.Exists(DestinationPath))
            {
                PreReverseDeployWork();

                System.Threading.Thread.Sleep(1000);

                LogManager.WriteDebug("DirectoryManager.Purge destinationPath...");

                Retry.Action(LogManager, 10, 500, false, () => DirectoryManager.Purge(DestinationPath));
                
                LogManager.WriteDebug("DirectoryManager Delete destinationPath Running...");

                Retry.Action(LogManager, 10, 500, false, () => DirectoryManager.Delete(DestinationPath, true));

                PostReverseDeployWork();
            }
        }

        /// <summary>
        /// Same eight accepted versions as ServiceDeploymentManager; any other value halts Deploy.
        /// </summary>
        internal virtual bool IsValidForOsVersion(OsVersion osVersion)
        {
            return osVersion == OsVersion.Win7 ||
                   osVersion == OsVersion.Win2008R2 ||
                   osVersion == OsVersion.Win8 ||
                   osVersion == OsVersion.Win2012 ||
                   osVersion == OsVersion.Win8p1 ||
                   osVersion == OsVersion.Win2012R2 ||
                   osVersion == OsVersion.Win10 ||
                   osVersion == OsVersion.Win2016;
        }

        [Log(EntryOnly = true)]
        internal virtual void BlankOutZoneIdentifiers(string destinationElevationPath)
        {
            var files = DirectoryManager.GetFiles(destinationElevationPath);
            foreach (var file in files)
            {
                if (_win32FileManager.Exists(file + ZoneIdentifier))
                {
                    _win32FileManager.CreateEmpty(file + ZoneIdentifier);
                }
            }
        }

        /// <summary>
        /// Empty hooks: PreDeployWork runs on every non-halted deploy, PostDeployWork only after
        /// verified extraction, and the reverse pair only when the folder exists.
        /// </summary>
        protected virtual void PreDeployWork()
        {
        }

        protected virtual void PostDeployWork()
        {
        }

        protected virtual void PreReverseDeployWork()
        {
        }

        protected virtual void PostReverseDeployWork()
        {
        }
    }
}
