/*
 * Deploys a Windows service from a zip archive. Deploy first checks the install flag, the OS
 * version and a version marker file. When a deploy is due, it runs ReverseDeploy to stop and
 * uninstall any existing service and remove its folder. It then extracts the zip with verified
 * retries, writes the version file, clears zone marks, and installs and starts the service as
 * serviceInstallFlag allows. The destination folder is kept in _destinationPath, which Deploy and
 * ReverseDeploy both set and subclasses can read, and the empty Pre, Extra and Post hooks and
 * UpdateServiceXml run at fixed points in that sequence.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Startup.Base
{
    internal abstract class ServiceDeploymentManager
    {
        /// <summary>
        /// Suffix naming the NTFS alternate data stream in which Windows records the zone a file
        /// came from; appending it to a file path addresses that stream.
        /// </summary>
        internal const string ZoneIdentifier = ":Zone.Identifier";
        private readonly IFileUnlocker _fileUnlocker;
        private readonly IWin32FileManager _win32FileManager;

        protected readonly ICompressionManager CompressionManager;
        protected readonly IComputerInfo ComputerInfo;
        protected readonly IConfigurationManager ConfigurationManager;
        protected readonly IDirectoryManager DirectoryManager;
        protected readonly IFileManager FileManager;
        protected readonly ILogManager LogManager;
        protected readonly IServiceManager ServiceManager;

        /// <summary>
        /// Built from the configured destination root plus the subfolder by both Deploy and
        /// ReverseDeploy, so for the same subFolderName both produce the same path and hooks can
        /// read it once either has run.
        /// </summary>
        protected string _destinationPath;
        /// <summary>
        /// Result of Deploy's skip checks and its return value; it stays true after a failed
        /// extraction, so a true result means a deploy was attempted, not that it verified.
        /// </summary>
        protected bool _performDeploy;

        /// <summary>
        /// Stores every dependency as given with no null checks, so a null argument only surfaces
        /// when that member is first used.
        /// </summary>
        protected ServiceDeploymentManager(IComputerInfo computerInfo, IFileManager fileManager,
                                           IWin32FileManager win32FileManager, IDirectoryManager directoryManager,
                                           IConfigurationManager configurationManager, ILogManager logManager,
                                           IServiceManager serviceManager, ICompressionManager compressionManager,
                                           IFileUnlocker fileUnlocker)
        {
            ComputerInfo = computerInfo;
            FileManager = fileManager;
            _win32FileManager = win32FileManager;
            DirectoryManager = directoryManager;
            ConfigurationManager = configurationManager;
            LogManager = logManager;
            ServiceManager = serviceManager;
            CompressionManager = compressionManager;
            _fileUnlocker = fileUnlocker;
        }

        /// <summary>
        /// Returns false when the install flag, OS check or an existing version file skips the
        /// deploy, and true when a deploy ran; a missing source zip throws instead. For example,
        /// installFlag at Deploy with serviceInstallFlag below Install extracts the files but
        /// neither installs nor starts the service.
        /// </summary>
        [Log]
        protected virtual bool Deploy(string name, string appVersion, string appVersionFileName, string subFolderName,
                                      string zipFileName, ServiceBootFlag serviceBootFlag, string serviceName,
                                      string serviceDisplayName, string serviceDescription, string serviceExeFileName,
                                      string xmlFileName, string serviceLogSubFolder, InstallFlag installFlag,
                                      InstallFlag serviceInstallFlag)
        {
            // installFlag gates the files, serviceInstallFlag the service's install and start.

            if (!installFlag.AtLeast(InstallFlag.Deploy))
            {
                LogManager.WriteDebug("skipping deploy, installFlag: " + installFlag);
                // Returns before any path is computed, so _destinationPath keeps whatever an
                // earlier call left in it.
                return false;
            }

            var osVersion = ComputerInfo.OsVersion;

            var sourcePath = ConfigurationManager.SourcePathCalculated;

            // IsUpToDate and ReverseDeploy rebuild this same root-plus-subfolder path on their
            // own, so all three must stay in step.
            _destinationPath = Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName);

            var sourceZipFileNameAndPath = Path.Combine(sourcePath, zipFileName);
            var destinationVersionFileNameAndPath = Path.Combine(_destinationPath, appVersionFileName);
            // An empty xmlFileName gives an empty path here and later suppresses the
            // UpdateServiceXml call.
            var destinationServiceXmlFileNameAndPath = String.IsNullOrEmpty(xmlFileName)
                                                           ? ""
                                                           : Path.Combine(_destinationPath, xmlFileName);
            var destinationServiceExeFileNameAndPath = Path.Combine(_destinationPath, serviceExeFileName);
            // The service log folder sits under the Windows directory, not under the destination,
            // and only UpdateServiceXml receives it.
            var windowsServiceLogPath = Path.Combine(ComputerInfo.EnvironmentWinDir, serviceLogSubFolder);

            LogManager.WriteDebug("osVersion: " + osVersion);
            LogManager.WriteDebug("appVersion: " + appVersion);
            LogManager.WriteDebug("sourcePath: " + sourcePath);
            LogManager.WriteDebug("sourceZipFileNameAndPath: " + sourceZipFileNameAndPath);
            LogManager.WriteDebug("destinationPath: " + _destinationPath);
            LogManager.WriteDebug("destinationVersionFileNameAndPath: " + destinationVersionFileNameAndPath);
            LogManager.WriteDebug("destinationServiceXmlFileNameAndPath: " + destinationServiceXmlFileNameAndPath);
            LogManager.WriteDebug("destinationServiceExeFileNameAndPath: " + destinationServiceExeFileNameAndPath);
            LogManager.WriteDebug("windowsServiceLogPath: " + windowsServiceLogPath);

            // Starts true; the two checks below can only clear it, and both run even after the
            // first fails, so every skip reason gets logged.
            _performDeploy = true;

            if (!IsValidForOsVersion(osVersion))
            {
                LogManager.WriteDebug(name + " exiting, os is not valid");

                _performDeploy = false;
            }

            // Only the version file's presence counts as up to date; its contents are never
            // compared with appVersion, so a new version deploys only once that file is gone.
            if (IsUpToDate(appVersionFileName, subFolderName))
            {
                LogManager.WriteDebug(name + " exiting, file destinationVersionFileNameAndPath exists.");

                _performDeploy = false;
            }

            // The zip is required only when a deploy is due, so an up-to-date or unsupported
            // machine never needs the source path to hold it.
            if (_performDeploy && !FileManager.Exists(sourceZipFileNameAndPath))
            {
                LogManager.WriteDebug(name + " exiting, sourceZipFileNameAndPath does not exist.");

                throw new FileNotFoundException("elevation.zip missing");
            }


            if (_performDeploy)
            {
                // Tears down any old service and folder before new files arrive, so the previous
                // exe is stopped, uninstalled and removed before extraction.
                ReverseDeploy(name, subFolderName, serviceName, serviceExeFileName);

                // Needed because ReverseDeploy normally deletes this folder.
                if (!DirectoryManager.Exists(_destinationPath))
                {
                    LogManager.WriteDebug("DirectoryManager.CreateDirectory destinationPath...");

                    DirectoryManager.CreateDirectory(_destinationPath);
                }

                // Runs after the folder exists and before any extraction.
                PreDeployWork();

                // Each pass re-extracts the whole zip and re-verifies it. With a count of 3 and a
                // first pass that fails, the second pass logs one retry message and, if it
                // verifies, ends the loop with index 2. A count of zero or less never extracts and
                // leaves verification false.
                var retryCount = ConfigurationManager.DecompressZipRetryCount;
                var bVerificationSuccess = false;
                var index = 0;

                while (!bVerificationSuccess && index < retryCount)
                {
                    index++; //= initial run starts at 1, keeping math clear and obvious

                    if (index > 1) //= only log retry attempts
                        LogManager.WriteInfo("Extraction of zip incomplete, retrying...");


                    DeployDecompressAllFiles(sourceZipFileNameAndPath, _destinationPath);

                    // Only the returned flag ends the loop; the missing file and folder lists only
                    // feed the error log below.
                    bVerificationSuccess = CompressionManager.VerifyDecompression(sourceZipFileNameAndPath, _destinationPath, out var missingFiles,
                                                           out var missingFolders);

                    if (bVerificationSuccess == false || missingFiles.Count > 0 || missingFolders.Count > 0)
                    {
                        LogManager.WriteError("Error extracting files!");
                        if (missingFiles.Count > 0)
                        {
                            LogManager.WriteError("Missing files:");
                            missingFiles.ForEach(x => LogManager.WriteError("   " + x));
                        }
                        if (missingFolders.Count > 0)
                        {
                            LogManager.WriteError("Missing folders:");
                            missingFolders.ForEach(x => LogManager.WriteError("   " + x));
                        }
                    }
                    else LogManager.WriteInfo("verified successful extraction");
                }

                // The version file is the marker IsUpToDate looks for, so it is written only after
                // verified extraction; without it the next Deploy removes and redeploys
                // everything.
                if (bVerificationSuccess)
                {
                    LogManager.WriteDebug("verified extraction, writing version file");
                    LogManager.WriteDebug("FileManager.WriteAllText destinationVersionFileNameAndPath...");
                    FileManager.WriteAllText(destinationVersionFileNameAndPath, appVersion);
                }
                else LogManager.WriteError("verification of extraction FAILED, WILL NOT write version file");

                // Runs whether or not verification succeeded, after the version file step and
                // before zone marks are cleared.
                ExtraDeployWork();

                // Clears zone marks on the extracted files before the service exe is registered
                // and started.
                BlankOutZoneIdentifiers(_destinationPath);

                if (!String.IsNullOrEmpty(xmlFileName))
                {
                    UpdateServiceXml(destinationServiceXmlFileNameAndPath, windowsServiceLogPath, _destinationPath);
                }

                // Install and Start are checked separately against serviceInstallFlag, so a flag
                // that reaches Install but not Start registers the service without starting it.
                if (serviceInstallFlag.AtLeast(InstallFlag.Install))
                {
                    ServiceManager.Install(serviceName, serviceDisplayName, serviceDescription, serviceBootFlag,
                        destinationServiceExeFileNameAndPath, null, null);
                }
                else
                {
                    LogManager.WriteDebug("skipping install, serviceInstallFlag: " + serviceInstallFlag);
                }

                if (serviceInstallFlag.AtLeast(InstallFlag.Start))
                {
                    ServiceManager.Start(serviceName, ConfigurationManager.ServiceTimeoutInMs);
                }
                else
                {
                    LogManager.WriteDebug("skipping start, serviceInstallFlag: " + serviceInstallFlag);
                }


                PostDeployWork();
            }
            else
            {
                // On the skip path PreDeployWork still runs, with _destinationPath already set,
                // but none of the other hooks do.
                PreDeployWork();
            }

            return _performDeploy;
        }

        /// <summary>
        /// Rebuilds the version file path the way Deploy does and reports only whether that file
        /// exists; it sets no state, so it can be called before Deploy.
        /// </summary>
        protected bool IsUpToDate(string appVersionFileName, string subFolderName)
        {
            var destinationVersionFileNameAndPath =
                Path.Combine(
                    Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName),
                    appVersionFileName);

            return FileManager.Exists(destinationVersionFileNameAndPath);
        }

        /// <summary>
        /// Virtual so subclasses can change how files are unpacked; Deploy still verifies the
        /// result through CompressionManager whatever the override does.
        /// </summary>
        protected virtual void DeployDecompressAllFiles(string sourceZipFileNameAndPath, string destinationPath)
        {
            CompressionManager.DecompressAllFiles(sourceZipFileNameAndPath, destinationPath);
        }


        /// <summary>
        /// Empty hooks: Deploy calls PreDeployWork before extraction and on the skip path,
        /// ExtraDeployWork after the version file step, and PostDeployWork after service start;
        /// ReverseDeploy calls the reverse pair around its teardown.
        /// </summary>
        protected virtual void PreDeployWork()
        {
        }

        protected virtual void ExtraDeployWork()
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

        /// <summary>
        /// Tears down a previous deployment: stops and uninstalls the service if it is registered,
        /// deletes its exe, then removes the folder in up to three escalating rounds. The outcome
        /// of the final purge and delete is not checked, so the folder may still exist afterwards.
        /// </summary>
        [Log]
        protected virtual void ReverseDeploy(string name, string subFolderName, string serviceName, string serviceExeFileName)
        {
            _destinationPath = Path.Combine(ConfigurationManager.DestinationPathCalculated, subFolderName);

            var destinationServiceExeFileNameAndPath = Path.Combine(_destinationPath, serviceExeFileName);

            LogManager.WriteDebug("destinationPath: " + _destinationPath);
            LogManager.WriteDebug("destinationServiceExeFileNameAndPath: " + destinationServiceExeFileNameAndPath);

            PreReverseDeployWork();

            // Fixed one-second pauses come before and after the service calls, adding two seconds
            // to every teardown.
            Thread.Sleep(1000);

            if (ServiceManager.IsInstalled(serviceName))
            {
                LogManager.WriteDebug("ServiceManager.Stop serviceName...");

                // Stop and uninstall run only for a registered service, each wrapped in
                // Retry.Action with 10, 1000 and true, where the folder calls below pass 10, 100
                // and false.
                Retry.Action(LogManager, 10, 1000, true, () => ServiceManager.Stop(serviceName,
                                                                                   ConfigurationManager.
                                                                                       ServiceTimeoutInMs));

                LogManager.WriteDebug("ServiceManager.Uninstall serviceName...");
                Retry.Action(LogManager, 10, 1000, true, () => ServiceManager.Uninstall(serviceName,
                                                                                        ConfigurationManager.ServiceTimeoutInMs,
                                                                                        true));
            }

            Thread.Sleep(1000);

            if (FileManager.Exists(destinationServiceExeFileNameAndPath))
            {
                LogManager.WriteDebug("FileManager.TryDelete serviceExeFileName...");
                
                // The exe is deleted on its own before the folder purge; the result is not
                // checked, and the folder removal below deals with whatever remains.
                FileManager.TryDelete(destinationServiceExeFileNameAndPath, 100, 10);
            }

            if (DirectoryManager.Exists(_destinationPath))
            {
                LogManager.WriteDebug("DirectoryManager.Purge destinationPath...");
                
                // First round of purge then recursive delete; the same pair repeats up to twice
                // more below if the folder is still there.
                Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Purge(_destinationPath));
                
                LogManager.WriteDebug("DirectoryManager.Delete destinationPath Running...");

                Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Delete(_destinationPath, true));

                // if folder still exists after purge and delete,
                // try to find out what process is still locking files...
                if (DirectoryManager.Exists(_destinationPath))
                {
                    // Diagnostic only: it lists each remaining file with the processes holding it,
                    // and any error is logged and swallowed so teardown continues.
                    try
                    {
                        LogManager.WriteWarning("_destination path still exists, determining who is still locking files...");
                        
                        foreach (var file in Directory.GetFiles(_destinationPath, "*", SearchOption.AllDirectories).ToList())
                        {
                            foreach (var proc in _fileUnlocker.WhoIsLocking(new[] {file}))
                            {
                                LogManager.WriteDebug("   " + file + " is locked by process " + proc.ProcessName);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.WriteWarning(e, "an error occured trying to log who is locking files");
                    }

                    // before attemting to kill processes - I feel it would be better to try deleting a couple more times
                    // there have been occasions where process was released, but folder was still there
                    // and a later attempt to delete seemed to work.  whether that was due to pauses in logic,
                    // or some other factor, I do not know...
                    LogManager.WriteWarning("_destination path still (still!) exists, will try to delete once more...");

                    // Fixed five-second wait before the second round of purge and delete.
                    Thread.Sleep(5000); // =5s pause...?

                    LogManager.WriteDebug("DirectoryManager.Purge destinationPath (again)...");

                    Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Purge(_destinationPath));

                    LogManager.WriteDebug("DirectoryManager.Delete destinationPath Running  (again)...");

                    Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Delete(_destinationPath, true));

                    if (DirectoryManager.Exists(_destinationPath))
                    {
                        LogManager.WriteWarning("_destination path continues to exist, will attempt to kill processes locking files...");

                        // Third round: every remaining file is passed to UnlockFiles with the log
                        // and true; a failure is logged and does not stop the last purge and
                        // delete.
                        try
                        {
                            var files = Directory.GetFiles(_destinationPath, "*", SearchOption.AllDirectories).ToList();

                            LogManager.WriteDebug("attempting to unlock files...");

                            _fileUnlocker.UnlockFiles(files, LogManager, true);
                        }
                        catch (Exception e)
                        {
                            LogManager.WriteWarning(e, "an error occured trying to unlock files");
                        }

                        LogManager.WriteDebug("DirectoryManager.Purge destinationPath (last try)...");

                        Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Purge(_destinationPath));

                        LogManager.WriteDebug("DirectoryManager.Delete destinationPath Running  (last try)...");

                        Retry.Action(LogManager, 10, 100, false, () => DirectoryManager.Delete(_destinationPath, true));
                    }
                }
            }

            // Runs whether or not the folder was removed, and also when neither the service nor
            // the folder existed.
            PostReverseDeployWork();
        }

        /// <summary>
        /// Accepts exactly eight OsVersion values; any other value makes Deploy skip the deploy and
        /// return false.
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

        /// <summary>
        /// For each file DirectoryManager.GetFiles returns that carries a Zone.Identifier stream,
        /// overwrites that stream with an empty one, dropping the recorded zone; files without the
        /// stream are left untouched.
        /// </summary>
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
        /// Empty by default; Deploy calls it after extraction with the XML path, the Windows log
        /// folder and the destination folder, and only when an XML file name was given.
        /// </summary>
        internal virtual void UpdateServiceXml(string xmlFileNameAndPath, string newLogPath, string newDataPath)
        {
        }
    }
}
