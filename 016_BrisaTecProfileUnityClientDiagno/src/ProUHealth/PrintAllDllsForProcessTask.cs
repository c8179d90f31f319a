/*
 * Lists the modules loaded into each process named in PrintAllDllsForProcessTaskSettings, and
 * flags processes that are not running or whose modules come from an excluded company.
 * ExecuteCheck takes one snapshot of running processes, matches each configured name through
 * GetProcess, and hands each match to GetDlls. GetDlls builds one TaskItem with a text block per
 * module. All items go into a single TaskResult, and the group is cleared, refilled and tallied on
 * each call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.ProUHealthSettings;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    public class PrintAllDllsForProcessTask : ITask
    {
        private readonly TaskGroup group = null;

        public PrintAllDllsForProcessTask()
        {
            TaskCategory = Category.ProUHealth;
            group = new TaskGroup();
            Name = GetType().Name;
            group.Name = Name;
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        public TaskGroup ExecuteCheck()
        {
            group.Tasks.Clear();
            // Get a complete list of active processes.
            var processList = Process.GetProcesses();
            // Verify that it exists; then proceed to diagnostic suite
            var processesToCheck = PrintAllDllsForProcessTaskSettings.Settings.Processes.Split(',');
            var taskResult = new TaskResult();
            taskResult.Name = "DLLs For Process";
            foreach (var processName in processesToCheck)
            {
                Process process = GetProcess(processList, processName);
                if (process != null) {
                    taskResult.Results.Add(GetDlls(process));
                } 
                else
                {
                    taskResult.Results.Add(new TaskItem()
                    {
                        Name = processName,
                        Passed = false,
                        Value = string.Empty
                    });
                    // One missing process marks the whole TaskResult failed as well as its own
                    // item.
                    taskResult.Passed = false;
                }
            }
            group.Tasks.Add(taskResult);

            Utilities.TallyResults(group);

            return group;
        }

        private TaskItem GetDlls(Process theprocess)
        {
            TaskItem retVal = new TaskItem();
            retVal.Name = theprocess.ProcessName;

            ProcessModuleCollection modules;
            try
            {
                // Reading Modules can throw, for example when the process cannot be opened; the
                // item then fails with a message and no module list.
                modules = theprocess.Modules;
            }
            catch (Exception)
            {
                retVal.Value = "Unable to Process Information about Process: " + retVal.Name;
                retVal.Passed = false;
                return retVal;
            }

            // Iterate all DLLs associated with process.
            foreach (ProcessModule _pm in modules)
            {
                string module = string.Empty;
                string version = string.Empty;
                string company = string.Empty;
                string filename = string.Empty;
                try
                {
                    if (_pm.ModuleName != null)
                        module = _pm.ModuleName;

                    if (_pm.ModuleName != null && _pm.FileVersionInfo != null)
                        version = _pm.FileVersionInfo.FileVersion;

                    if (_pm.ModuleName != null && _pm.FileVersionInfo != null)
                        company = _pm.FileVersionInfo.CompanyName;

                    if (_pm.ModuleName != null && _pm.FileVersionInfo != null)
                        filename = _pm.FileVersionInfo.FileName;

                    // Each module adds four lines plus a blank line: name, file version, company
                    // and file name. A null field from FileVersionInfo is written as an empty
                    // line.
                    retVal.Value +=
                        string.Format("{0}" +
                            Environment.NewLine +
                            "{1}" +
                            Environment.NewLine +
                            "{2}" +
                            Environment.NewLine +
                            "{3}" +
                            Environment.NewLine +
                            Environment.NewLine, module, version, company, filename);

                    // Excluded is a comma-separated list matched as case-sensitive substrings of
                    // the company name; for example, an entry "abc" matches a company "xabcx" and
                    // fails the item.
                    if (!string.IsNullOrEmpty(company))
                    {
                        var excluded = PrintAllDllsForProcessTaskSettings.Settings.Excluded;
                        if (!string.IsNullOrEmpty(excluded))
                        {
                            foreach (var exclude in excluded.Split(','))
                            {
                                if (_pm.FileVersionInfo.CompanyName.Contains(exclude))
                                {
                                    // GetDlls only ever sets Passed to false; when nothing fails,
                                    // the item keeps TaskItem's default value.
                                    retVal.Passed = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure on one module appends a note, without a line break, and moves on
                    // to the next module.
                    retVal.Value +=
                        string.Format("Unable to Process Information about Dll: " + module);
                    retVal.Passed = false;
                }
            }
            return retVal;
        }

        private Process GetProcess(Process[] list, string name)
        {
            // Exact, case-sensitive match. When several instances share a name, the first in the
            // snapshot is used, and null means the process is not running.
            return list.Where(x => x.ProcessName == name).FirstOrDefault();

        }
    }
}
