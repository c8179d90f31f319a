/*
 * Reports whether the crash-dump folder under ProgramData holds any files and keeps a copy of the
 * newest one in the diagnostic working folder. The constructor creates
 * C:\Windows\Temp\DiagnosticTempFolder\CrashDumps up front and stores that path in
 * _crashDumpsLogDir, which ExecuteCheck later copies into. ExecuteCheck counts the files in the
 * folder and all its subfolders and copies the one with the latest write time. It returns one
 * result with a single item that fails when any file was found; a missing or empty folder passes.
 */
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using System.Collections.Generic;
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class MemoryDumpTask : ITask
    {
        private readonly IConfigureComputer _configureComputer;
        private readonly IDiagnosticManager _manager;
        private readonly IRegistryManager _regManager;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly IFilesystemSearch _filesystemSearch;
        private readonly ILogManager _logManager;
        private readonly TaskGroup group;
        /// <summary>
        /// Set once, in the constructor. ExecuteCheck does not recreate the folder, so if the
        /// folder was removed in the meantime the copy fails and is only logged.
        /// </summary>
        private String _crashDumpsLogDir;

        /// <summary>
        /// The working folders are created here, so an IO error while creating them surfaces from
        /// construction rather than from ExecuteCheck.
        /// </summary>
        public MemoryDumpTask(ILogManager logManager)
        {
            TaskCategory = Category.ProUHealth;
            this.group = new TaskGroup();
            this.Name = this.GetType().Name;
            this.group.Name = this.Name;
            this._logManager = logManager;
            CreateCrashDumpsLogPath();
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        public TaskGroup ExecuteCheck()
        {
            // Clearing stops a reused group from collecting one memory-dump result per run.
            group.Tasks.Clear();
            TaskResult taskResult = new TaskResult()
            {
                Name = DiagToolResources.MemoryDumps,
                Description = DiagToolResources.MemoryDumpDes,
            };
            try
            {
                String crashDumpsPath = Environment.ExpandEnvironmentVariables("%programdata%\\Renvetor\\Flexapp\\CrashDumps");

                bool crashDumpsPathExists = Directory.Exists(crashDumpsPath);
                int fileCount = 0;
                string mostRecentFilePath = null;

                if (crashDumpsPathExists)
                {
                    // Searching all subdirectories means nested dump files count too. For example,
                    // two files at the top and three in a subfolder give a fileCount of 5.
                    var files = Directory.GetFiles(crashDumpsPath, "*", SearchOption.AllDirectories);
                    fileCount = files.Length;

                    if (fileCount > 0)
                    {
                        // Find most recent file based on LastWriteTime
                        mostRecentFilePath = files
                            .OrderByDescending(f => new FileInfo(f).LastWriteTime)
                            .FirstOrDefault();
                        
                        // Copy most recent file to the crash dumps log folder
                        if (!string.IsNullOrEmpty(mostRecentFilePath) && File.Exists(mostRecentFilePath))
                        {
                            try
                            {
                                // Only the file name is kept, so the copy lands flat in the
                                // working folder. Because of the overwrite flag, it replaces an
                                // earlier copy with the same name.
                                string destPath = Path.Combine(_crashDumpsLogDir, Path.GetFileName(mostRecentFilePath));
                                _logManager.WriteDebug("Copying most recent dump file from '" + mostRecentFilePath + "' to '" + destPath + "'");
                                File.Copy(mostRecentFilePath, destPath, true);
                                _logManager.WriteDebug("Successfully copied dump file to working directory");
                            }
                            catch (Exception copyEx)
                            {
                                _logManager.WriteDebug("Failed to copy dump file: " + copyEx.GetType().Name + " " + copyEx.Message);
                                // Continue even if copy fails - don't break the diagnostic
                            }
                        }
                    }
                }

                var taskItem = new TaskItem();
                if (crashDumpsPathExists && fileCount > 0)
                {
                    // Fail the test if files are found
                    taskItem.Passed = false;
                    taskItem.Name = "Memory Dump Files";
                    taskItem.Value = string.Format("CrashDumps contains {0} files. Most recent: {1}", fileCount, mostRecentFilePath != null ? Path.GetFileName(mostRecentFilePath) : "N/A");
                }
                else
                {
                    // Pass the test if directory doesn't exist or is empty
                    taskItem.Passed = true;
                    taskItem.Name = "Memory Dump Files";
                    taskItem.Value = "CrashDumps contains 0 files";
                }
                taskResult.Results = new List<TaskItem>() { taskItem };
            }

            catch (Exception e)
            {
                // Reached when expanding the path, listing the folder or ranking the files throws.
                // The item is added to whatever Results list the new TaskResult started with,
                // since the assignment above did not run.
                TaskItem taskItem = new TaskItem();
                taskItem.Passed = false;
                taskItem.Name = DiagToolResources.MemoryDumpsException;
                taskItem.Value = e.Message;
                taskResult.Results.Add(taskItem);
                taskResult.Passed = false;
            }
            group.Tasks.Add(taskResult);
            Utilities.TallyResults(group);
            return group;
        }

        /// <summary>
        /// The log line is written only when the CrashDumps folder did not exist yet. Both
        /// existence checks let repeated construction run without error when the folders are
        /// already there.
        /// </summary>
        private void CreateCrashDumpsLogPath()
        {
            // Create the working directory
            string workDir = "C:\\Windows\\Temp\\DiagnosticTempFolder";
            if (!Directory.Exists(workDir))
            {
                Directory.CreateDirectory(workDir);
            }
            
            // Use CrashDumps folder for storing copied dump files
            _crashDumpsLogDir = Path.Combine(workDir, "CrashDumps");
            if (!Directory.Exists(_crashDumpsLogDir))
            {
                Directory.CreateDirectory(_crashDumpsLogDir);
                _logManager.WriteDebug("CRASH DUMPS LOG FOLDER CREATED: " + _crashDumpsLogDir);
            }
        }

    }
}
