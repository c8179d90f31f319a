/*
 * Finds the INI configuration files that the registry and filesystem search point to, copies them
 * to a fixed diagnostic folder and reports the filter settings each file holds. ExecuteCheck
 * clears the reused group, copies the files, then parses temporary copies into one result of
 * filter items. A null file list, or any exception in the filter step, turns that result into a
 * single failed item carrying the message. GetIniFilePermissions pairs each file with its
 * user-rights text and a read-open check.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.IO.Compression;
using System.Management;
using BrisaTec.Sys.Io.Cloud;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class INITask : ITask
    {
        private readonly IConfigureComputer _configureComputer;
        private readonly IDiagnosticManager _manager;
        private readonly IRegistryManager _regManager;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly IFilesystemSearch _filesystemSearch;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Created once in the constructor and returned by every ExecuteCheck call. A caller
        /// holding an earlier return will see its contents cleared and refilled on the next run.
        /// </summary>
        private readonly TaskGroup group;

        public INITask(IRegistryManager regManager, IRegistryConfigurationManager registryConfigurationManager, IDiagnosticManager manager, IConfigureComputer configureComputer, IFilesystemSearch filesystemSearch, ICloudFileSystemReadOnly fileSystem, ILogManager logManager)
        {
            TaskCategory = Category.ProUHealth;
            this.group = new TaskGroup();
            this.Name = this.GetType().Name;
            this.group.Name = this.Name;
            this._regManager = regManager;
            this._registryConfigurationManager = registryConfigurationManager;
            this._manager = manager;
            this._configureComputer = configureComputer;
            this._fileSystem = fileSystem;
            this._filesystemSearch = filesystemSearch;
            this._logManager = logManager;

        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        /// <summary>
        /// Clearing first keeps repeated runs from stacking results in the shared group, so
        /// TallyResults runs over exactly one result.
        /// </summary>
        public TaskGroup ExecuteCheck()
        {
            group.Tasks.Clear();
            TaskResult permissionsTask = new TaskResult()
            {
                Name = DiagToolResources.INIPermissions,
                Description = DiagToolResources.INIPermissionsDes,
            };

            TaskResult filterTask = new TaskResult()
            {
                Name = DiagToolResources.INIFilters,
                Description = DiagToolResources.INIFiltersDes,
            };

            try
            {
                // The INI files are copied before the filters are read, so a file that fails to
                // parse still reaches the bundle; CopyInis does not change filterTask, so the null
                // check afterwards still concerns only the filter lookup.
                CopyInis();
                filterTask.Results = GetFiltersEnabled();
                // A null list means GetIniFiles found no INI path. Throwing here sends that case
                // through the same catch, which reports the message "INIPath Not Found".
                if (filterTask.Results == null)
                {
                    throw new Exception("INIPath Not Found");
                }
            }
            catch (Exception e)
            {
                // A fresh result is needed because Results may just have been set to null. The
                // failed item then stands alone in the new result.
                filterTask = new TaskResult()
                {
                    Name = DiagToolResources.INIFilters,
                    Description = DiagToolResources.INIFiltersDes,
                };
                TaskItem taskItem = new TaskItem();
                taskItem.Passed = false;
                taskItem.Name = DiagToolResources.INIException;
                taskItem.Value = e.Message;
                filterTask.Results.Add(taskItem);
                filterTask.Passed = false;

            }
            group.Tasks.Add(filterTask);
            Utilities.TallyResults(group);
            return group;
        }

        /// <summary>
        /// Downloads each INI to %TEMP%\tempFileNamesAndPaths only if no file of that name is
        /// already there. It then records the user-rights text for the original path and marks the
        /// item passed once that path opens for reading. Any exception ends the loop and is only
        /// logged, so the returned list holds only the files checked before the failure. A null
        /// file list returns null.
        /// </summary>
        private List<TaskItem> GetIniFilePermissions()
        {
            var taskItems = new List<TaskItem>();
            try
            {
                var iniPath = Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);
                if (iniPath == null)
                {
                    return null;
                }
                string tempIniFolderPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "tempFileNamesAndPaths");
                if (!Directory.Exists(tempIniFolderPath))
                {
                    Directory.CreateDirectory(tempIniFolderPath);
                }

                foreach (var path in iniPath)
                {
                    _logManager.WriteDebug("Getting Ini Permissions on: " + path);
                    var name = _fileSystem.Path.GetFileName(path);
                    var downloadPath = Path.Combine(tempIniFolderPath, name);
                    if (!File.Exists(downloadPath))
                    {
                        _fileSystem.File.Download(path, downloadPath, true);
                    }
                    var taskItem = new TaskItem();
                    taskItem.Name = path;
                    taskItem.Value = _manager.GetUserRights(path);
                    // Passed is set only inside the using statement. If the open throws, the item
                    // is never added.
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        taskItem.Passed = true;

                    taskItems.Add(taskItem);
                }
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("GetIniFilePermissions Broke: " + e.Message);
            }

            return taskItems;
        }

        /// <summary>
        /// For every INI path, downloads a fresh copy over any earlier one and parses its
        /// configurations. Each configuration yields two items: "Enable Filter" with the flag's
        /// text, and "Filter" with "True" when a filter object is present. Two files with three
        /// configurations each give twelve items. Passed is not set on any of these items.
        /// </summary>
        private List<TaskItem> GetFiltersEnabled()
        {
            var taskItems = new List<TaskItem>();
            try
            {
                var iniPath = Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);
                if (iniPath == null)
                {
                    return null;
                }
                string tempIniFolderPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "tempFileNamesAndPaths");
                if (!Directory.Exists(tempIniFolderPath))
                {
                    Directory.CreateDirectory(tempIniFolderPath);
                }

                foreach (var path in iniPath)
                {
                    _logManager.WriteDebug("Getting Filters From Ini File: " + path);
                    var name = _fileSystem.Path.GetFileName(path);
                    var downloadPath = Path.Combine(tempIniFolderPath, name);
                    _fileSystem.File.Download(path, downloadPath, true);
                    var configs = _configureComputer.GetConfigurations(downloadPath);

                    foreach (Configuration config in configs)
                    {
                        TaskItem taskItem = new TaskItem();
                        taskItem.Name = "Enable Filter";
                        taskItem.Value = config.EnableFilter.ToString();
                        taskItems.Add(taskItem);

                        taskItem = new TaskItem();
                        taskItem.Name = "Filter";
                        if (config.Filter == null)
                            taskItem.Value = "False";
                        else
                            taskItem.Value = "True";
                        taskItems.Add(taskItem);
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("GetFiltersEnabled Broke: " + e.Message);
                // Rethrown after logging so that ExecuteCheck reports the error as a failed item
                // instead of a partial filter list.
                throw;
            }

            return taskItems;
        }

        /// <summary>
        /// Copies each INI into C:\Windows\Temp\DiagnosticTempFolder\IniFiles, inside the working
        /// folder MemoryDumpTask also creates, overwriting earlier copies. It returns null when no
        /// INI path is found and otherwise an empty list. Errors are logged without rethrowing, so
        /// a failed copy does not stop the filter step that follows.
        /// </summary>
        private List<TaskItem> CopyInis()
        {
            var taskItems = new List<TaskItem>();
            try
            {
                var iniPath = Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);
                if (iniPath == null)
                {
                    return null;
                }
                string tempIniFolderPath = "C:\\Windows\\Temp\\DiagnosticTempFolder\\IniFiles";
                if (!Directory.Exists(tempIniFolderPath))
                {
                    Directory.CreateDirectory(tempIniFolderPath);
                }
                foreach (var path in iniPath)
                {
                    _logManager.WriteDebug("Getting Ini File: " + path);
                    var name = _fileSystem.Path.GetFileName(path);
                    // INI files with the same name from different folders collide here, and only
                    // the last one found is kept.
                    var downloadPath = Path.Combine(tempIniFolderPath, name);
                    _fileSystem.File.Download(path, downloadPath, true);
                }
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("GetFiltersEnabled Broke: " + e.Message);
            }

            return taskItems;
        }
    }
}
