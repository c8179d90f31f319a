/*
 * Base class for deployments that unpack a zip archive from the configured source folder into a
 * named subfolder of the configured destination, and that later remove that subfolder. Deploy runs
 * only when the install flag reaches Deploy, the OS is in the accepted list and no version file
 * exists yet. It then purges the folder, extracts and verifies up to the configured retry count,
 * writes the version file and empties the Zone.Identifier streams. Subclasses hook in through the
 * four Pre/Post methods, which do nothing here. Deploy and ReverseDeploy store their paths in
 * fields, so the hooks read the paths of the current call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Startup.Base {
    internal abstract class ZipDeploymentManager {
        /// <summary>
        /// Appending this suffix to a file path addresses the NTFS alternate data stream that
        /// Windows uses to record a file's download zone.
        /// </summary>
        internal const string ZoneIdentifier = ":Zone.Identifier";
        protected readonly IComputerInfo ComputerInfo;
        protected readonly IConfigurationManager ConfigurationManager;
        private readonly ICompressionManager _compressionManager;
        protected readonly IDirectoryManager DirectoryManager;
        protected readonly IFileManager FileManager;
        private readonly IWin32FileManager _win32FileManager;
        protected readonly ILogManager LogManager;
        /// <summary>
        /// Deploy sets both path fields and ReverseDeploy sets only DestinationPath; the hook
        /// methods called during a run read them from here.
        /// </summary>
        protected string DestinationPath;
        protected string SourcePath;

        protected ZipDeploymentManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, IDirectoryManager directoryManager,
                                       IConfigurationManager configurationManager, ILogManager logManager, ICompressionManager compressionManager) {
            ComputerInfo = computerInfo;
            FileManager = fileManager;
            _win32FileManager = win32FileManager;
            DirectoryManager = directoryManager;
            ConfigurationManager = configurationManager;
            LogManager = logManager;
            _compressionManager = compressionManager;
        }

        [Log]
        protected virtual bool Deploy(string name, string appVersion, string appVersionFileName, string subFolderName, string zipFileName,
                                      InstallFlag installFlag) {
            // A flag below Deploy returns false before any path is computed or logged.
            if (!installFlag.AtLeast(InstallFlag.Deploy)) {
                LogManager.WriteDebug("skipping deploy, installFlag: " + installFlag);
                return false;
            }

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

            // Both skip checks run before acting, so a wrong OS and an existing version file are
            // each logged when both apply.
            var shouldExit = false;
            
            if (!IsValidForOsVersion(osVersion)) {
                LogManager.WriteDebug(name + " exiting, os is not valid");
                shouldExit = true;
            }

            // Only the existence of the version file is tested, not its contents, so a file
            // holding any version skips the deployment.
            if (FileManager.Exists(destinationVersionFileNameAndPath)) {
                LogManager.WriteDebug(name + " exiting, file destinationVersionFileNameAndPath exists.");
                shouldExit = true;
            }

            // A missing archive throws only when the OS check and version file did not already
            // say to skip.
            if (!shouldExit && !FileManager.Exists(sourceZipFileNameAndPath)) {
                LogManager.WriteDebug(name + " exiting, sourceZipFileNameAndPath does not exist.");
                throw new FileNotFoundException("elevation.zip missing");
            }

            if (!shouldExit) {
                PreDeployWork();

                if (!DirectoryManager.Exists(DestinationPath)) {
                    LogManager.WriteDebug("CreateDirectory destinationPath Running...");
                    DirectoryManager.CreateDirectory(DestinationPath);
                }

                LogManager.WriteDebug("DirectoryManager TryDeleteFiles DeleteSubFolders Running...");
                // The folder is purged even when it already existed, so extraction always starts
                // from an empty destination.
                DirectoryManager.Purge(DestinationPath);

                // For example, a count of 3 allows up to three extract-and-verify passes; the loop
                // stops after the first pass that verifies.
                var retryCount = ConfigurationManager.DecompressZipRetryCount;
                var verificationSucceeded = false;
                var numTries = 0;
                // A retry count of zero or less skips extraction entirely, and the call then
                // reports failure.
                while (!verificationSucceeded && numTries < retryCount) {
                    numTries++;

                    if (numTries > 1) {
                        LogManager.WriteInfo("Extraction of zip incomplete, retrying...");
                    }

                    _compressionManager.DecompressAllFiles(sourceZipFileNameAndPath, DestinationPath);

                    List<string> missingFiles;
                    List<string> missingFolders;
                    // After the last failed try the loop simply ends; the failure is logged and
                    // the method returns false.
                    verificationSucceeded = _compressionManager.VerifyDecompression(sourceZipFileNameAndPath, DestinationPath, out missingFiles, out missingFolders);

                    // A true verification that still lists missing items is logged as an error,
                    // but verificationSucceeded stays true, so the loop ends and the deploy
                    // continues.
                    if (!verificationSucceeded || missingFiles.Count > 0 || missingFolders.Count > 0) {
                        LogManager.WriteError("Error extracting files!");
                        if (missingFiles.Count > 0) {
                            LogManager.WriteError("Missing files:");
                            foreach (var missingFile in missingFiles) {
                                LogManager.WriteError("   " + missingFile);
                            }
                        }
                        if (missingFolders.Count > 0) {
                            LogManager.WriteError("Missing folders:");
                            foreach (var missingFolder in missingFolders) {
                                LogManager.WriteError("   " + missingFolder);
                            }
                        }
                    }
                    else {
                        LogManager.WriteInfo("verified successful extraction");
                    }
                }

                if (!verificationSucceeded) {
                    LogManager.WriteError(name + " extraction could not be verified.");
                    return false;
                }

                LogManager.WriteDebug("FileManager WriteAllText destinationVersionFileNameAndPath Running...");
                // The version file is written only after a verified extraction, so a failed run
                // leaves no marker and the next Deploy tries again.
                FileManager.WriteAllText(destinationVersionFileNameAndPath, appVersion);

                // Zone streams are handled after extraction so that the newly written files are
                // covered.
                BlankOutZoneIdentifiers(DestinationPath);

                PostDeployWork();
            }

            // This returns true only when extraction ran and verified; every skip path returns
            // false.
            return !shouldExit;
        }

        [Log]
        protected virtual void ReverseDeploy(string name, string subFolderName) {
            // Reverse deployment checks neither the install flag nor the OS; it acts whenever the
            // subfolder exists.
            DestinationPath = Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName);
            LogManager.WriteDebug("destinationPath: " + DestinationPath);

            if (DirectoryManager.Exists(DestinationPath)) {
                PreReverseDeployWork();
                System.Threading.Thread.Sleep(1000);

                LogManager.WriteDebug("DirectoryManager.Purge destinationPath...");
                // The folder's contents are purged first, and the folder itself is then deleted
                // recursively; each step is wrapped in Retry.Action.
                Retry.Action(LogManager, 10, 500, false, () => DirectoryManager.Purge(DestinationPath));

                LogManager.WriteDebug("DirectoryManager Delete destinationPath Running...");
                Retry.Action(LogManager, 10, 500, false, () => DirectoryManager.Delete(DestinationPath, true));

                PostReverseDeployWork();
            }
        }

        /// <summary>
        /// Any OS value outside this list, whether older or newer, makes Deploy skip with false.
        /// </summary>
        internal virtual bool IsValidForOsVersion(OsVersion osVersion) {
            return osVersion == OsVersion.Win7 ||
                   osVersion == OsVersion.Win2008R2 ||
                   osVersion == OsVersion.Win8 ||
                   osVersion == OsVersion.Win2012 ||
                   osVersion == OsVersion.Win8p1 ||
                   osVersion == OsVersion.Win2012R2 ||
                   osVersion == OsVersion.Win10 ||
                   osVersion == OsVersion.Win2016 ||
                   osVersion == OsVersion.Win2019;
        }

        [LogAttribute(EntryOnly = true)]
        internal virtual void BlankOutZoneIdentifiers(string destinationElevationPath) {
            var sourceElevationFiles = DirectoryManager.GetFiles(destinationElevationPath);

            foreach (var elevationFile in sourceElevationFiles) {
                if (_win32FileManager.Exists(elevationFile + ZoneIdentifier)) {
                    _win32FileManager.CreateEmpty(elevationFile + ZoneIdentifier);
                }
            }
        }

        /// <summary>
        /// PreDeployWork runs after every skip check but before the folder is created or purged;
        /// PostDeployWork runs after the version file is written and the zone streams are blanked.
        /// The reverse hooks run only when the subfolder exists.
        /// </summary>
        protected virtual void PreDeployWork() { }

        protected virtual void PostDeployWork() { }

        protected virtual void PreReverseDeployWork() { }

        protected virtual void PostReverseDeployWork() { }
    }
}
