/*
 * Reports profile disk configuration from the client settings and, in VHD mode, checks that the
 * servers holding the disks can be reached. ExecuteCheck resets the DiskMode and profileDiskPaths
 * fields, then calls ProfileDiskSettings. That method lists the disk mode and each configuration
 * group's compression, format, size, path, folder permissions and assignments while filling those
 * two fields. Only afterwards does ExecuteCheck read them: when DiskMode is exactly "VHD", it
 * takes the first segment of each path as a server name and adds a ping section and a tracert
 * section. Every exit path tallies the group in a finally block.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.DomainHealthSettings;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings;
using BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth;
using BrisaTec.ProfileUnity.Client.Diagnostic.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    public class ProfileDiskTask : ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly TaskGroup _group = null;
        private readonly IRegistryManager _regManager;
        private readonly IClientSettingsManager _clientSettingsManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Filled by ProfileDiskSettings with one VirtualDiskPath per configuration group, in group
        /// order, and read by ExecuteCheck afterwards.
        /// </summary>
        List<string> profileDiskPaths;
        /// <summary>
        /// Set from the client settings; it stays empty when none are found, which skips the server
        /// checks.
        /// </summary>
        string DiskMode;

        public ProfileDiskTask(IDiagnosticManager diagnosticManager, IRegistryManager regManager, IEnvironmentVariableTranslator environmentVariableTranslator, IClientSettingsManager clientSettingsManager, ILogManager logManager)
        {
            TaskCategory = Category.ProUHealth;
            Name = GetType().Name;
            _group = new TaskGroup() { Name = Name };
            _diagnosticManager = diagnosticManager;
            _regManager = regManager;
            _environmentVariableTranslator = environmentVariableTranslator;
            _clientSettingsManager = clientSettingsManager;
            _logManager = logManager;
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        public TaskGroup ExecuteCheck()
        {

            var taskResult = new TaskResult()
            {
                Name = "ProfileDisk Settings",
                Description = "ProfileDisk Settings"
            };

            // Cleared here because the same group object is returned from every call.
            _group.Tasks.Clear();
            _group.Tasks.Add(taskResult);

            var taskItemName = "ProfileDisk Setting";

            try
            {
                // Both fields must be reset before ProfileDiskSettings runs, since it appends to
                // profileDiskPaths and may leave DiskMode untouched.
                profileDiskPaths = new List<string>();
                DiskMode = string.Empty;
                taskResult.Results.AddRange(ProfileDiskSettings(taskItemName));
                // Case-sensitive exact match; any other mode, or an empty one, returns only the
                // settings section.
                if (DiskMode == "VHD")
                {
                    taskResult = new TaskResult()
                    {
                        Name = "ProfileDisk Paths",
                        Description = "ProfileDisk Paths"
                    };
                    if (profileDiskPaths != null)
                    {
                        // process the rest
                        taskResult = new TaskResult()
                        {
                            Name = "ProfileDisk Server Ping",
                            Description = "ProfileDisk Server Ping"
                        };
                        _group.Tasks.Add(taskResult);
                        taskItemName = "Pinging ProfileDisk Server";
                        // The server is the first segment after any leading backslashes:
                        // \\fs01\vhds\%username% gives "fs01", a local path like D:\VHD gives
                        // "D:", and an empty path gives an empty name.
                        List<string> serverNames = profileDiskPaths.Select(path => path.TrimStart(new char[] { '\\' }).Split(new char[] { '\\' })[0]).ToList();
                        if (serverNames != null)
                        {
                            // The counter advances only for non-empty names, so item numbers stay
                            // consecutive. Paths that share a server are pinged once per path.
                            int i = 1;
                            foreach (var server in serverNames)
                            {
                                if (!string.IsNullOrEmpty(server))
                                {
                                    _logManager.WriteDebug("Pinging SERVER: " + server);
                                    // Uses the threshold from PingLogOnTaskSettings. PingTask
                                    // returns a collection of items, while TracertTask below
                                    // returns one.
                                    taskResult.Results.AddRange(DomainHealth.Common.PingTask(taskItemName + " " + i.ToString(), server, ConfigSettings.DomainHealthSettings.PingLogOnTaskSettings.Settings.Threshold, _diagnosticManager));
                                    i++;
                                }
                            }
                            taskResult = new TaskResult()
                            {
                                Name = "ProfileDisk Server Tracert",
                                Description = "ProfileDisk Server Tracert"
                            };
                            _group.Tasks.Add(taskResult);
                            taskItemName = "Tracert ProfileDisk Server";
                            // Numbering restarts at 1 so each tracert item lines up with the ping
                            // item for the same server.
                            i = 1;
                            foreach (var server in serverNames)
                            {
                                _logManager.WriteDebug("Tracert SERVER: " + server);
                                if (!string.IsNullOrEmpty(server))
                                {
                                    taskResult.Results.Add(DomainHealth.Common.TracertTask(taskItemName + " " + i.ToString(), server, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.MaxHops, ConfigSettings.MiscSettings.TracertLogOnTaskSettings.Settings.Timeout, _diagnosticManager));
                                    i++;
                                }
                            }
                        }
                        else
                        {
                            taskResult.Results.Add(new TaskItem() { Name = "Servers", Passed = false, Value = "error: servers=n/a" });
                        }
                    }
                    else
                    {
                        taskResult.Results.Add(new TaskItem() { Name = "ProfileDisk Paths", Passed = false, Value = "error: profiledisk paths=n/a" });
                    }
                }
                return _group;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above lands as a failed item in the TaskResult most
                // recently assigned to taskResult. The item is named after the stage in
                // taskItemName and carries the exception type, message and stack trace.
                taskResult.Results.Add(new TaskItem
                {
                    Name = taskItemName,
                    Passed = false,
                    Value = "error: " + ex.GetType().Name + " " + ex.Message + "\r\n" + ex.StackTrace
                });

                return _group;
            }
            finally
            {
                // Runs on both returns; _group is a reference, so the tally made here is visible
                // in the object the caller receives.
                Utilities.TallyResults(_group);
            }
        }

        /// <summary>
        /// Builds the settings items and, as side effects, sets DiskMode and appends each group's
        /// path to profileDiskPaths; none of the items set Passed.
        /// </summary>
        private List<TaskItem> ProfileDiskSettings(string taskItemName)
        {
            List<TaskItem> results = new List<TaskItem>();
            try
            {
                var clientSettings = DomainHealth.Common.GetClientSettings(_clientSettingsManager, _regManager, _logManager);

                if (clientSettings != null)
                {
                    // DiskMode is assigned before the group loop. If an exception stops the loop
                    // partway, the caller still sees the mode and the paths gathered so far, while
                    // the items built here are replaced by the error item.
                    DiskMode = clientSettings.DiskMode;
                    results.Add(new TaskItem()
                    {
                        Name = taskItemName + " Disk Mode",
                        Value = clientSettings.DiskMode
                    });
                    var i = 1;
                    // Item names carry the group index and, for assignments, a per-group index
                    // that restarts at 1. For example, the size entry of the second group is
                    // "ProfileDisk Setting Config Group (2) Size (GB)".
                    foreach (var group in clientSettings.Groups)
                    {
                        results.Add(new TaskItem()
                        {
                            Name = taskItemName + " Config Group (" + i.ToString() + ") Compression",
                            Value = group.VirtualDiskCompression
                        });
                        results.Add(new TaskItem()
                        {
                            Name = taskItemName + " Config Group (" + i.ToString() + ") Format",
                            Value = group.VirtualDiskFormat
                        });
                        results.Add(new TaskItem()
                        {
                            Name = taskItemName + " Config Group (" + i.ToString() + ") Size (GB)",
                            Value = group.VirtualDiskSizeInGb
                        });
                        results.Add(new TaskItem()
                        {
                            Name = taskItemName + " Config Group (" + i.ToString() + ") Path",
                            Value = group.VirtualDiskPath
                        });
                        results.Add(new TaskItem()
                        {
                            Name = taskItemName + " Config Group (" + i.ToString() + ") Permissions",
                            Value = GetACLPermissions(group.VirtualDiskPath)
                        });
                        var j = 1;
                        foreach (var assignment in group.Assignments)
                        {
                            results.Add(new TaskItem()
                            {
                                Name = taskItemName + " Config Group (" + i.ToString() + ") Assignment (" + j.ToString() + ")",
                                Value = "Name: " + assignment.Name + " | Sid: " + assignment.Sid
                            });
                            j++;
                        }
                        profileDiskPaths.Add(group.VirtualDiskPath);
                        i++;
                    }
                }
                else
                {
                    // Null settings give one failed item, and DiskMode stays empty, so
                    // ExecuteCheck adds no server checks.
                    return new List<TaskItem>
                    {
                        new TaskItem{
                            Name = taskItemName,
                            Passed = false,
                            Value = "No ClientSettings Found"
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // Returns the same failed item as for missing settings; only the debug log keeps
                // the exception message.
                _logManager.WriteDebug("GetProfileDiskSettings Broke: " + ex.Message);
                return new List<TaskItem> {
                        new TaskItem{
                            Name = taskItemName,
                            Passed = false,
                            Value = "No ClientSettings Found"
                        }
                    };
            }
            return results;
        }

        /// <summary>
        /// ACL Permissions come out looking like this:

        ///\\server\share
        ///Domain\cloud user - Special
        ///List Folder / Read Data - Allow
        ///Execute File - Allow
        ///Synchronize - Allow
        ///Create Files / Write Data - Allow
        ///Create Folders / Append Data - Allow
        ///Write Attributes - Allow
        ///Write Extended Attributes - Allow
        ///Delete Subfolders and Files - Allow
        ///Delete - Allow
        ///Read Permissions - Allow
        ///Change Permissions - Allow
        ///Take Ownership - Allow
        ///Read Attributes - Allow
        ///Read Extended Attributes - Allow
        ///ACL_SELF_RELATIVE
        /// </summary>
        private string GetACLPermissions(string vhdPath)
        {
            string val = string.Empty;

            try
            {
                _logManager.WriteDebug("Get ProfileDisk Permissions: " + vhdPath);
                // Paths starting with S3: in any letter case are treated as cloud paths and get no
                // ACL lookup.
                if (!vhdPath.ToUpper().StartsWith(@"S3:"))
                {
                    // The parent folder is taken before environment variables are expanded, so
                    // \\fs01\vhds\%username% gives \\fs01\vhds. A null path, or a root with no
                    // parent, throws and is reported as an error string.
                    var folder = Directory.GetParent(vhdPath).FullName;
                    folder = System.Environment.ExpandEnvironmentVariables(folder);
                    _logManager.WriteDebug("Getting Permissions on this folder: " + folder);
                    val = _diagnosticManager.GetUserRights(folder);
                }
                else
                {
                    val = "No Permissions Cloud Path";
                }
            }
            catch (Exception ex)
            {
                val = "Error getting Permissions: " + ex.GetType().Name + " " + ex.Message;
            }
            return val;
        }

        /// <summary>
        /// This is a file write in the ProfileDisk Path
        /// </summary>
        private List<TaskItem> WriteFileToPath(string taskItemName, List<string> paths)
        {
            try
            {

                var results = new List<TaskItem>();
                int i = 1;
                // For each path, the folder is created if missing, a small testfile.txt is written
                // and later deleted in the finally block, and an item numbered from 1 records the
                // path.
                foreach (var path in paths)
                {
                    var sampleFile = System.IO.Path.Combine(path, "testfile.txt");
                    try
                    {
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        File.WriteAllText(sampleFile, "test");
                        results.Add(new TaskItem
                        {
                            Name = taskItemName + " " + i.ToString(),
                            Value = path
                        });
                    }
                    finally
                    {
                        // Deletion runs even when the write fails, but any folder created above is
                        // left in place.
                        if (File.Exists(sampleFile))
                        {
                            File.Delete(sampleFile);
                        }
                    }
                    i++;
                }
                return results;
            }
            catch (Exception ex)
            {
                // An exception from any path ends the loop and replaces every item gathered so far
                // with this single failed item.
                return new List<TaskItem>()
                {
                    new TaskItem
                    {
                        Name = taskItemName,
                        Passed = false,
                        Value = "error: " + ex.GetType().Name + " " + ex.Message + "\r\n" + ex.StackTrace
                    }
                };
            }
        }
    }
}
