/*
 * Gathers a diagnostic bundle on a Windows client from a local web API, WMI, the Task Scheduler,
 * command-line tools and the file system, and writes or copies everything into fixed subfolders of
 * a diagnostic temp folder. The constructor creates those subfolders and stores their paths in
 * instance fields, and every later step writes into them. ExecuteCheck first runs the generators,
 * which produce API dumps, a volume CSV, filter-driver and network text, a scheduled-task CSV,
 * exported event logs and profile files. It then hands GetLogs to the task result builder. GetLogs
 * copies logs and configs through two CopyFiles overloads, and each call returns a TaskItem.
 */
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Management;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    /// <summary>
    /// Diagnostic task in the DesktopHealth category. Its output folders are fixed when it is
    /// built, so one instance writes to the same paths on every run.
    /// </summary>
    public class RollUpProULogsTask : Task, ITask
    {
        /// <summary>
        /// Backslash-M-backslash segment searched for in capture file paths. Everything after it
        /// becomes the flattened copy name.
        /// </summary>
        private static readonly string _activeCapFileSubstringQualifier = "\\M\\";
        /// <summary>
        /// Injected services. Only the environment-variable translator, file search, command runner
        /// and log manager are used below; the compression manager is only stored.
        /// </summary>
        private readonly ICompressionManager _compressionManger;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly ICommandLineManager _cmdManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Equals the qualifier length minus one, so 2 here. Added to the match index, it lands on
        /// the qualifier's closing backslash. It must stay declared after the qualifier, because
        /// static initializers run in text order and would otherwise read a null string.
        /// </summary>
        private static readonly int _activeCapFileSubstringQualifierIndexLength = _activeCapFileSubstringQualifier.Length - 1;

        /// <summary>
        /// Folder paths filled in by CreateLogPaths during construction. The generators and GetLogs
        /// read them, so none of them may be used before the constructor finishes.
        /// </summary>
        private string systemLogDir;
        private string configLogDir;
        private string flexAppDebugLogDir;
        private string eventLogLogDir;
        private string reportLogDir;
        private string flexAppCapFilesLogDir;
        private string flexappPackageEditorLogDir;

        /// <summary>
        /// Starts empty, but CreateLogPaths always replaces it before any method reads it.
        /// </summary>
        private string fpaLogDir = string.Empty;

        /// <summary>
        /// The dependencies are stored before CreateLogPaths runs, because that method logs through
        /// _logManager when it creates a folder.
        /// </summary>
        public RollUpProULogsTask(
            ICompressionManager compressionManger,
            IEnvironmentVariableTranslator environmentVariableTranslator,
            IFilesystemSearch safeFilesystemSearch,
            ICommandLineManager cmdManager,
            ILogManager logManager
        )
            : base(Category.DesktopHealth)
        {
            _compressionManger = compressionManger;
            _environmentVariableTranslator = environmentVariableTranslator;
            _safeFilesystemSearch = safeFilesystemSearch;
            _cmdManager = cmdManager;
            _logManager = logManager;

            // Creates the whole output folder tree up front, so every generator can write into it
            // without checking that it exists.
            CreateLogPaths();
        }

        /// <summary>
        /// Runs the data generators in a fixed order and then returns a group whose single result
        /// uses GetLogs as its callback. A generator that throws, such as the unguarded file copy
        /// in GetUserProfileFiles, aborts the remaining steps; the exception is logged and then
        /// rethrown.
        /// </summary>
        public TaskGroup ExecuteCheck()
        {
            try
            {
                // Calls that catch their own failures (the API dumps) come first, and later steps
                // still run even if the local API is down.
                GenerateApiInformation();

                GenerateMountedVolumeDetailsList();

                GetMiniFilterList();

                GetIPconfigInformation();

                GetScheduledTasks();

                GetEventLogs();

                GetUserProfileFiles();

                // GetLogs is passed as a method group, so the file copying happens whenever the
                // result builder invokes it, not at this point.
                return TaskGroupBuilder(GetType().Name, () =>
                {
                    return TaskResultBuilder(
                        DiagToolResources.RollUpProULogs,
                        DiagToolResources.RollUpProULogsDes,
                        GetLogs,
                        true
                    );
                });
            }
            catch (Exception e)
            {
                // Logs the exception type and message, plus those of any inner exception, using
                // null-conditional access so a missing inner exception adds empty text instead of
                // throwing.
                _logManager.WriteDebug("RollUpProULogsTask.ExecuteCheck error " + e.GetType().Name + " " + e.Message);
                _logManager.WriteDebug("RollUpProULogsTask.ExecuteCheck inner error " + e.InnerException?.GetType().Name + " " + e.InnerException?.Message);
                // Rethrows with the original stack trace kept, so callers still see the failure
                // after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Linear scan over every installed service, compared by exact, case-sensitive ServiceName.
        /// </summary>
        private bool DoesServiceExist(string serviceName)
        {
            return System.ServiceProcess.ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(serviceName));
        }

        /// <summary>
        /// Returns the account a service runs as, read from the WMI startname property. The result
        /// is an empty string when no service matches, and the last row's value if several do.
        /// </summary>
        private string GetServiceUser(string serviceName)
        {
            string serviceUser = string.Empty;

            // Escapes backslashes and single quotes so the name can sit inside the quoted WQL
            // literal. A null name becomes an empty literal, which matches nothing.
            string escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            SelectQuery wmiQuery = new SelectQuery(string.Format("select name, startname from Win32_Service where name = '{0}'", escapedServiceName));

            using (ManagementObjectSearcher wmiSearch = new ManagementObjectSearcher(wmiQuery))
            {
                // Each row overwrites serviceUser. The name filter normally yields at most one
                // row.
                foreach (ManagementObject share in wmiSearch.Get())
                {
                    serviceUser = share["startname"].ToString();
                }
            }

            return serviceUser;
        }

        /// <summary>
        /// Downloads one API endpoint and writes it, pretty-printed, to a named file in
        /// flexAppDebugLogDir. Any failure, whether network, JSON parsing or file write, is only
        /// logged, so one broken endpoint does not stop the others.
        /// </summary>
        private void CallApi(string uri, string fileName)
        {
            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                // Parses into an untyped JSON tree only to re-indent it; no field of the response
                // is read.
                dynamic json = JsonConvert.DeserializeObject(client.DownloadString(uri));
                string jsonResult = JsonConvert.SerializeObject(json, Formatting.Indented);
                File.WriteAllText(Path.Combine(flexAppDebugLogDir, fileName), jsonResult);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("PUNC-768");
                _logManager.WriteDebug("Uri Broke: " + uri);
                _logManager.WriteDebug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Downloads an endpoint and deserializes it as a JSON array of T. Unlike CallApi it
        /// rethrows after logging. GenerateApiInformation depends on that: it tries a second model
        /// type only when the first call throws.
        /// </summary>
        private IList<T> GetApiResults<T>(string uri)
        {
            IList<T> apiResults = null;
            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                var result = client.DownloadString(uri);
                // A body of the JSON literal null gives a null list rather than an exception, and
                // callers check for null.
                apiResults = JsonConvert.DeserializeObject<List<T>>(result);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("GetApiResults Uri Broke: " + uri);
                _logManager.WriteDebug("GetApiResults Exception: " + ex.Message);
                throw;
            }
            return apiResults;
        }

        /// <summary>
        /// Writes already-serialized text into flexAppDebugLogDir and only logs on failure.
        /// </summary>
        private void SaveJsonResult(string serializedObject, string fileName)
        {
            try
            {
                File.WriteAllText(Path.Combine(flexAppDebugLogDir, fileName), serializedObject);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies each capture file listed by the API into flexAppCapFilesLogDir under a flattened
        /// name. Entries with a null CapFilePath are skipped. Each copy overwrites an existing file
        /// of the same name, and copy errors are logged per file so the loop continues.
        /// </summary>
        private void SaveActiveCapFilesV1(IEnumerable<Model.ActiveCapFileObjectV1> activeCapFileObjects)
        {
            // A trailing backslash is added once so that the flattened name can be appended
            // directly.
            string dirPath = flexAppCapFilesLogDir + "\\";

            foreach (var activeCapFile in activeCapFileObjects.Where(x => x.CapFilePath != null))
            {
                //User profile can be stored at 
                //C:\Users\Administrator\AppData\Local\RenvetorLabs\InvisiProtect\ProUNC_Management_BBZ\V1\NTUSER.DAT*
                //C:\ProUNC_Management_BBZ\V1\NTUSER.DAT*
                //depending on what user is running the capture and whether they have write access to their profile

                int index = activeCapFile.CapFilePath.IndexOf(_activeCapFileSubstringQualifier, 0, StringComparison.OrdinalIgnoreCase);
                string dir = string.Empty;

                // With no qualifier, the name is built from everything after the first backslash.
                // For example C:\Cap\NTUSER.DAT gives index 2, then Cap\NTUSER.DAT after trimming,
                // then Cap.NTUSER.DAT.
                if (index < 0)
                {
                    index = activeCapFile.CapFilePath.IndexOf('\\');
                    dir = activeCapFile.CapFilePath.Substring(index).Trim('\\');
                }
                else
                {
                    // The qualifier is found case-insensitively. For D:\X\M\V1\NTUSER.DAT the
                    // match index is 4 and the substring starts at 6, giving \V1\NTUSER.DAT, which
                    // the copy below flattens to .V1.NTUSER.DAT.
                    dir = activeCapFile.CapFilePath.Substring(index + _activeCapFileSubstringQualifierIndexLength);
                }

                try
                {
                    // Backslashes become dots, so files from different subfolders do not collide
                    // in the flat target folder. The overwrite flag lets a rerun replace earlier
                    // copies.
                    File.Copy(activeCapFile.CapFilePath, dirPath + dir.Replace('\\', '.'), true);
                }
                catch (DirectoryNotFoundException ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles Directory not found: " + activeCapFile.CapFilePath);
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
                catch (FileNotFoundException ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles File not found: " + activeCapFile.CapFilePath);
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same flattening and copy logic as SaveActiveCapFilesV1, applied to entries of the second
        /// model type.
        /// </summary>
        private void SaveActiveCapFilesV2(IEnumerable<Model.ActiveCapFileObjectV2> activeCapFileObjects)
        {
            string dirPath = flexAppCapFilesLogDir + "\\";

            foreach (var activeCapFile in activeCapFileObjects.Where(x => x.CapFilePath != null))
            {
                //User profile can be stored at 
                //C:\Users\Administrator\AppData\Local\RenvetorLabs\InvisiProtect\ProUNC_Management_BBZ\V1\NTUSER.DAT*
                //C:\ProUNC_Management_BBZ\V1\NTUSER.DAT*
                //depending on what user is running the capture and whether they have write access to their profile

                int index = activeCapFile.CapFilePath.IndexOf(_activeCapFileSubstringQualifier, 0, StringComparison.OrdinalIgnoreCase);
                string dir = string.Empty;

                // No qualifier: the name starts after the first backslash, trimmed of backslashes
                // at both ends, before flattening.
                if (index < 0)
                {
                    index = activeCapFile.CapFilePath.IndexOf('\\');
                    dir = activeCapFile.CapFilePath.Substring(index).Trim('\\');
                }
                else
                {
                    // Qualifier found: the name keeps the text from the qualifier's closing
                    // backslash onward.
                    dir = activeCapFile.CapFilePath.Substring(index + _activeCapFileSubstringQualifierIndexLength);
                }

                try
                {
                    File.Copy(activeCapFile.CapFilePath, dirPath + dir.Replace('\\', '.'), true);
                }
                catch (DirectoryNotFoundException ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles Directory not found: " + activeCapFile.CapFilePath);
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
                catch (FileNotFoundException ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles File not found: " + activeCapFile.CapFilePath);
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("SaveActiveCapFiles Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the LogPath user setting from the client's .config file next to the entry
        /// assembly. It returns an empty string when that file is absent.
        /// </summary>
        private string GetLogsForRedirectPath()
        {
            string logPath = string.Empty;
            // When there is no entry assembly, the directory part is null and falls back to empty.
            // The path is then just the file name, resolved against the current directory.
            string pathToConfigfile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location) ?? "", "BrisaTec.ProfileUnity.Client.exe.config");
            _logManager.WriteDebug("pathToConfigfile: " + pathToConfigfile);
            if (System.IO.File.Exists(pathToConfigfile))
            {
                // Single throws unless exactly one setting element is named LogPath. GetLogs calls
                // this outside any try, so such a config makes GetLogs throw.
                var value = System.Xml.Linq.XDocument.Load(pathToConfigfile)
                    .Descendants("userSettings")
                    .Descendants("BrisaTec.ProfileUnity.Client.Properties.Settings")
                    .Descendants("setting")
                    .Single(p => p.Attribute("name").Value == "LogPath").Value;
                _logManager.WriteDebug("LogPath found in Client.exe.config: " + value);
                logPath = value;
            }

            return logPath;
        }

        #region CommandLineGeneratedFiles
        /// <summary>
        /// Dumps each local API endpoint to JSON, then fetches the active capture file list and
        /// copies the files it names.
        /// </summary>
        private void GenerateApiInformation()
        {
            // Ensures a subfolder under the user's %TEMP% exists, since GetLogs later copies from
            // the same folder.
            string tempFolderPath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "ProfileUnity");
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }

            // Each call writes its own file and swallows its own errors, so the order of these
            // calls has no effect on the results.
            CallApi("http://localhost:9072/api/entries", "entries.json");
            CallApi("http://localhost:9072/api/microisolationentries", "microisolationentries.json");
            CallApi("http://localhost:9072/api/reparse", "reparse.json");
            CallApi("http://localhost:9072/api/virtualizedkeys", "virtualizedkeys.json");
            CallApi("http://localhost:9072/api/bundles", "bundles.json");
            CallApi("http://localhost:9072/api/diskshadows/cachejobs", "cachejobs.json");
            CallApi("http://localhost:9072/api/diskshadows/cacheinfo", "cacheinfo.json");

            try
            {
                // The newer model is tried first. If the download, the deserialization, or the
                // copying inside SaveActiveCapFilesV2 throws, the catch below retries the same
                // endpoint with the older model.
                var activeCapFileObjectsV2 = GetApiResults<Model.ActiveCapFileObjectV2>("http://localhost:9072/api/activecapfiles");
                if (activeCapFileObjectsV2 != null)
                {
                    SaveJsonResult(JsonConvert.SerializeObject(activeCapFileObjectsV2, Formatting.Indented), "activecapfiles.json");
                    SaveActiveCapFilesV2(activeCapFileObjectsV2);
                }
            }
            catch (Exception ex)
            {
                // Fallback path. It writes the same activecapfiles.json name, so a partial V2
                // attempt that got as far as saving is replaced if V1 succeeds.
                try
                {
                    _logManager.WriteDebug("unable to gather active cap files for model ActiveCapFileObjectV2, will attempt ActiveCapFileObjectV1. " + ex.GetType().Name + " " + ex.Message);
                    var activeCapFileObjectsV1 = GetApiResults<Model.ActiveCapFileObjectV1>("http://localhost:9072/api/activecapfiles");
                    if (activeCapFileObjectsV1 != null)
                    {
                        SaveJsonResult(JsonConvert.SerializeObject(activeCapFileObjectsV1, Formatting.Indented), "activecapfiles.json");
                        SaveActiveCapFilesV1(activeCapFileObjectsV1);
                    }
                }
                catch (Exception ex2)
                {
                    _logManager.WriteDebug("unable to gather active cap files for model ActiveCapFileObjectV1 either. " + ex2.GetType().Name + " " + ex2.Message);
                }
            }
        }

        /// <summary>
        /// Writes one CSV row per Win32_Volume instance to DiskList.csv, with the column list below
        /// as its header.
        /// </summary>
        private void GenerateMountedVolumeDetailsList()
        {
            var pathToMountedVolumeLog = Path.Combine(flexAppDebugLogDir, "DiskList.csv");

            //query that runs wmi command to get volume list in  c drive
            var propertyNamesToCollect = "PSComputerName,__GENUS,__CLASS,__SUPERCLASS,__DYNASTY,__RELPATH,__PROPERTY_COUNT,__DERIVATION,__SERVER,__NAMESPACE,__PATH,Access,Automount,Availability,BlockSize,BootVolume,Capacity,Caption,Compressed,ConfigManagerErrorCode,ConfigManagerUserConfig,CreationClassName,Description,DeviceID,DirtyBitSet,DriveLetter,DriveType,ErrorCleared,ErrorDescription,ErrorMethodology,FileSystem,FreeSpace,IndexingEnabled,InstallDate,Label,LastErrorCode,MaximumFileNameLength,Name,NumberOfBlocks,PageFilePresent,PNPDeviceID,PowerManagementCapabilities,PowerManagementSupported,Purpose,QuotasEnabled,QuotasIncomplete,QuotasRebuilding,SerialNumber,Status,StatusInfo,SupportsDiskQuotas,SupportsFileBasedCompression,SystemCreationClassName,SystemName,SystemVolume";
            // Columns the WMI object cannot supply come out empty, as handled in QueryWMI. If the
            // query itself fails, the file holds only the header line.
            var stringResult = QueryWMI("SELECT * FROM Win32_Volume", propertyNamesToCollect);
            File.WriteAllText(pathToMountedVolumeLog, stringResult);
        }

        /// <summary>
        /// Saves the minifilter driver list to fltmc.txt.
        /// </summary>
        private void GetMiniFilterList()
        {
            var pathToMiniFilterListLog = Path.Combine(flexAppDebugLogDir, "fltmc.txt");
            string stdOutput;
            string errOutput = string.Empty;
            // Runs through cmd.exe because the > redirection is a shell feature. The output path
            // is quoted in case it contains spaces, and the captured stdout and stderr are not
            // examined.
            _cmdManager.Run("cmd.exe", "/c fltmc.exe >\"" + pathToMiniFilterListLog + "\"", out stdOutput, out errOutput);
        }

        /// <summary>
        /// Saves full ipconfig /all output to ipconfig.txt, through the same shell redirection
        /// pattern.
        /// </summary>
        private void GetIPconfigInformation()
        {
            var pathToIpconfigOutput = Path.Combine(flexAppDebugLogDir, "ipconfig.txt");
            string stdOutput;
            string errOutput = string.Empty;
            _cmdManager.Run("cmd.exe", "/c ipconfig.exe /all >\"" + pathToIpconfigOutput + "\"", out stdOutput, out errOutput);
        }

        /// <summary>
        /// Exports each listed event log channel to an .evtx file in eventLogLogDir using wevtutil
        /// epl.
        /// </summary>
        private void GetEventLogs()
        {
            // Each entry is a channel name followed by a quoted destination. Slashes in channel
            // names become dashes in file names because file names cannot contain a slash.
            List<string> commandList = new List<string>
            {
                "System \"" + eventLogLogDir + "\\System.evtx\"",
                "Application \"" + eventLogLogDir + "\\Application.evtx\"",
                "AppStreamDynamicCatalog-Vendor-Renvetor/Admin \"" + eventLogLogDir + "\\AppStreamDynamicCatalog-Vendor-Renvetor-Admin.evtx\"",
                "AppStreamDynamicCatalog-Vendor-Renvetor/Analytic \"" + eventLogLogDir + "\\AppStreamDynamicCatalog-Vendor-Renvetor-Analytic.evtx\"",
                "AppStreamDynamicCatalog-Vendor-Renvetor/Debug \"" + eventLogLogDir + "\\AppStreamDynamicCatalog-Vendor-Renvetor-Debug.evtx\"",
                "AppStreamDynamicCatalog-Vendor-Renvetor/Operational \"" + eventLogLogDir + "\\AppStreamDynamicCatalog-Vendor-Renvetor-Operational.evtx\"",
                "Microsoft-Windows-VHDMP-Operational \"" + eventLogLogDir + "\\Microsoft-Windows-VHDMP-Operational.evtx\"",
                "Microsoft-Windows-SMBClient/Operational \"" + eventLogLogDir + "\\Microsoft-Windows-SMBClient-Operational.evtx\""
            };

            // A channel that does not exist makes only its own wevtutil call fail. The result is
            // not checked, and the loop moves on to the next channel.
            foreach (var eventLogCommand in commandList)
            {
                string stdOutput;
                string errOutput = string.Empty;
                // /ow:true lets the export replace an .evtx file left by an earlier run instead of
                // failing.
                _cmdManager.Run("cmd.exe", "/c wevtutil epl " + eventLogCommand + " /ow:true", out stdOutput, out errOutput);
            }
        }

        /// <summary>
        /// Writes the full scheduled-task tree, hidden tasks included, as a CSV.
        /// </summary>
        private void GetScheduledTasks()
        {
            var pathToScheduledTasksLog = Path.Combine(flexAppDebugLogDir, "ScheduledTasks.csv");
            ParseScheduleTasks(pathToScheduledTasksLog);
        }

        /// <summary>
        /// Copies top-level files named userprofile.* from the current user's profile folder into
        /// flexAppDebugLogDir, replacing earlier copies. This method has no try, so an I/O error
        /// here aborts ExecuteCheck.
        /// </summary>
        private void GetUserProfileFiles()
        {
            var userProfileStart = Environment.ExpandEnvironmentVariables("%userprofile%");
            var filesToFind = "userprofile.*";
            string[] files = Directory.GetFiles(userProfileStart, filesToFind, SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                File.Copy(file, Path.Combine(flexAppDebugLogDir, Path.GetFileName(file)), overwrite: true);
            }
        }

        #endregion

        /// <summary>
        /// Creates the fixed diagnostic root and each subfolder, recording every path in its field.
        /// Folders that already exist are reused, and files left from earlier runs stay in them.
        /// </summary>
        private void CreateLogPaths()
        {
            // The root path is a fixed absolute path, independent of the user or environment
            // variables.
            var tempFolderPath = "C:\\Windows\\Temp\\DiagnosticTempFolder";

            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }

            // Each block follows the same pattern: build the path, create it if missing, and log
            // only when it was newly created.
            systemLogDir = Path.Combine(tempFolderPath, "SystemLogs");
            if (!Directory.Exists(systemLogDir))
            {
                Directory.CreateDirectory(systemLogDir);
                _logManager.WriteDebug("SYSTEM LOG FOLDER CREATED: " + systemLogDir);
            }

            configLogDir = Path.Combine(tempFolderPath, "Config");
            if (!Directory.Exists(configLogDir))
            {
                Directory.CreateDirectory(configLogDir);
                _logManager.WriteDebug("CONFIG LOG FOLDER CREATED " + configLogDir);
            }

            flexAppDebugLogDir = Path.Combine(tempFolderPath, "FlexAppDebug");
            if (!Directory.Exists(flexAppDebugLogDir))
            {
                Directory.CreateDirectory(flexAppDebugLogDir);
                _logManager.WriteDebug("FLEXAPP FOLDER CREATED " + flexAppDebugLogDir);
            }

            eventLogLogDir = Path.Combine(tempFolderPath, "EventLogs");
            if (!Directory.Exists(eventLogLogDir))
            {
                Directory.CreateDirectory(eventLogLogDir);
                _logManager.WriteDebug("EVENTLOG FOLDER CREATED " + eventLogLogDir);
            }

            reportLogDir = Path.Combine(tempFolderPath, "Reports");
            if (!Directory.Exists(reportLogDir))
            {
                Directory.CreateDirectory(reportLogDir);
                _logManager.WriteDebug("REPORT FOLDER CREATED " + reportLogDir);
            }

            flexAppCapFilesLogDir = Path.Combine(tempFolderPath, "FlexAppCapFiles");
            if (!Directory.Exists(flexAppCapFilesLogDir))
            {
                Directory.CreateDirectory(flexAppCapFilesLogDir);
                _logManager.WriteDebug("FLEXAPPCAPFILES FOLDER CREATED " + flexAppCapFilesLogDir);
            }

            flexappPackageEditorLogDir = Path.Combine(tempFolderPath, "FlexappPackageEditor");
            if (!Directory.Exists(flexappPackageEditorLogDir))
            {
                Directory.CreateDirectory(flexappPackageEditorLogDir);
                _logManager.WriteDebug("FLEXAPPPACKAGEEDITOR FOLDER CREATED " + flexappPackageEditorLogDir);
            }

            fpaLogDir = Path.Combine(tempFolderPath, "FPA");
            if (!Directory.Exists(fpaLogDir))
            {
                Directory.CreateDirectory(fpaLogDir);
                _logManager.WriteDebug("FPA FOLDER CREATED " + fpaLogDir);
            }
        }

        /// <summary>
        /// Copies log and config files into the output folders and adds one TaskItem per source to
        /// taskResult.Results. Sections are wrapped in their own try blocks so one failing section
        /// does not skip the next. The redirect-path step at the end is not wrapped.
        /// </summary>
        private void GetLogs(TaskResult taskResult)
        {
            //recreate the ulog folder
            string userLogDirectory = Path.Combine("C:\\Windows\\Temp\\DiagnosticTempFolder", "UserLogs");
            // UserLogs is emptied on every run by deleting and recreating it, so it holds only
            // this run's age-filtered copies. The other output folders are kept.
            if (Directory.Exists(userLogDirectory))
            {
                Directory.Delete(userLogDirectory, true);
            }
            Directory.CreateDirectory(userLogDirectory);

            // The age limit defaults to 120 hours (five days) when no settings object is
            // configured.
            var hoursOld = ConfigSettings.MiscSettings.RollUpProULogsTaskSettings.Settings?.HoursOld ?? 120;

            // The third argument picks the overload: an int selects the age-filtered copy that
            // overwrites, while a string selects the name-pattern copy that keeps existing files.
            taskResult.Results.Add(
                CopyFiles("%temp%\\ProfileUnity", userLogDirectory, hoursOld, SearchOption.AllDirectories)
            );

            taskResult.Results.Add(
                CopyFiles("B:\\logs", userLogDirectory, hoursOld)
            );

            taskResult.Results.Add(
                CopyFiles("C:\\Windows\\Logs\\DISM", systemLogDir, hoursOld)
            );

            // Only UnauthorizedAccessException is caught here. CopyFiles already turns its own
            // errors into failed TaskItems.
            try
            {
                taskResult.Results.Add(
                    CopyFiles("%systemroot%\\Temp\\ProfileUnity", systemLogDir, hoursOld, SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Windows\\SystemTemp\\ProfileUnity", systemLogDir, hoursOld, SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("%systemroot%\\Temp\\ProfileUnity", systemLogDir, "startup_" + Environment.ExpandEnvironmentVariables("%userdomain%") + "_*.log")
                );

                taskResult.Results.Add(
                    CopyFiles("%systemroot%\\Temp\\ProfileUnity", systemLogDir, "startup_update_*.log")
                );

                taskResult.Results.Add(
                    CopyFiles("%systemroot%\\Temp\\ProfileUnity", systemLogDir, "client_Logon_*.log")
                );

                taskResult.Results.Add(
                    CopyFiles("%systemroot%\\Temp\\ProfileUnity", systemLogDir, "client_ApplicationLauncher_*.log")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Client.NET", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Client.NET", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Elevation", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Elevation", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Profile", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\Profile", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x86", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x86\\Sentinel", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x86", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x64", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x64\\Sentinel", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\ContainerService\\x64", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp", configLogDir, "*.config")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp", configLogDir, "brisatec*.xml")
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\CTL", configLogDir, "*.config", SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\CTL", configLogDir, "*.dll.config", SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\CTL", configLogDir, "*.exe.config", SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Program Files\\ProfileUnity\\FlexApp\\CTL", configLogDir, "brisatec*.xml", SearchOption.AllDirectories)
                );

                taskResult.Results.Add(
                    CopyFiles("C:\\Windows\\System32", systemLogDir, "OEMDefaultAssociations.xml")
                );
            }
            catch (UnauthorizedAccessException)
            {
                _logManager.WriteDebug("Cannot Access Windows\\Temp. Moving On..");
            }

            //fpc logs
            try
            {
                // Name-pattern copies never overwrite. When a file from %temp%\fpc and one from
                // the parent of %temp% share a name, the first location searched wins.
                var taskItem = CopyFiles("%temp%\\fpc", flexappPackageEditorLogDir, "*.log");
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);

                taskResult.Results.Add(taskItem);
                taskItem = CopyFiles("%temp%\\fpc", flexappPackageEditorLogDir, "*.log.*");
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                // %temp%\.. reaches the parent of the temp folder, which is searched for its own
                // fpc subfolder.
                taskItem = CopyFiles("%temp%\\..\\fpc", flexappPackageEditorLogDir, "*.log");
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);
                taskItem = CopyFiles("%temp%\\..\\fpc", flexappPackageEditorLogDir, "*.log.*");
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                // Two install locations are searched recursively, and all matches land flat in
                // flexappPackageEditorLogDir, so same-named configs from different subfolders keep
                // only the first found.
                taskItem = CopyFiles(@"C:\Program Files (x86)\Liquidware Labs\FlexApp Packaging Console", flexappPackageEditorLogDir, "*.config", SearchOption.AllDirectories);
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);
                taskItem = CopyFiles(@"C:\Program Files (x86)\Liquidware Labs\FlexApp Packaging Console", flexappPackageEditorLogDir, "*.xml", SearchOption.AllDirectories);
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                taskItem = CopyFiles(@"C:\Program Files\Renvetor Labs\FlexApp Packaging Console", flexappPackageEditorLogDir, "*.config", SearchOption.AllDirectories);
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);
                taskItem = CopyFiles(@"C:\Program Files\Renvetor Labs\FlexApp Packaging Console", flexappPackageEditorLogDir, "*.xml", SearchOption.AllDirectories);
                _logManager.WriteDebug("fpc path: " + taskItem.Name);
                _logManager.WriteDebug("fpc values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("fpc logs not found or unavailable: " + ex.Message);
            }

            //fpa logs
            try
            {
                // Four candidate fpa folders are tried in order. A folder that does not exist
                // still yields a passed TaskItem saying so.
                var taskItem = CopyFiles("%temp%\\fpa", fpaLogDir, "*.log");
                _logManager.WriteDebug("fpa path: " + taskItem.Name);
                _logManager.WriteDebug("fpa values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                taskItem = CopyFiles("%temp%\\..\\fpa", fpaLogDir, "*.log");
                _logManager.WriteDebug("fpa path: " + taskItem.Name);
                _logManager.WriteDebug("fpa values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                taskItem = CopyFiles(@"C:\Windows\Temp\fpa", fpaLogDir, "*.log");
                _logManager.WriteDebug("fpa path: " + taskItem.Name);
                _logManager.WriteDebug("fpa values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);

                // Hard-coded profile path of a specific service account, searched like the others.
                taskItem = CopyFiles(@"C:\Users\fpa_services\AppData\Local\Temp\fpa", fpaLogDir, "*.log");
                _logManager.WriteDebug("fpa path: " + taskItem.Name);
                _logManager.WriteDebug("fpa values: " + taskItem.Value);
                taskResult.Results.Add(taskItem);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("fpa logs not found or unavailable: " + ex.Message);
            }

            // get UserProfile logging from service account
            try
            {
                // When the service exists, its run-as account's temp log folder is copied with the
                // same age filter into UserLogs.
                string serviceName = "ProuNetClientService";
                if (DoesServiceExist(serviceName))
                {
                    var serviceUser = GetServiceUser(serviceName);
                    // The greedy pattern keeps only the text after the last backslash. For example
                    // DOMAIN\svcacct becomes svcacct, and a name with no backslash such as
                    // LocalSystem is left unchanged.
                    string user = System.Text.RegularExpressions.Regex.Replace(serviceUser, @".*\\(.*)", "$1");
                    // Builds the user's temp path by name under C:\Users, assuming the profile
                    // folder matches the account name.
                    string logDirectory = Path.Combine(@"C:\Users", user, @"AppData\Local\Temp\ProfileUnity");
                    _logManager.WriteDebug("Path to collect logs: " + logDirectory);
                    taskResult.Results.Add(
                        CopyFiles(logDirectory, userLogDirectory, hoursOld)
                    );
                }
            }
            catch (Exception ex2)
            {
                _logManager.WriteDebug("Collecting Service Logs Blew Up: " + ex2.Message);
                _logManager.WriteDebug("Collecting Service Logs Stack Trace: " + ex2.StackTrace);
            }

            //get location from Client.exe.config
            var location = GetLogsForRedirectPath();
            // Copies from the configured LogPath only when it differs, after expansion, from the
            // two default locations already collected above, so the same logs are not gathered
            // twice.
            if (!string.IsNullOrEmpty(location))
            {
                string expandedLocation = Environment.ExpandEnvironmentVariables(location);
                string customerConfigPathExample = Environment.ExpandEnvironmentVariables("%temp%\\ProfileUnity");
                string standardConfigLocationExample = Environment.ExpandEnvironmentVariables("%systemroot%\\Temp\\ProfileUnity");
                // The comparison is an ordinary string comparison, so a path that differs only in
                // case or trailing backslash counts as different and is copied.
                if (expandedLocation != customerConfigPathExample && expandedLocation != standardConfigLocationExample)
                {
                    taskResult.Results.Add(CopyFiles(expandedLocation, userLogDirectory, hoursOld));
                }
            }
        }

        /// <summary>
        /// Name-pattern copy: after translating environment variables, it copies the matching files
        /// flat into toDirectory. It skips any file whose name already exists there, so earlier
        /// calls take precedence over later ones.
        /// </summary>
        private TaskItem CopyFiles(string fromDirectory, string toDirectory, string name, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            try
            {
                // Uses the injected translator rather than Environment.ExpandEnvironmentVariables,
                // so the expansion rules come from that service.
                var environmentVariableTranslatedDirectory = _environmentVariableTranslator.Replace(fromDirectory);
                _logManager.WriteDebug("CopyFiles fromDirectory:'" + environmentVariableTranslatedDirectory + "' toDirectory:'" + toDirectory + "' name:'" + name + "'");

                // A missing source folder counts as passed, with a message saying so, because most
                // of the listed locations are optional.
                if (!Directory.Exists(environmentVariableTranslatedDirectory))
                {
                    return new TaskItem
                    {
                        Name = environmentVariableTranslatedDirectory,
                        Passed = true,
                        Value = $"CopyFiles fromDirectory:'{environmentVariableTranslatedDirectory}' toDirectory:'{toDirectory}' name:'{name}'. fromDirectory does not exist",
                    };
                }

                var files = new List<string>();
                // The search fills the supplied list in place instead of returning one.
                _safeFilesystemSearch.GetFiles(environmentVariableTranslatedDirectory, name, searchOption, files);

                foreach (var file in files)
                {
                    try
                    {
                        _logManager.WriteDebug("Copying File " + file);
                        // Existing target files are kept. Recursive searches therefore keep only
                        // the first file of each name, and overlapping patterns such as *.config
                        // then *.exe.config copy nothing new on the second pass.
                        if (!File.Exists(Path.Combine(toDirectory, Path.GetFileName(file))))
                        {
                            File.Copy(file, Path.Combine(toDirectory, Path.GetFileName(file)), true);
                        }
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteDebug("Failed to copy " + Path.Combine(toDirectory, Path.GetFileName(file)) + " " + e.GetType().Name + " " + e.Message);
                    }
                }

                // The count is of files found, not files copied; skipped and failed copies are
                // included.
                return new TaskItem
                {
                    Name = environmentVariableTranslatedDirectory,
                    Passed = true,
                    Value = $"{files.Count} files found"
                };
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("RollUpProULogsTask.CopyFiles1 error " + e.GetType().Name + " " + e.Message);
                // An error outside the per-file loop returns a failed TaskItem under the
                // untranslated folder name instead of throwing, so GetLogs keeps going.
                return new TaskItem
                {
                    Name = fromDirectory,
                    Passed = false,
                    Value = "RollUpProULogsTask.CopyFiles1 error " + fromDirectory + " " + e.GetType().Name + " " + e.Message,
                };
            }
        }

        /// <summary>
        /// Age-filtered copy: it takes every file under the translated folder whose last write time
        /// falls within hoursOld hours of now and copies it flat into toDirectory, overwriting any
        /// file of the same name.
        /// </summary>
        private TaskItem CopyFiles(string fromDirectory, string toDirectory, int hoursOld, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            try
            {
                _logManager.WriteDebug("      CopyFiles fromDirectory=" + fromDirectory);
                var logdirectory = _environmentVariableTranslator.Replace(fromDirectory);
                // A missing source folder is reported as passed with a short n/a value.
                if (!Directory.Exists(logdirectory))
                {
                    return new TaskItem
                    {
                        Name = logdirectory,
                        Passed = true,
                        Value = "logdirectory=n/a"
                    };
                }

                //get all files/folders in this directory
                var files = new List<string>();
                // The * pattern lists all files. With AllDirectories, subfolder files are included
                // and later flattened by file name.
                _safeFilesystemSearch.GetFiles(logdirectory, "*", searchOption, files);

                _logManager.WriteDebug("         files.CountTotal=" + files.Count);
                //filter out only files that were modified within hoursOld hours.
                var hoursAgo = DateTime.Now.AddHours(-hoursOld);
                // The cutoff is computed once in local time. For example, with hoursOld 120 a file
                // written six days ago is dropped and one written four days ago is kept.
                files = files.Where(delegate (string file)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    return fileInfo.LastWriteTime >= hoursAgo;
                }).ToList();
                _logManager.WriteDebug("         files.CountLessThan{0}Hours={1}", hoursOld, files.Count);

                //copy the remaning files to the rollup directory.
                foreach (var file in files)
                {
                    var newFilePath = Path.Combine(toDirectory, Path.GetFileName(file));
                    // Since only a file name is appended, this is toDirectory itself. It is
                    // created here if it is missing, which covers UserLogs and other targets.
                    var newDirectoryPath = Path.GetDirectoryName(newFilePath) ?? "";
                    if (!Directory.Exists(newDirectoryPath))
                    {
                        Directory.CreateDirectory(newDirectoryPath);
                    }

                    _logManager.WriteDebug("copying file '" + file + "' to '" + newFilePath + "'");
                    try
                    {
                        // Overwriting means that, of same-named files from different subfolders,
                        // the last one copied is kept.
                        File.Copy(file, newFilePath, true);
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteDebug("Failed to copy " + newFilePath + " " + e.GetType().Name + " " + e.Message);
                    }
                }

                // Here the count is of files that passed the age filter, which includes any whose
                // copy failed.
                return new TaskItem
                {
                    Name = logdirectory,
                    Passed = true,
                    Value = $"{files.Count} files found"
                };
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("RollUpProULogsTask.CopyFiles2 error " + e.GetType().Name + " " + e.Message);
                return new TaskItem
                {
                    Name = fromDirectory,
                    Passed = false,
                    Value = "RollUpProULogsTask.CopyFiles2 error " + fromDirectory + " " + e.GetType().Name + " " + e.Message,
                };
            }
        }

        /// <summary>
        /// Runs a WQL query in root\CIMV2 and returns CSV text: a header line of the requested
        /// property names, then one line per object in the same column order.
        /// </summary>
        string QueryWMI(string query, string desiredProperties)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            try
            {
                string propertyNamesToCollect = desiredProperties;
                // Splits on commas only, so property names must not contain commas and keep their
                // header order.
                string[] propertyNames = propertyNamesToCollect.Split(',');

                stringBuilder.AppendLine(propertyNamesToCollect);

                // Only ManagementException is caught around the query. The searcher is not in a
                // using block.
                ManagementObjectSearcher wmiData = new ManagementObjectSearcher(@"root\CIMV2", query);

                foreach (ManagementObject wmiObject in wmiData.Get())
                {
                    string wmiLine = string.Empty;
                    foreach (string s in propertyNames)
                    {
                        try
                        {
                            // Any property that is missing, or whose value is null and so fails on
                            // ToString, falls into the catch below.
                            wmiLine += wmiObject[s].ToString() + ",";
                        }
                        catch
                        {
                            // An unreadable property leaves an empty field, keeping every row the
                            // same column count as the header.
                            wmiLine += ",";
                        }
                    }
                    // Drops the trailing comma. Each property adds at least one character, so the
                    // line is never empty when at least one name was given.
                    string wmiLineValue = wmiLine.Remove(wmiLine.Length - 1, 1);

                    stringBuilder.AppendLine(wmiLineValue);
                }
            }
            catch (ManagementException ex)
            {
                _logManager.WriteDebug("An error occurred while querying for WMI data: " + ex.Message);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Recursively lists every task in a Task Scheduler folder and its subfolders as CSV rows.
        /// Every call starts with the header, and the recursion strips that header from each
        /// subfolder result before appending it.
        /// </summary>
        string ProcessTaskFolder(TaskScheduler.ITaskFolder taskFolder)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.AppendLine("Path, Name, LastRunTime, NextRunTime");

            // The hidden flag makes hidden tasks part of the listing too.
            var tasks = taskFolder.GetTasks((int)TaskScheduler._TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);

            //Get tasks
            for (int taskNum = 1; taskNum <= tasks.Count; taskNum++)
            {
                // Task Scheduler COM collections are indexed from 1, hence the loop from 1 through
                // Count.
                var task = tasks[taskNum];
                var thisTaskPath = task.Path;
                var thisTaskName = task.Name;
                string lastRunTime;
                try
                {
                    lastRunTime = task.LastRunTime.ToShortDateString();
                }
                catch (Exception)
                {
                    lastRunTime = "n/a";
                }
                string nextRunTime;
                try
                {
                    nextRunTime = task.NextRunTime.ToShortDateString();
                }
                catch (Exception)
                {
                    nextRunTime = "n/a";
                }

                stringBuilder.AppendLine(thisTaskPath + "," + thisTaskName + "," + lastRunTime + "," + nextRunTime);
            }

            // Flag 0 asks for all direct subfolders. Deeper levels are reached through the
            // recursive call.
            var subFolders = taskFolder.GetFolders(0);

            //process sub folders
            for (int folderNumber = 1; folderNumber <= subFolders.Count; folderNumber++)
            {
                var subFolderResult = ProcessTaskFolder(subFolders[folderNumber]);
                // Removes the subfolder's header by taking the text after the first newline. For
                // example "Path, Name, ...\r\nrowA\r\n" becomes "rowA\r\n".
                stringBuilder.Append(subFolderResult.Substring(subFolderResult.IndexOf(Environment.NewLine) + Environment.NewLine.Length));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Connects to the local Task Scheduler service with the current credentials and writes the
        /// whole task tree, starting at the root folder, to the given file path.
        /// </summary>
        void ParseScheduleTasks(string pathToLogDir)
        {
            TaskScheduler.ITaskService taskService = new TaskScheduler.TaskScheduler();
            // Connect must precede GetFolder. Failure to connect throws to the caller, and no
            // catch exists down to ExecuteCheck.
            taskService.Connect();

            // The root folder is named by a single backslash. Its result already includes the
            // single header row.
            var stuff = ProcessTaskFolder(taskService.GetFolder(@"\"));
            File.WriteAllText(pathToLogDir, stuff);
        }
    }
}
