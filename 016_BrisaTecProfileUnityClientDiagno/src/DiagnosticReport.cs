/*
 * Runs a set of diagnostic tasks chosen on the command line, writes their results as HTML or JSON
 * reports into a fixed temporary working folder, and zips that folder into a bundle under %TEMP%.
 * Run parses the flags and may relaunch the program elevated. It shows a start box, then hands off
 * to RunDiagnostics, which runs the tasks, builds the reports and zips the folder. The task
 * runners fill two shared lists: _taskGroups holds report content and _treeBranches feeds the HTML
 * menu built by CreateTree. IntializeReportFileNameAndPath must set the report paths before any
 * report writer uses them, and every message box is found again by its shared caption. Run ends in
 * a finally block that deletes the temporary folders and exits the process.
 */
namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    #region

    using BrisaTec.ProfileUnity.Client.Diagnostic.HtmlHelpers;
    using BrisaTec.ProfileUnity.Client.Framework.Common;
    using BrisaTec.ProfileUnity.Client.Framework.Compression;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
    using BrisaTec.ProfileUnity.Client.Module.MessageBox;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// Entry point of a diagnostic run; the result lists only grow, since nothing in the class
    /// clears them, and Run ends the whole process when it finishes.
    /// </summary>
    public class DiagnosticReport : IDiagnostic
    {
        #region Fields

        /// <summary>
        /// Static, and rewritten on every read of WorkingDirectory, so it only ever holds the last
        /// computed path.
        /// </summary>
        private static string _workingDirectory;
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _cmdManager;
        /// <summary>
        /// Used only by ExecuteElevated to start the elevated copy of the program.
        /// </summary>
        private readonly ITriggerExeCommand _command;
        /// <summary>
        /// Primary zip writer; when it throws, the zip steps fall back to
        /// System.IO.Compression.ZipFile.
        /// </summary>
        private readonly ICompressionManager _compressionManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Kept in the order given to the constructor, which is the order RunAllTasks and
        /// RunTasksByCategory execute them.
        /// </summary>
        private readonly List<ITask> _tasks;
        /// <summary>
        /// One result group per executed task; read by the HTML and JSON writers and by the console
        /// JSON output.
        /// </summary>
        private readonly List<TaskGroup> _taskGroups = new List<TaskGroup>();
        /// <summary>
        /// Flat tree entries from every executed task, each stamped with its task's category so
        /// CreateTree can regroup them into folders.
        /// </summary>
        private readonly List<TreeItem> _treeBranches = new List<TreeItem>();
        private CommandLineArgs _cmdArgs;
        /// <summary>
        /// This field and the two below are set by IntializeReportFileNameAndPath and stay null
        /// until it runs.
        /// </summary>
        private string _reportFileNameAndPath;
        private string _reportFileNameAndPathGpResult;
        private string _reportFileNameAndPathGpResultText;
        /// <summary>
        /// The caption also serves as the key by which AutoClosingMessageBox finds, disables and
        /// closes windows, so every box shown here uses it.
        /// </summary>
        private const string DiagCaption = "Renvetor Diagnostic Tool";
        private static readonly string startMessage = "The Renvetor Diagnostic Tool is running, please wait...";

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Only stores the dependencies; nothing is read or run until Run is called.
        /// </summary>
        public DiagnosticReport(List<ITask> tasks, ITriggerExeCommand command, IAppPaths appPaths, ICommandLineManager cmdManager, ICompressionManager compressionManager, ILogManager logManager)
        {
            this._tasks = tasks;
            this._command = command;
            this._appPaths = appPaths;
            this._cmdManager = cmdManager;
            this._compressionManager = compressionManager;
            this._logManager = logManager;
        }

        #endregion

        #region Public Properties

        public string WorkingDirectory
        {
            get
            {
                // Each read rebuilds the same fixed path and logs it, so every use in
                // RunDiagnostics adds a log line; this is the same folder Run's finally block
                // deletes.
                _workingDirectory = Path.Combine(@"C:\Windows\Temp", "DiagnosticTempFolder");
                _logManager.WriteDebug("The _workingDirectory is " + _workingDirectory);

                return _workingDirectory;
            }

        }

        #endregion

        #region Public Methods and Operators

        public void Run(string[] args)
        {
            try
            {
                this._logManager.WriteDebug("Diagnostic.Run start");

                // parse/map command line flags into a class
                _cmdArgs = new CommandLineArgs();
                // Flags are mapped onto the fresh _cmdArgs instance, which every later step reads.
                new CommandLineArgsManager().Map(args, _cmdArgs);
                this._logManager.WriteDebug("Diagnostic.Run args parsed");

                // Checked against the raw array as well, so either short spelling turns help on.
                if (args.Contains("/h") || args.Contains("/?"))
                    this._cmdArgs.Help = true;

                if (_cmdArgs.Help) // was help requested?
                {
                    // Help only writes to the debug log; after the return the finally block still
                    // deletes the temp folders and exits.
                    Help();

                    return; // DONE
                }

                this._logManager.WriteDebug("starting");

                this._logManager.WriteDebug("args=");
                _cmdArgs.Print(this._logManager);

                this._logManager.WriteDebug("settings=");

                this._logManager.WriteDebug("env=");
                this._logManager.WriteDebug("   CurrentDirectory  = " + Directory.GetCurrentDirectory());

                var isProcessElevated = UacHelper.IsProcessElevated;
                this._logManager.WriteDebug("   IsProcessElevated = " + isProcessElevated);

                // && binds tighter than ||, so this relaunches when Elevate is set and the process
                // is not elevated, or when ForceElevate is set regardless; if the trigger
                // executable is missing, the run continues in the current process.
                if (this._cmdArgs.Elevate && !isProcessElevated || this._cmdArgs.ForceElevate)
                {
                    if (File.Exists(_appPaths.BrisatecUserAppTriggerExe))
                    {
                        this._logManager.WriteDebug("relaunching with elevated privileges");

                        // Once the elevated copy is started this process does no diagnostics of
                        // its own; it returns into the finally block, which exits.
                        this.ExecuteElevated(args);
                        this._logManager.WriteDebug("finished (b)");
                        return;
                    }

                }

                if (this._cmdArgs.Silent)
                {
                    this._logManager.WriteDebug("/Silent flag was used, will not display starting message box.");
                    this._logManager.WriteDebug("startMessage : " + startMessage);
                }
                else
                {
                    // Show is started on a pool thread so this thread can carry on with the
                    // diagnostics while the box is up.
                    System.Threading.Tasks.Task.Run(() => AutoClosingMessageBox.Show(startMessage, DiagCaption, MessageBoxButtons.OK, MessageBoxIcon.Information, 0, _logManager));

                    // Gives the box time to appear before DisableOkButton looks it up by caption.
                    Thread.Sleep(200);
                    // With OK disabled the start box stays up until ShowCompletionAndWait or the
                    // error path closes it by caption.
                    AutoClosingMessageBox.DisableOkButton(DiagCaption, _logManager);
                }

                this.RunDiagnostics(isProcessElevated);

                this._logManager.WriteDebug("finished (b)");
            }
            catch (Exception ex)
            {
                this._logManager.WriteDebug(ex.GetType().Name + " " + ex.Message + " " + ex.StackTrace);
                // Only the exception type and message reach the user; the stack trace goes to the
                // debug log above.
                string errorMessage = "The Renvetor Diagnostic Tool experienced an error." + Environment.NewLine +
                    "The error was '" + ex.GetType().Name + "' '" + ex.Message + "'";

                if (this._cmdArgs.Silent)
                {
                    this._logManager.WriteDebug("/Silent flag was used, will not display error message box.");
                    this._logManager.WriteDebug("errorMessage : " + errorMessage);
                }
                else
                {
                    this._logManager.WriteDebug("Cleaning up any open messageboxes.");
                    // The start box is closed first, then polled for up to 20 × 100 ms = 2 s, so
                    // the error box does not share the caption with a still-open start box.
                    AutoClosingMessageBox.CloseWindowWithCaption(DiagCaption, this._logManager);
                    var waitForCloseCount = 0;
                    while (AutoClosingMessageBox.IsCaptionWindowAlive(DiagCaption) && waitForCloseCount < 20)
                    {
                        Thread.Sleep(100);
                        waitForCloseCount++;
                    }
                    AutoClosingMessageBox.Show(errorMessage, DiagCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, 0, _logManager);
                }

                System.Diagnostics.Debug.WriteLine(ex.ToString());
                // The exception is rethrown, but the finally block's Environment.Exit(0) ends the
                // process before it leaves Run, so the exit code is 0 even after a failure.
                throw ex;
            }
            finally
            {
                // Recursive delete removes the reports and collected files; the zip bundle was
                // written under %TEMP%, outside this folder, so it survives.
                var tempFolderPath = Path.Combine(@"C:\Windows\Temp", "DiagnosticTempFolder");
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }

                string tempPath = Environment.ExpandEnvironmentVariables(@"%TEMP%");
                // A second folder under %TEMP% is removed too; nothing in this class writes to it.
                string pathForTempFile = Path.Combine(tempPath, "tempFileNamesAndPaths");
                if (Directory.Exists(pathForTempFile))
                {
                    Directory.Delete(pathForTempFile, true);
                }

                // LPT-45049 - Always exit the process when we are done
                Environment.Exit(0);
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// Picks and runs tasks, writes the chosen report, collects XML files, zips the working
        /// folder and reports where the bundle went; the HTML case returns early, while every other
        /// report value shares the lower flow.
        /// </summary>
        private void RunDiagnostics(bool isProcessElevated)
        {
            // LPT-21/Defect#67170 - heat up the WMI cache from a non-elevated process to avoid problems with elevation mode vs. non-elevation mode
            if (!isProcessElevated)
                Thread.Sleep(TimeSpan.FromSeconds(10));

            // Category wins over Task; Task must equal "All" exactly (case-sensitive), so "all"
            // goes to RunTasks as a name list; if neither flag is set no task runs and the reports
            // are built from empty lists.
            if (_cmdArgs.Category != null)
            {
                this._logManager.WriteDebug("running tasks by category");
                this.RunTasksByCategory(_cmdArgs.Category);
            }
            else if (_cmdArgs.Task == "All")
            {
                this._logManager.WriteDebug("running all tasks");
                this.RunAllTasks();
            }
            else if (_cmdArgs.Task != null)
            {
                this._logManager.WriteDebug("running specific tasks");
                this.RunTasks(_cmdArgs.Task);
            }


            // Exact, case-sensitive match; "Json", "None" or any other value skips this block and
            // continues below it.
            if (_cmdArgs.Report == "Html")
            {
                _logManager.WriteDebug("creating GPResult html report");
                // GPResult files go into the Reports subfolder of the working folder, so they are
                // zipped along with the main report.
                this.CreateGpResultReport();

                this._logManager.WriteDebug("creating html report");
                // This second call recomputes all three paths with a fresh timestamp; the GPResult
                // files already written keep the names from the earlier call.
                IntializeReportFileNameAndPath(false, _cmdArgs.ReportPath);
                this.CreateHtmlReport(_reportFileNameAndPath);
                // Runs after the reports so the copied XML files land in the same folder and join
                // the bundle.
                this.CollectFlexAppXmlFiles();

                // A bundle is made only when at least one file exists anywhere under the working
                // folder, subfolders included.
                if (Directory.Exists(WorkingDirectory) && Directory.GetFiles(WorkingDirectory, "*", SearchOption.AllDirectories).Length > 0)
                {
                    this._logManager.WriteDebug("found Files (a) to zip in " + WorkingDirectory);

                    if (Directory.Exists(Path.Combine(WorkingDirectory, "Logs")))
                    {
                        // The Logs subfolder is dropped before zipping so it is not part of the
                        // archive.
                        Directory.Delete(Path.Combine(WorkingDirectory, "Logs"), true);
                    }

                    var logFileNameAndPath = this._logManager.LogFileNameAndPath;
                    var logFileNameAndPathWork = Path.Combine(WorkingDirectory, Path.GetFileName(logFileNameAndPath));
                    this._logManager.WriteDebug("flushing, then copying diagnostic (a) log '" + logFileNameAndPath + "' to '" + logFileNameAndPathWork + "'");
                    // Flushing first makes the copied log hold everything logged up to this point;
                    // lines written afterwards are not in the bundle.
                    this._logManager.Flush();

                    File.Copy(logFileNameAndPath, logFileNameAndPathWork, true);

                    string tempPath = Environment.ExpandEnvironmentVariables(@"%TEMP%");
                    // The name is the date part followed by the time of day; a run at 14:05:09
                    // ends the name in _140509.zip.
                    string zipName = $"BrisaTec_ProfileUnity_Client_Diagnostic_{DateTime.Now.ToString("yyyyMMdd")}_{DateTime.Now.ToString("HHmmss")}.zip";

                    var fileNameAndPath = Path.Combine(tempPath, zipName);
                    // /OutputFile replaces the whole destination path, folder and file name, and
                    // only this HTML branch reads it.
                    if (!string.IsNullOrEmpty(_cmdArgs.OutputFile))
                    {
                        this._logManager.WriteDebug("/OutputFile is not empty, will use it");
                        fileNameAndPath = _cmdArgs.OutputFile;
                    }

                    // The parent folder is created when missing so the compressor has somewhere to
                    // write, e.g. for an /OutputFile in a new folder.
                    var outputPath = Directory.GetParent(fileNameAndPath).FullName;
                    if (!Directory.Exists(outputPath))
                    {
                        this._logManager.WriteDebug("fileNameAndPath parent directory does not exist, creating");
                        Directory.CreateDirectory(outputPath);
                    }

                    // An existing file of the same name is removed so the archive is written from
                    // scratch.
                    if (File.Exists(fileNameAndPath))
                    {
                        this._logManager.WriteDebug("fileNameAndPath already exists, deleting");
                        File.Delete(fileNameAndPath);
                    }

                    this._logManager.WriteDebug("Compressing files (a) from  " + WorkingDirectory + " to " + fileNameAndPath);
                    try
                    {
                        this._compressionManager.CompressDirectory(WorkingDirectory, fileNameAndPath, OutArchiveFormat.Zip, BrisaTec.ProfileUnity.Client.Framework.Compression.CompressionLevel.Normal, true);
                    }
                    catch (Exception ex)
                    {
                        this._logManager.WriteDebug("Compression (a) failed with " + ex.GetType().Name + " " + ex.Message + ".  Trying again with alternate zip library");
                        // Fallback with the library's default settings, writing to the same
                        // destination.
                        ZipFile.CreateFromDirectory(WorkingDirectory, fileNameAndPath);
                    }

                    string completionMessage = $"The Renvetor Diagnostic Tool has completed.{Environment.NewLine}Please find the complete diagnostic bundle at:{Environment.NewLine}{Environment.NewLine}{fileNameAndPath}";
                    if (_cmdArgs.Silent)
                    {
                        this._logManager.WriteDebug("/Silent flag was used, will not display message box.");
                        this._logManager.WriteDebug("message was : " + completionMessage);
                    }
                    else
                    {
                        // Closes the start box and then shows where the bundle was written.
                        ShowCompletionAndWait(completionMessage);
                    }
                }
                else
                {
                    this._logManager.WriteDebug("Cant find files (a) in working directory to zip in " + WorkingDirectory);
                    if (!_cmdArgs.Silent)
                        ShowCompletionAndWait("The Renvetor Diagnostic Tool has completed." + Environment.NewLine + "No diagnostic bundle was created (no files were collected in the working directory).");
                }

                // /Silent overrides /LaunchReport, so no browser opens in a silent run.
                if (!_cmdArgs.Silent)
                {
                    if (_cmdArgs.LaunchReport)
                    {
                        this._logManager.WriteDebug("launching html report");
                        try
                        { 
                            // The report is copied to %TEMP% and opened from there, since the
                            // Reports folder is deleted at the end of the run. A failure to open it
                            // is only logged.
                            var launchFileNameAndPath = Path.Combine(Environment.ExpandEnvironmentVariables(@"%TEMP%"), Path.GetFileName(_reportFileNameAndPath));
                            File.Copy(_reportFileNameAndPath, launchFileNameAndPath, true);
                            // Process.Start on a file path opens it with whatever program Windows
                            // associates with .html.
                            Process.Start(launchFileNameAndPath);
                        }
                        catch(Exception)
                        {
                            this._logManager.WriteDebug("Cannot Open Html Report");
                        }
                    }
                }

                this._logManager.WriteDebug("finished (a)");
                // Returning here keeps the HTML run from reaching the JSON and zip steps below.
                return;
            }
            else if (_cmdArgs.Report == "Json")
            {
                this._logManager.WriteDebug("creating json report");
                // JSON report path; with any value other than Html or Json no report file is
                // written, but the XML collection and zip steps below still run.
                IntializeReportFileNameAndPath(true, _cmdArgs.ReportPath);
                this.CreateJsonReport(_reportFileNameAndPath);
            }

            // The report's JSON goes to standard out.
            if (this._cmdArgs.JsonConsoleOutput)
            {
                // The markers go to the debug log only; the JSON itself goes to standard out
                // between them.
                this._logManager.WriteDebug("**begin json**");
                Console.WriteLine(Utilities.ToJson(_taskGroups));
                this._logManager.WriteDebug("***end json***");
            }

            // In this path the XML collection runs even when no report was written, so a None run
            // can still produce a bundle.
            this.CollectFlexAppXmlFiles();

            // Same steps as the HTML branch, except that the destination is always the timestamped
            // name under %TEMP% and no parent folder is created; /OutputFile is not read here.
            if (Directory.Exists(WorkingDirectory) && Directory.GetFiles(WorkingDirectory, "*", SearchOption.AllDirectories).Length > 0)
            {
                this._logManager.WriteDebug("found Files (b) to zip in " + WorkingDirectory);
                if (Directory.Exists(Path.Combine(WorkingDirectory, "Logs")))
                {
                    Directory.Delete(Path.Combine(WorkingDirectory, "Logs"), true);
                }

                var logFileNameAndPath = this._logManager.LogFileNameAndPath;
                var logFileNameAndPathWork = Path.Combine(WorkingDirectory, Path.GetFileName(logFileNameAndPath));
                this._logManager.WriteDebug("flushing, then copying diagnostic (b) log '" + logFileNameAndPath + "' to '" + logFileNameAndPathWork + "'");
                this._logManager.Flush();

                File.Copy(logFileNameAndPath, logFileNameAndPathWork, true);

                string tempPath = Environment.ExpandEnvironmentVariables(@"%TEMP%");
                string zipName = $"BrisaTec_ProfileUnity_Client_Diagnostic_{DateTime.Now.ToString("yyyyMMdd")}_{DateTime.Now.ToString("HHmmss")}.zip";
                var fileNameAndPath = Path.Combine(tempPath, zipName);
                if (File.Exists(fileNameAndPath))
                {
                    this._logManager.WriteDebug("fileNameAndPath already exists, deleting");
                    File.Delete(fileNameAndPath);
                }
                
                this._logManager.WriteDebug("Compressing files (b) from  " + WorkingDirectory + " to " + fileNameAndPath);
                try
                {
                    this._compressionManager.CompressDirectory(WorkingDirectory, fileNameAndPath, OutArchiveFormat.Zip, BrisaTec.ProfileUnity.Client.Framework.Compression.CompressionLevel.Normal, true);
                }
                catch (Exception ex)
                {
                    this._logManager.WriteDebug("Compression (b) failed with " + ex.GetType().Name + " " + ex.Message + ".  Trying again with alternate zip library");
                    // Fallback with the library's default settings, writing to the same
                    // destination.
                    ZipFile.CreateFromDirectory(WorkingDirectory, fileNameAndPath);
                }

                // In a silent run the bundle path is not logged here, unlike the HTML branch.
                if (!_cmdArgs.Silent)
                {
                    string completionMessage = $"The Renvetor Diagnostic Tool has completed.{Environment.NewLine}Please find the complete diagnostic bundle at:{Environment.NewLine}{Environment.NewLine}{fileNameAndPath}";
                    ShowCompletionAndWait(completionMessage);
                }
            }
            else
            {
                // When nothing was collected no archive is written and the user only gets the
                // completion box.
                this._logManager.WriteDebug("Cant find files in working directory (b) to zip in " + WorkingDirectory);
                if (!_cmdArgs.Silent)
                    ShowCompletionAndWait("The Renvetor Diagnostic Tool has completed." + Environment.NewLine + "No diagnostic bundle was created (no files were collected in the working directory).");
            }
        }

        /// <summary>
        /// Closes the startup info box, waits briefly for it to close, then shows the completion message.
        /// </summary>
        private void ShowCompletionAndWait(string message)
        {
            // Targets the start box by the shared caption.
            AutoClosingMessageBox.CloseWindowWithCaption(DiagCaption, this._logManager);
            var waitForCloseCount = 0;
            // Waits for at most 20 × 100 ms = 2 s, then shows the new box even if the old one is
            // still alive.
            while (AutoClosingMessageBox.IsCaptionWindowAlive(DiagCaption) && waitForCloseCount < 20)
            {
                Thread.Sleep(100);
                waitForCloseCount++;
            }
            AutoClosingMessageBox.Show(message, DiagCaption, MessageBoxButtons.OK, MessageBoxIcon.Information, 0, _logManager);
        }

        /// <summary>
        /// Copies every .xml file under a fixed source folder, recursively, into a subfolder of the
        /// working folder while keeping the relative layout; a failed file is logged and skipped,
        /// any other error is logged, and nothing propagates to the caller.
        /// </summary>
        private void CollectFlexAppXmlFiles()
        {
            try
            {
                const string sourceDir = @"C:\F\W";
                var targetDir = Path.Combine(WorkingDirectory, "FlexAppXMLs");

                this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Checking for XML files in '{sourceDir}'");

                // A missing source folder means nothing is created in the working folder, so it
                // does not by itself make a bundle.
                if (!Directory.Exists(sourceDir))
                {
                    this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Source directory '{sourceDir}' does not exist, skipping");
                    return;
                }

                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                    this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Created target directory '{targetDir}'");
                }

                // The search covers all subfolders, so nested XML files are included.
                var xmlFiles = Directory.GetFiles(sourceDir, "*.xml", SearchOption.AllDirectories);
                this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Found {xmlFiles.Length} XML file(s) in '{sourceDir}'");

                var copiedCount = 0;
                foreach (var xmlFile in xmlFiles)
                {
                    try
                    {
                        // Compute path relative to sourceDir to preserve subdirectory structure
                        var relativePath = Uri.UnescapeDataString(
                            new Uri(sourceDir + Path.DirectorySeparatorChar)
                                .MakeRelativeUri(new Uri(xmlFile)).ToString())
                            .Replace('/', Path.DirectorySeparatorChar);
                        // For example C:\F\W\a\b.xml gives the relative path a\b.xml and is copied
                        // to the target subfolder as a\b.xml; unescaping turns Uri escapes such as
                        // %20 back into spaces.
                        var targetFile = Path.Combine(targetDir, relativePath);
                        var targetFileDir = Path.GetDirectoryName(targetFile);

                        // Nested subfolders are created on demand before the copy.
                        if (!string.IsNullOrEmpty(targetFileDir) && !Directory.Exists(targetFileDir))
                        {
                            Directory.CreateDirectory(targetFileDir);
                        }

                        // Overwrite is on, so an existing file of the same name is replaced.
                        File.Copy(xmlFile, targetFile, true);
                        copiedCount++;
                        this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Copied '{xmlFile}' to '{targetFile}'");
                    }
                    catch (Exception copyEx)
                    {
                        // One failing file does not stop the others; the summary below counts only
                        // successful copies.
                        this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Failed to copy '{xmlFile}': {copyEx.GetType().Name} {copyEx.Message}");
                    }
                }

                this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Successfully copied {copiedCount} of {xmlFiles.Length} XML file(s) to '{targetDir}'");
            }
            catch (Exception ex)
            {
                this._logManager.WriteDebug($"CollectFlexAppXmlFiles: Error collecting XML files: {ex.GetType().Name} {ex.Message} {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Recursive directory copy; File.Copy is called without overwrite, so an existing target
        /// file throws and the copy stops there.
        /// </summary>
        private void CopyDir(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            foreach (var file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));

            foreach (var directory in Directory.GetDirectories(sourceDir))
                this.CopyDir(directory, Path.Combine(targetDir, Path.GetFileName(directory)));
        }

        /// <summary>
        /// Starts a new copy of this program elevated with rewritten arguments; the trigger
        /// executable is checked again and its absence throws.
        /// </summary>
        private void ExecuteElevated(string[] args)
        {
            if (!File.Exists(this._appPaths.BrisatecUserAppTriggerExe))
            {
                throw new Exception($"{this._appPaths.BrisatecUserAppTriggerExe} was not found");
            }

            // The executable is looked for beside the entry assembly; if the directory is null the
            // empty fallback leaves a bare file name.
            var exe = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? "", @"BrisaTec.ProfileUnity.Client.Diagnostic.exe");

            var newArgs = new List<string>(args);
            // A flag is removed along with a following "true"; for example
            // ["/Elevate","true","/Task","All"] becomes ["/Task","All"].
            var rm1 = newArgs.IndexOf("/Elevate");
            if (rm1 >= 0)
            {
                if (newArgs.Count > rm1 + 1 && newArgs[rm1 + 1] == "true")
                {
                    newArgs.RemoveAt(rm1 + 1);
                }

                newArgs.RemoveAt(rm1);
            }

            // The same rewrite for /ForceElevate, so the child does not get the force flag either.
            var rm2 = newArgs.IndexOf("/ForceElevate");
            if (rm2 >= 0)
            {
                if (newArgs.Count > rm2 + 1 && newArgs[rm2 + 1] == "true")
                {
                    newArgs.RemoveAt(rm2 + 1);
                }

                newArgs.RemoveAt(rm2);
            }

            // With Elevate false and no ForceElevate, the child's elevation check in Run is false
            // and it runs the diagnostics instead of relaunching again; the example above ends as
            // ["/Task","All","/Elevate","false"].
            newArgs.Add("/Elevate");
            newArgs.Add("false");

            // Arguments are joined with single spaces, and an argument containing spaces is
            // wrapped in double quotes so the child sees it as one argument.
            var arguments = string.Join(" ", newArgs.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a).ToArray());

            // The launch is handed to the trigger command and this method returns right away.
            this._command.RunElevatedAsync(exe, arguments, false);
        }

        /// <summary>
        /// Runs the named tasks in the order listed.
        /// </summary>
        private void RunTasks(string tasks)
        {
            // Empty entries are dropped, so "A,,B" yields ["A","B"]; a name listed twice runs
            // twice.
            string[] taskNames = tasks.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < taskNames.Length; i++)
            {
                string taskName = taskNames[i];
                // Matching ignores case and takes the first task of that name; an unknown name is
                // only logged and the rest still run.
                var task = this._tasks.FirstOrDefault(x => x.Name.Equals(taskName, StringComparison.InvariantCultureIgnoreCase));
                if (task == null)
                {
                    this._logManager.WriteDebug("invalid task name = " + taskName);
                }
                else
                {
                    this._logManager.WriteDebug("   task = " + task.Name);
                    var result = task.ExecuteCheck();

                    foreach (var x in HtmlHelper.CreateTreeBranch(result))
                    {
                        // The category is stamped from the task itself so CreateTree files the
                        // branch under that task's folder.
                        x.category = task.TaskCategory;
                        _treeBranches.Add(x);
                    }

                    this._taskGroups.Add(result);
                }
            }
        }

        private void RunTasksByCategory(string category)
        {
            // Enum.Parse ignores case here; a name that is not a Category throws
            // ArgumentException, which ends the run through Run's catch.
            Category cat = (Category)Enum.Parse(typeof(Category), category, true);

            // Matching tasks run in the list's order; ToList takes a snapshot before any task
            // runs.
            foreach (var task in this._tasks.Where(x => x.TaskCategory == cat).ToList())
            {
                this._logManager.WriteDebug("   category = " + task.Name);
                var result = task.ExecuteCheck();
                foreach (var x in HtmlHelper.CreateTreeBranch(result))
                {
                    x.category = task.TaskCategory;
                    _treeBranches.Add(x);
                }

                this._taskGroups.Add(result);
            }
        }

        private void RunAllTasks()
        {
            // There is no per-task catch, so an exception from any task ends the whole run through
            // Run's catch.
            foreach (var task in this._tasks)
            {
                this._logManager.WriteDebug("   task = " + task.Name);
                var result = task.ExecuteCheck();
                foreach (var x in HtmlHelper.CreateTreeBranch(result))
                {
                    x.category = task.TaskCategory;
                    _treeBranches.Add(x);
                }
                this._taskGroups.Add(result);
            }
        }

        /// <summary>
        /// Runs gpresult twice: /H makes gpresult write the HTML file itself, while /v output is
        /// captured and saved as text; every failure is only logged so the diagnostic report still
        /// gets built.
        /// </summary>
        private void CreateGpResultReport()
        {
            try
            {
                // Sets the GPResult paths; the empty path argument and json false give the .html
                // and .txt names.
                IntializeReportFileNameAndPath(false, String.Empty);

                string standardOutput;
                string standardError = string.Empty;

                // This string is only used in the log; the actual call passes program and
                // arguments separately.
                var cmd = "gpresult /H \"" + _reportFileNameAndPathGpResult + "\"";
                _logManager.WriteDebug("GpResult command: " + cmd);

                this._cmdManager.Run("gpresult", "/H \"" + _reportFileNameAndPathGpResult + "\"", out standardOutput, out standardError);
                
                _logManager.WriteDebug("GPResult standardOutput: " + standardOutput);
                _logManager.WriteDebug("GPResult standardError: " + standardError);

                // Add gpresult plain text report
                string standardOutputText;
                string standardErrorText = string.Empty;

                var cmdText = "gpresult /v";
                // The log shows a redirection form, but the text is captured in memory and written
                // by the code below.
                _logManager.WriteDebug("GpResult text command: " + cmdText + " > " + _reportFileNameAndPathGpResultText);

                this._cmdManager.Run("gpresult", "/v", out standardOutputText, out standardErrorText);

                _logManager.WriteDebug("GPResult(text) standardOutput: " + standardOutputText);
                _logManager.WriteDebug("GPResult(text) standardError: " + standardErrorText);

                // Empty output writes no text file; an older file of the same name is removed
                // before writing.
                if (!String.IsNullOrEmpty(standardOutputText))
                {
                    if (File.Exists(_reportFileNameAndPathGpResultText))
                    {
                        File.Delete(_reportFileNameAndPathGpResultText);
                    }

                    File.WriteAllText(_reportFileNameAndPathGpResultText, standardOutputText);
                    _logManager.WriteDebug("GpResult text report created at " + _reportFileNameAndPathGpResultText);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("CreateGpResultReport error name   : " + ex.GetType().Name);
                _logManager.WriteDebug("CreateGpResultReport error message: " + ex.Message);
                _logManager.WriteDebug("CreateGpResultReport error trace  : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The menu JSON from CreateTree and the task groups are rendered by HtmlHelper; deleting
        /// first means the append-mode writer starts on an empty file.
        /// </summary>
        private void CreateHtmlReport(string fileNameAndPath)
        {
            var html = HtmlHelper.GenerateHtmlReport(this.CreateTree(), this._taskGroups);

            if (File.Exists(fileNameAndPath))
                File.Delete(fileNameAndPath);

            using (StreamWriter sw = new StreamWriter(fileNameAndPath, true))
            {
                sw.WriteLine(html);
            }
            _logManager.WriteDebug("Html report created at " + fileNameAndPath);
        }

        private void CreateJsonReport(string fileNameAndPath)
        {
            // Same delete-then-append pattern as the HTML writer, so the file holds only this
            // run's JSON.
            if (File.Exists(fileNameAndPath))
                File.Delete(fileNameAndPath);

            using (StreamWriter sw = new StreamWriter(fileNameAndPath, true))
            {
                sw.WriteLine(Utilities.ToJson(this._taskGroups));
            }
            _logManager.WriteDebug("Json report created at " + fileNameAndPath);
        }

        private void IntializeReportFileNameAndPath(bool json, string path)
        {
            // Reports is created under the working folder when missing, so every report lands
            // inside the zipped folder.
            string reportsPath = Path.Combine(WorkingDirectory, "Reports");
            if (!Directory.Exists(reportsPath))
            {
                Directory.CreateDirectory(reportsPath);
            }

            // The json flag sets the extension for both this name and the GPResult name below,
            // e.g. a run at 14:05:09 gives a Report name ending _140509.json; the text GPResult
            // file always ends in .txt.
            _reportFileNameAndPath = Path.Combine(reportsPath, $"BrisaTec_ProfileUnity_Client_Diagnostic_Report_{DateTime.Now.ToString("yyyyMMdd")}_{DateTime.Now.ToString("HHmmss")}.{(json ? "json" : "html")}");
            _reportFileNameAndPathGpResult = Path.Combine(reportsPath, $"BrisaTec_ProfileUnity_Client_Diagnostic_GPResult_{DateTime.Now.ToString("yyyyMMdd")}_{DateTime.Now.ToString("HHmmss")}.{(json ? "json" : "html")}");
            _reportFileNameAndPathGpResultText = Path.Combine(reportsPath, $"BrisaTec_ProfileUnity_Client_Diagnostic_GPResult_{DateTime.Now.ToString("yyyyMMdd")}_{DateTime.Now.ToString("HHmmss")}.txt");
        }

        /// <summary>
        /// Groups the tree branches into one folder item per Category, in the enum's declaration
        /// order, and returns the folder items serialized to JSON and joined by commas.
        /// </summary>
        private string CreateTree()
        {
            var menuTree = new StringBuilder();
            var families = new StringBuilder();
            var folderChild = new TreeItem();
            var filesJson = string.Empty;

            foreach (Category cat in Enum.GetValues(typeof(Category)).Cast<Category>())
            {
                // menuTree stays empty until after the loop, so this test is true for every
                // category and each category starts with a fresh folder item.
                if (!menuTree.ToString().Contains(cat.ToString()))
                {
                    folderChild = new TreeItem
                    {
                        isFolder = true,
                        title = Utilities.GetEnumDescription(cat),
                        category = cat
                    };
                }

                foreach (var fileName in _treeBranches.Where(x => x.category == cat).ToList())
                {
                    // One branch with class "nick" is enough to mark its folder, and the mark
                    // stays once set.
                    if (fileName.addClass == "nick")
                    {
                        folderChild.addClass = "nick";
                    }

                    var fileChild = new FolderChild
                    {
                        title = fileName.title
                    };

                    if (fileName.addClass == "nick")
                    {
                        fileChild.addClass = "nick";
                    }

                    folderChild.children.Add(fileChild);
                }

                // Categories with no branches are left out of the tree.
                if (folderChild.children.Count > 0)
                {
                    var jsonString = Utilities.ToJson(folderChild);
                    // The serializer writes the key as "addclass"; it is rewritten to "addClass"
                    // in the output.
                    jsonString = jsonString.Replace("\"addclass\"", "\"addClass\"");

                    families.Append(jsonString);
                    families.Append(",");
                }
            }

            filesJson = families.ToString();
            if (filesJson.Length > 0)
            {
                // Drops the trailing comma: "{A},{B}," becomes "{A},{B}"; the result is not
                // wrapped in brackets.
                filesJson = filesJson.Substring(0, filesJson.Length - 1);
                menuTree.Append(filesJson);
            }

            return menuTree.ToString();
        }

        /// <summary>
        /// The help text goes to the debug log, not the console.
        /// </summary>
        private void Help()
        {
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("Runs diagnostics to aid in ProfileUnity troubleshooting.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("BrisaTec.ProfileUnity.Client.Diagnostic.exe Command Line Flags");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Elevate");
            this._logManager.WriteDebug("      bool, true(default), false.");
            this._logManager.WriteDebug("      Relaunches this program with elevated privledges (if the process is not already elevated).");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /ForceElevate");
            this._logManager.WriteDebug("      bool, true, false(default).");
            this._logManager.WriteDebug("      Relaunches this program with elevated privledges (regardless of current elevation).");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Category");
            this._logManager.WriteDebug("      string, null(default) or <<categoryname>>.");
            this._logManager.WriteDebug("      Runs just <<categoryName>> diagnostics.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("         Valid Categories");

            // Resource keys starting with "Option_" but not ending in "Task" are listed as
            // categories, in the order the resource set yields them.
            var rm = DiagToolResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            foreach (DictionaryEntry entry in rm)
            {
                if (entry.Key.ToString().StartsWith("Option_") && !entry.Key.ToString().EndsWith("Task"))
                {
                    this._logManager.WriteDebug("            " + entry.Value);
                }
            }

            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Task");
            this._logManager.WriteDebug("      string, All(default), <<taskname>> or comma separated <<taskname>,<taskname2>,<taskname3>,etc.>.");
            this._logManager.WriteDebug("      Runs All tasks, single <<taskname>>, or multiple comma separated <<taskname>,<taskname2>,<taskname3>> diagnostic.");
            this._logManager.WriteDebug("         Valid Tasks");

            // Task names are listed alphabetically, independent of the order the tasks run in.
            foreach (var task in this._tasks.OrderBy(x => x.Name))
            {
                this._logManager.WriteDebug("            " + task.Name);
            }

            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Wait");
            this._logManager.WriteDebug("      true or false(default).");
            this._logManager.WriteDebug("      Program will wait for input before exiting.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Report");
            this._logManager.WriteDebug("      string, Html(default), Json, or None.");
            this._logManager.WriteDebug("      The type of report to generate.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /ReportPath");
            this._logManager.WriteDebug("      string, null(default).");
            this._logManager.WriteDebug("      The path where the report file will be written. Blank=working directory.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /LaunchReport");
            this._logManager.WriteDebug("      boolean false(default) or true.");
            this._logManager.WriteDebug("      Launches browser to view html report.  Only works with html.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /JsonConsoleOutput");
            this._logManager.WriteDebug("      boolean true or false(default).");
            this._logManager.WriteDebug("      Writes Json output to standard out.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Help /? /h");
            this._logManager.WriteDebug("      Displays this text.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /Silent");
            this._logManager.WriteDebug("      boolean false(default) or true.");
            this._logManager.WriteDebug("      App will not popup any message boxes or launch the a browser window.");
            this._logManager.WriteDebug("");
            this._logManager.WriteDebug("   /OutputFile");
            this._logManager.WriteDebug("      string defaults to ???.");
            this._logManager.WriteDebug("      Override the default file name and path of the resulting file.");
        }

        #endregion

    }
}
