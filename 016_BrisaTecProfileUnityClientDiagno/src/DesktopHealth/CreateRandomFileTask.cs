/*
 * Runs desktop-health speed checks and reports each one as task items. The checks are WinSAT disk
 * runs on fixed drives, a write/read timing in the user profile folder when a disk mode is set, a
 * write/read timing and a file listing for the portability paths read from INI files, and WinSAT
 * CPU compression and encryption runs. ExecuteCheck hands five delegates to the base builders, and
 * each delegate fills the TaskResult it receives. A timing goes from ReadWriteRandomFile to
 * WriteFile and then ReadFile, which share one fixed local temp file and read back the target that
 * WriteFile left. WinSAT runs are skipped when the Remote Desktop Services role is installed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.DesktopHealthSettings;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Diagnostic.Winsat;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DesktopHealth
{
    /// <summary>
    /// Registered under the DesktopHealth category through the base constructor. Items report
    /// Passed false only from ReadWriteRandomFile (missing name, missing directory or exception)
    /// and from WinsatDiskDrive (empty drive letter).
    /// </summary>
    public class CreateRandomFileTask : Task, ITask
    {
        private readonly ICommandLineManager _cmdManager;
        private readonly IConfigureComputer _configureComputer;
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly IRegistryManager _regManager;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;
        private readonly IFilesystemSearch _filesystemSearch;
        private readonly IWinsatRunner _winsatRunner;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly ICloudFileSystemReadWrite _puncFileSystem;
        private readonly ICloudFileSystem _cloudFileSystem;
        private readonly IClientSettingsManager _clientSettingsManager;
        /// <summary>
        /// Read for the Remote Desktop Services role flag, which gates every WinSAT run.
        /// </summary>
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;

        /// <summary>
        /// Only stores the injected services. The safeFilesystemSearch argument becomes
        /// _filesystemSearch, which is used to find INI files and to list portability-path files.
        /// </summary>
        public CreateRandomFileTask(
            IRegistryManager regManager,
            IRegistryConfigurationManager registryConfigurationManager,
            ICommandLineManager cmdManager,
            IConfigureComputer configureComputer,
            IDiagnosticManager diagnosticManager,
            IFilesystemSearch safeFilesystemSearch,
            IWinsatRunner winsatRunner,
            IVhdExeCommand vhdExeCommand,
            ICloudFileSystemReadWrite puncFileSystem,
            ICloudFileSystem cloudFileSystem,
            IClientSettingsManager clientSettingsManager,
            IComputerInfo computerInfo,
            ILogManager logManager) : base(Category.DesktopHealth)
        {
            _regManager = regManager;
            _registryConfigurationManager = registryConfigurationManager;
            _cmdManager = cmdManager;
            _configureComputer = configureComputer;
            _diagnosticManager = diagnosticManager;
            _filesystemSearch = safeFilesystemSearch;
            _vhdExeCommand = vhdExeCommand;
            _winsatRunner = winsatRunner;
            _puncFileSystem = puncFileSystem;
            _cloudFileSystem = cloudFileSystem;
            _clientSettingsManager = clientSettingsManager;
            _computerInfo = computerInfo;
            _logManager = logManager;
        }

        #region ITask Impl

        /// <summary>
        /// Builds one group named after the runtime type from five result builders. Each builder
        /// pairs a display name and description with the method that fills its TaskResult, so
        /// adding a check means adding another lambda here.
        /// </summary>
        public TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name,
                () => TaskResultBuilder("WinSAT Fixed Drives", "WinSAT Fixed Drives", WinSATFixedDrives),
                () => TaskResultBuilder("ProfileDisk Path Read Write", "Does a speed test if Diskmode is enabled",
                    WinsatUserProfile),
                () => TaskResultBuilder("Portability Path Read Write", "Gets the protability path if all ini files and writes a test file to them.",
                    PortabilityPathReadWrite),
                () => TaskResultBuilder("Portability Path File List", "List all portability path files and there size.",
                    PortabilityPathFileList),
                () => TaskResultBuilder("CPU Performance", "CPU Performance",
                    CpuPerformance));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Marks the result passed up front. On a machine without the Remote Desktop Services role,
        /// it then adds one WinSAT item per fixed drive, numbered from 1 in DriveInfo.GetDrives
        /// order.
        /// </summary>
        private void WinSATFixedDrives(TaskResult taskResult)
        {
            var rdsh = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            taskResult.Passed = true;

            if (!rdsh)
            {
                // Only DriveType.Fixed drives are tested; removable, network, CD-ROM and RAM
                // drives are left out.
                var dsis = (from x in DriveInfo.GetDrives()
                    where x.DriveType == DriveType.Fixed
                    select x).ToList();


                var taskItems = new List<TaskItem>();
                var i = 1;
                if (dsis != null)
                {
                    foreach (var fi in dsis)
                    {
                        // Turns a root such as "C:\" into "c", the bare lowercase letter
                        // WinsatDiskDrive takes. Null is passed as the optional path, so the item
                        // shows "c:".
                        var driveLetterWithoutColon = fi.Name.Replace(@":\", "").ToLower();
                        taskItems.Add(WinsatDiskDrive($"Winsat drive {i}", driveLetterWithoutColon, null));
                        i++;
                    }

                    taskResult.Results.AddRange(taskItems);
                }
                else
                {
                    taskResult.Results.Add(new TaskItem {Name = "Winsat Drive", Passed = true,Value = "No Winsat fixed drives found"});
                }
            }
            else
            {
                taskResult.Results.Add(new TaskItem {Name = "Winsat drive", Passed = true, Value = "Winsat Was Not Ran. RDSH is Enabled."});
            }
        }

        /// <summary>
        /// Times writing and reading a 100 MB file in the user profile folder. It runs only when
        /// client settings load and report a disk mode that is neither empty nor
        /// FlexDisk_NO_CSmonitor; both skip cases still add a passed item stating the reason.
        /// </summary>
        private void WinsatUserProfile(TaskResult taskResult)
        {
            // Fixed here rather than read from CreateRandomFileTaskSettings, which sizes the
            // portability-path tests instead.
            const int fileSizeInMb = 100;

            var clientSettingsManager =
                DomainHealth.Common.GetClientSettings(_clientSettingsManager, _regManager, _logManager);
            if (clientSettingsManager == null)
            {
                taskResult.Results.Add(new TaskItem {Name = "ProfileDisk Speed Test", Passed = true,Value = "ClientSettings is null"});
                return;
            }

            if (string.IsNullOrEmpty(clientSettingsManager.DiskMode) ||
                clientSettingsManager.DiskMode == "FlexDisk_NO_CSmonitor")
            {
                taskResult.Results.Add(new TaskItem
                {
                    Name = "ProfileDisk Speed Test", Passed = true,
                    Value = "ClientSettings DiskMode must be set for ProfileDisk Speed Test to Run"
                });
                return;
            }


            var taskItems = new List<TaskItem>();

            // The Local category makes WriteFile and ReadFile time a File.Copy between this path
            // and the shared temp file, instead of byte-array writes and reads.
            var filePath = Path.Combine(Environment.ExpandEnvironmentVariables("%USERPROFILE%"), "brisatecRandom.txt");
            //Storage Pool fails with file creation of too big of a size so hardcoding this to 100 now
            taskItems.Add(ReadWriteRandomFile($"ProfileDisk Speed Test: {filePath}", fileSizeInMb, filePath,
                FileSystemCategory.Local));

            taskResult.Results.AddRange(taskItems);

            // ReadWriteRandomFile already removes the file in its finally block. File.Delete
            // raises no error for a file that is already gone, so this call does not fail after
            // that.
            File.Delete(filePath);
        }

        private static void SetLogicalDiskLabel(string label, string driveLetter)
        {
            using (var managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_LogicalDisk where DeviceID='" + driveLetter + @":'"))
            {
                var managementObject = managementObjectSearcher.Get().Cast<ManagementObject>().First();
                managementObject.SetPropertyValue("VolumeName", label);
                managementObject.Put();
            }
        }

        /// <summary>
        /// Runs one write/read timing per distinct portability path, sized by
        /// CreateRandomFileTaskSettings.Settings.FileSizeInMb, and adds one item per path with a
        /// 1-based counter. A null or empty list adds a single passed "no portability paths found"
        /// item instead.
        /// </summary>
        private void RunPortabilitySpeedTests(TaskResult taskResult,
            IEnumerable<string> portabilityPaths)
        {
            var fileSizeInMb = CreateRandomFileTaskSettings.Settings.FileSizeInMb;
            if (portabilityPaths == null || portabilityPaths.Count() == 0)
            {
                taskResult.Results.Add(
                    new TaskItem {Name = "Read/write test for portability path", Passed = true, Value = "no portability paths found"});
                return;
            }

            var taskItems = new List<TaskItem>();

             var distinctPortabilityPaths = portabilityPaths.GroupBy(name => name.TrimStart('\\', '/', ' ').Split('\\', '/')[0])//the issue was a path was Networking\users
                                                .Select(group => group.First())
                                                .ToList();
            var i = 1;
            foreach (var portabilityPath in distinctPortabilityPaths)
            {
                // Cleared on each pass so that AddRange adds only this path's item.
                taskItems.Clear();

                if (portabilityPath.StartsWith("s3://", true, CultureInfo.CurrentCulture))
                {
                    taskItems.Add(ReadWriteRandomFile($"Read/write test for portability path {i}", fileSizeInMb,
                        portabilityPath + "/brisatecRandom.txt", FileSystemCategory.Other));
                    taskResult.Results.AddRange(taskItems);
                }
                else if (portabilityPath.StartsWith("gs://", true,
                    CultureInfo.CurrentCulture))
                {
                    taskItems.Add(ReadWriteRandomFile($"Read/write test for portability path {i}", fileSizeInMb,
                        portabilityPath + "/brisatecRandom.txt", FileSystemCategory.Other));
                    taskResult.Results.AddRange(taskItems);
                }
                else if (portabilityPath.StartsWith("az://", true,
                    CultureInfo.CurrentCulture))
                {
                    taskItems.Add(ReadWriteRandomFile($"Read/write test for portability path {i}", fileSizeInMb,
                        portabilityPath + "/brisatecRandom.txt", FileSystemCategory.Other));
                    taskResult.Results.AddRange(taskItems);
                }
                else
                {
                    // Local, UNC and other paths: Path.Combine inserts the directory separator
                    // only when the path does not already end with one.
                    taskItems.Add(ReadWriteRandomFile($"Read/write test for portability path {i}", fileSizeInMb,
                        Path.Combine(portabilityPath, "brisatecRandom.txt"), FileSystemCategory.Other));
                    taskResult.Results.AddRange(taskItems);
                }

                i += 1;
            }
        }

        /// <summary>
        /// Collects the portability paths from every INI file found, then runs the speed tests over
        /// the combined list. When GetIniFiles returns null, nothing is added to the result.
        /// </summary>
        private void PortabilityPathReadWrite(TaskResult taskResult)
        {
            try
            {
                var portabilityPaths = new List<string>();
                var iniFiles = DomainHealth.Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);
                if (iniFiles != null)
                {
                    // A fixed folder under %TEMP%, also used by PortabilityPathFileList. The INI
                    // copies placed there are not removed by this method.
                    var tempFilePath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"),"tempFileNamesAndPaths");

                    if (!Directory.Exists(tempFilePath))
                    {
                        Directory.CreateDirectory(tempFilePath);
                    }

                    foreach (var iniFile in iniFiles)
                    {
                        var fileName = _cloudFileSystem.Path.GetFileName(iniFile);
                        var localPath = _cloudFileSystem.Path.Combine(tempFilePath, fileName);

                        // The file is downloaded again each time, overwriting any earlier copy of
                        // the same name.
                        _cloudFileSystem.File.Download(iniFile, localPath,true);
                        // Paths from all INI files are gathered into one list before testing, so
                        // duplicates across INI files are dropped by the grouping in
                        // RunPortabilitySpeedTests.
                        portabilityPaths.AddRange(DomainHealth.Common.GetPortabilityPaths(localPath, _regManager, _configureComputer));
                    }

                    RunPortabilitySpeedTests(taskResult, portabilityPaths);
                }
            }
            catch (Exception e)
            {
                // A failure in finding, downloading or parsing INI files is only written to the
                // debug log. Items added before the failure stay in the result.
                _logManager.WriteDebug($@"PortabilityPathReadWrite Broke: {e.Message}");
            }
        }

        /// <summary>
        /// Lists the files under every portability path, INI file by INI file. It does not merge
        /// paths across INI files or apply the first-segment grouping that the read/write test
        /// uses.
        /// </summary>
        private void PortabilityPathFileList(TaskResult taskResult)
        {
            try
            {
               var iniFiles = DomainHealth.Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);
                if (iniFiles != null)
                {
                    var tempFilePath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "tempFileNamesAndPaths");

                    if (!Directory.Exists(tempFilePath))
                    {
                        Directory.CreateDirectory(tempFilePath);
                    }

 
                    foreach (var iniFile in iniFiles)
                    {
                        // Each INI file is downloaded into the same temp folder as in
                        // PortabilityPathReadWrite and parsed right away, before the next
                        // download.
                        _logManager.WriteDebug($@"Getting Filters From Ini File: {iniFile}");
                        var fileName = _cloudFileSystem.Path.GetFileName(iniFile);
                        var localPath = _cloudFileSystem.Path.Combine(tempFilePath, fileName);
                        _cloudFileSystem.File.Download(iniFile, localPath,true);

                        var portabilityPaths = DomainHealth.Common.GetPortabilityPaths(localPath, _regManager, _configureComputer);
                        // An INI with no portability paths adds one item and the loop moves on to
                        // the next INI file.
                        if (portabilityPaths == null || portabilityPaths.Count() == 0)
                        {
                            taskResult.Results.Add(
                                new TaskItem { Name = "List files for portability path", Passed = true, Value = "no portability paths found" });
                            continue;
                        }

                        var i = 1;
                        // i++ runs inside the Select lambda as ToList enumerates it, so items are
                        // numbered 1, 2, 3 in path order, restarting at 1 for each INI file.
                        var taskItems = portabilityPaths.Select(portabilityPath => DomainHealth.Common.ListFiles($"List files for portability path {i++}", portabilityPath, _diagnosticManager, _filesystemSearch, _cloudFileSystem, false, false, true)).ToList();

                        taskResult.Results.AddRange(taskItems);
                    }
                }


            }
            catch (Exception e)
            {
                // Exceptions end the listing for all remaining INI files and are only written to
                // the debug log.
                _logManager.WriteDebug($@"PortabilityPathFileList Broke: {e.Message}");
            }
        }

        /// <summary>
        /// Always adds exactly two items, compression then encryption, because each helper returns
        /// an item on skip, success and failure.
        /// </summary>
        private void CpuPerformance(TaskResult taskResult)
        {
            taskResult.Results.Add(WinsatCpuCompression("CPU compression"));
            taskResult.Results.Add(WinsatCpuEncryption("CPU encryption"));
        }

        /// <summary>
        /// Times a write and then a read of the target file and turns both into one item. WriteFile
        /// gets deleteTestFiles false so the file survives for the read, and ReadFile gets true so
        /// its cleanup removes both the target and the temp file.
        /// </summary>
        private TaskItem ReadWriteRandomFile(string taskItemName, int fileSizeInMb, string fileNameAndPath,
            FileSystemCategory fileSystemCategory)
        {
            _logManager.WriteDebug("         ReadWriteRandomFile " + fileNameAndPath);
            try
            {
                // A path whose file-name part is empty, such as one ending in a separator, yields
                // a failed item before anything is written.
                if (_cloudFileSystem == null || string.IsNullOrEmpty(_cloudFileSystem.Path.GetFileName(fileNameAndPath)))
                {
                    return new TaskItem {Name = taskItemName, Passed = false, Value = @"error: filePath=n/a"};
                }

                // A null directory name is replaced with "" before the existence check.
                var directoryName = _cloudFileSystem.Path.GetDirectoryName(fileNameAndPath) ?? "";
                if (!_cloudFileSystem.Directory.Exists(directoryName))
                {
                    return new TaskItem { Name = taskItemName, Passed = false, Value = @"error: Directory Not Found" };
                }

                WriteFile(fileSizeInMb, fileNameAndPath, fileSystemCategory, false, out var writeTimeInSeconds, out var writeRate,
                    out var directoryNameReturned);

                // The read starts after the write has completed and reads the file that the write
                // left at fileNameAndPath.
                ReadFile(fileSizeInMb, fileNameAndPath, fileSystemCategory, true, out var readTimeInSeconds, out var readRate);

                // Times are in seconds and rates in MB per second; for example, 100 MB written in
                // 4 s gives a Write Rate of 25.
                return new TaskItem
                {
                    Name = taskItemName, Passed = true,
                    Value =
                        $@"Path: {directoryNameReturned}{Environment.NewLine}Write Time (s): {writeTimeInSeconds}{Environment.NewLine}Write Rate (MB/s): {writeRate}{Environment.NewLine}Read Time (s): {readTimeInSeconds}{Environment.NewLine}Read Rate (MB/s): {readRate}"
                };
            }
            catch (Exception e)
            {
                // The exception type, message and stack trace go into Value, and the item is
                // marked failed.
                return new TaskItem
                    {Name = taskItemName, Passed = false, Value = $"error: {e.GetType().Name} {e.Message}\r\n{e.StackTrace}"};
            }
            finally
            {
                // Runs on every return path, including the early failures, to remove any test file
                // left at the target.
                if (!string.IsNullOrEmpty(fileNameAndPath) && _cloudFileSystem.File.Exists(fileNameAndPath))
                {
                    _cloudFileSystem.File.Delete(fileNameAndPath);
                }
            }
        }

        /// <summary>
        /// Measures the write in two stages: generating random data into the local temp file, then
        /// moving that file to the target. It reports the sum of both stages, and rateWrite is
        /// fileSizeInMb divided by that total.
        /// </summary>
        private void WriteFile(int fileSizeInMb, string fileNameAndPath,
            FileSystemCategory fileSystemCategory, bool deleteTestFiles, out double timeToWrite, out double rateWrite,
            out string directoryNameReturned)
        {
            // The same fixed local file that ReadFile uses. Any earlier copy is deleted first, so
            // the write starts from a new file.
            var localPath = @"c:\windows\temp\random.stuff";
            try
            {
                if (_cloudFileSystem.File.Exists(localPath))
                {
                    _cloudFileSystem.File.Delete(localPath);
                }

                var stopWatch = new Stopwatch();
                stopWatch.Start();

                // An 8192-byte buffer, refilled with fresh random bytes on each pass of the loop.
                var data = new byte[8192];
                var rng = new Random();
                _logManager.WriteDebug("            Local Write Random File of size {0}MB ", fileSizeInMb);

                _logManager.WriteDebug(
                    $"            Read File fileNameAndPath fileSystemCategory {fileNameAndPath} {localPath} {fileSystemCategory}");

                using (var fs = _cloudFileSystem.File.CreateWriteFileStream(localPath))
                {
                    // Writes fileSizeInMb * 128 blocks of 8192 bytes; for 100 MB that is 12,800
                    // writes and 104,857,600 bytes.
                    for (var i = 0; i < fileSizeInMb * 128; i++)
                    {
                        // 128 fills 1MB footprint, not 1000**partialMb but 1024**partialMb
                        rng.NextBytes(data);
                        fs.Write(data, 0, data.Length);
                    }
                }

                stopWatch.Stop();

                var localTimeToWrite = stopWatch.Elapsed.TotalSeconds;
                // The local-stage rate; for example, 100 MB in 0.5 s gives 200 MB/s. This value is
                // only logged, not returned.
                var localRateWrite = fileSizeInMb / stopWatch.Elapsed.TotalSeconds;
                _logManager.WriteDebug($"               localTimeToWrite(s)={localTimeToWrite}");
                _logManager.WriteDebug($"               localRateWrite(s)={localRateWrite}");

                _logManager.WriteDebug("            Copy File of size {0}MB from local", fileSizeInMb);
                // Reset zeroes the elapsed time so that the copy stage is measured on its own.
                stopWatch.Reset();

                _logManager.WriteDebug("            Local Write Random File of size {0}MB ", fileSizeInMb);
                _logManager.WriteDebug(
                    $"            Read File fileNameAndPath fileSystemCategory {fileNameAndPath} {localPath} {fileSystemCategory}");

                // A Local target is timed as one File.Copy. For other targets, the temp file is
                // first read into memory outside the timed span, and only the WriteAllBytes call
                // is timed.
                if (fileSystemCategory == FileSystemCategory.Local)
                {
                    stopWatch.Start();
                    _cloudFileSystem.File.Copy(localPath, fileNameAndPath, true);
                }
                else
                {
                    var fileBytes = _cloudFileSystem.File.ReadAllBytes(localPath);
                    stopWatch.Start();
                    _cloudFileSystem.File.WriteAllBytes(fileNameAndPath, fileBytes);
                }

                stopWatch.Stop();

                var timeToCopy = stopWatch.Elapsed.TotalSeconds;
                var rateCopy = fileSizeInMb / stopWatch.Elapsed.TotalSeconds;
                _logManager.WriteDebug($"               timeToCopy(s)={timeToCopy}");
                _logManager.WriteDebug($"               rateCopy(s)={rateCopy}");

                // The total is the sum of both stages; for example, 0.5 s local plus 3.5 s copy
                // gives 4 s, and rateWrite is 100 / 4 = 25 MB/s.
                timeToWrite = localTimeToWrite + timeToCopy;
                rateWrite = fileSizeInMb / timeToWrite;

                _logManager.WriteDebug("            Overall Write File of size {0}MB ", fileSizeInMb);
                _logManager.WriteDebug($"               timeToWrite(s)={timeToWrite}");
                _logManager.WriteDebug($"               rateWrite(s)={rateWrite}");

                // Assigned only after every step succeeds; an exception leaves the method before
                // any out value is returned.
                directoryNameReturned = _cloudFileSystem.Path.GetDirectoryName(fileNameAndPath);
            }
            finally
            {
                // With deleteTestFiles true, both the target and the temp file are removed even
                // when a step threw. ReadWriteRandomFile passes false here.
                if (deleteTestFiles)
                {
                    if (_cloudFileSystem.File.Exists(fileNameAndPath))
                    {
                        _cloudFileSystem.File.Delete(fileNameAndPath);
                    }

                    if (_cloudFileSystem.File.Exists(localPath))
                    {
                        _cloudFileSystem.File.Delete(localPath);
                    }
                }
            }
        }

        /// <summary>
        /// Times reading the target back. A Local target is copied over the shared temp file, and
        /// any other target is read fully into memory. rateRead is fileSizeInMb divided by the
        /// elapsed seconds.
        /// </summary>
        private void ReadFile(int fileSizeInMb, string fileNameAndPath,
            FileSystemCategory fileSystemCategory, bool deleteTestFiles, out double timeToRead, out double rateRead)
        {
            var localPath = @"c:\windows\temp\random.stuff";
            try
            {
                // There is no generation stage here, so the stopwatch covers only the read itself.
                var stopWatch = new Stopwatch();

                _logManager.WriteDebug("            Read File of size {0}MB to memory", fileSizeInMb);
                _logManager.WriteDebug(
                    $"            Read File fileNameAndPath fileSystemCategory {fileNameAndPath} {localPath} {fileSystemCategory}");

                if (fileSystemCategory == FileSystemCategory.Local)
                {
                    stopWatch.Start();
                    _cloudFileSystem.File.Copy(fileNameAndPath, localPath, true);
                }
                else
                {
                    stopWatch.Start();
                    var contents = _cloudFileSystem.File.ReadAllBytes(fileNameAndPath);
                    var count = contents.Count();
                }

                stopWatch.Stop();

                timeToRead = stopWatch.Elapsed.TotalSeconds;
                // For example, 100 MB read in 2 s gives 50 MB/s. With double division, a zero
                // elapsed time yields infinity rather than an exception.
                rateRead = fileSizeInMb / stopWatch.Elapsed.TotalSeconds;

                _logManager.WriteDebug($"               timeToRead(s)={timeToRead}");
                _logManager.WriteDebug($"               rateRead(s)={rateRead}");
            }
            finally
            {
                // ReadWriteRandomFile passes true, so the temp file and the target are both
                // removed here after each timing.
                if (deleteTestFiles)
                {
                    if (_cloudFileSystem.File.Exists(localPath))
                    {
                        _cloudFileSystem.File.Delete(localPath);
                    }

                    if (_cloudFileSystem.File.Exists(fileNameAndPath))
                    {
                        _cloudFileSystem.File.Delete(fileNameAndPath);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the WinSAT disk assessment on one drive letter and builds an item from its result,
        /// error text and output. A run that returns normally is marked passed whatever the result
        /// value.
        /// </summary>
        private TaskItem WinsatDiskDrive(string taskItemName, string driveLetterWithoutColon,
            string optionalPath)
        {
            try
            {
                // An empty letter gives a failed item without running WinSAT.
                if (string.IsNullOrEmpty(driveLetterWithoutColon))
                {
                    return new TaskItem {Name = taskItemName, Passed = false, Value = @"error: drive=n/a"};
                }

                var result = _winsatRunner.WinsatDiskDrive(driveLetterWithoutColon, out var standardOutput,
                    out var standardError);
                var passed = true;
                // The location shown is optionalPath when it is given, and otherwise the letter
                // with a colon, such as "c:". Error text comes before output, and each is added on
                // its own line only when it is not empty.
                return new TaskItem
                {
                    Name = taskItemName, Passed = passed,
                    Value =
                        $"Winsat disk drive result={result} for {(string.IsNullOrEmpty(optionalPath) ? (driveLetterWithoutColon + ":") : optionalPath)}{(string.IsNullOrEmpty(standardError) ? "" : ("\r\n" + standardError))}{(string.IsNullOrEmpty(standardOutput) ? "" : ("\r\n" + standardOutput))}"
                };
            }
            catch
            {
                // Any exception is reported as a passed item carrying the not-found message,
                // whatever its real cause.
                return new TaskItem {Name = taskItemName, Passed = true, Value = "winsat.exe not found"};
            }
        }

        /// <summary>
        /// Runs the WinSAT CPU compression test unless the Remote Desktop Services role is
        /// installed. In that case, a passed skip item named "Winsat CpuCompression" is returned
        /// instead of one named taskItemName.
        /// </summary>
        private TaskItem WinsatCpuCompression(string taskItemName)
        {
            try
            {
                var rdsh = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
                if (!rdsh)
                {
                    var result = _winsatRunner.WinsatCpuCompression(out var standardOutput, out var standardError);
                    var passed = true;
                    return new TaskItem
                    {
                        Name = taskItemName, Passed = passed,
                        Value =
                            $"Winsat cpu compression result={result}{(string.IsNullOrEmpty(standardError) ? "" : ("\r\nError:\r\n" + standardError))}{(string.IsNullOrEmpty(standardOutput) ? "" : ("\r\n" + standardOutput))}"
                    };
                }
                else
                {
                    return new TaskItem {Name = "Winsat CpuCompression", Passed = true, Value = "Winsat Was Not Ran. RDSH is Enabled."};
                }

            }
            catch
            {
                // Any exception, including one from reading the role flag, becomes a passed item
                // with the not-found message.
                return new TaskItem {Name = taskItemName, Passed = true, Value = "winsat.exe not found"};
            }
        }

        /// <summary>
        /// Works like WinsatCpuCompression but runs the encryption test; its skip item is named
        /// "Winsat CpuEncryption".
        /// </summary>
        private TaskItem WinsatCpuEncryption(string taskItemName)
        {
            try
            {
                var rdsh = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
                if (!rdsh)
                {
                    var result = _winsatRunner.WinsatCpuEncryption(out var standardOutput, out var standardError);
                    var passed = true;
                    return new TaskItem
                    {
                        Name = taskItemName, Passed = passed,
                        Value =
                            $"Winsat cpu encryption result={result}{(string.IsNullOrEmpty(standardError) ? "" : ("\r\nError:\r\n" + standardError))}{(string.IsNullOrEmpty(standardOutput) ? "" : ("\r\n" + standardOutput))}"
                    };
                }
                else
                {
                    return new TaskItem {Name = "Winsat CpuEncryption", Passed = true, Value = "Winsat Was Not Ran. RDSH is Enabled."};
                }
               
            }
            catch
            {
                return new TaskItem {Name = taskItemName, Passed = true, Value = "winsat.exe not found"};
            }
        }

        private string GetDeviceIdMountedToPath(string path)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }

            var deviceId = SimpleManagementObjectSearch("DeviceID", "win32_volume",
                $@"Label='ProfileDisk' and Name='{path.Replace(@"\", @"\\")}'");
            if (string.IsNullOrEmpty(deviceId))
            {
                return null;
            }

            return deviceId;
        }

        private int MountDeviceId(string deviceId, string driveLetterWithoutColon, out string standardOutput,
            out string standardError)
        {
            var result = _cmdManager.Run("mountvol.exe", $"{driveLetterWithoutColon}: {deviceId}",
                out standardOutput, out standardError);
            return result;
        }

        private int UnmountDrive(string driveLetterWithoutColon, out string standardOutput, out string standardError)
        {
            var result = _cmdManager.Run("mountvol.exe", $"{driveLetterWithoutColon}: /d", out standardOutput,
                out standardError);
            return result;
        }

        private List<char> GetUnusedDriveLetters()
        {
            var possible = new List<char>(26);
            for (var i = 65; i < 91; i++)
            {
                possible.Add(Convert.ToChar(i));
            }

            var driveLetters = Directory.GetLogicalDrives();
            foreach (var driveLetter in driveLetters)
            {
                possible.Remove(driveLetter[0]);
            }

            return possible;
        }

        private static string SimpleManagementObjectSearch(string field, string table, string where)
        {
            using (var searcher =
                new ManagementObjectSearcher("root\\CIMV2", "SELECT " + field + " FROM " + table + " WHERE " + where))
            {
                var query = searcher.Get();

                var result = query.Cast<ManagementObject>().Select(managementObject => managementObject[field])
                    .FirstOrDefault();
                return result == null ? "" : result.ToString();
            }
        }

        #endregion
    }
}
