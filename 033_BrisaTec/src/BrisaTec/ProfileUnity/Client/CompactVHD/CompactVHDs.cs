/*
 * Runs one command-line pass over virtual disk files. Run first checks that no other copy is
 * running and that the EULA was accepted, then acts in exactly one mode: delete .BK backups, store
 * an encrypted SMTP password, or do a full compaction pass. The compaction pass cleans the work
 * directory and checks that vhd.exe can be started. It then calls GetFilesToCompact, CompactFiles
 * and GenerateReport in that order, and all three share the _filesToCompact list. vhd.exe also
 * runs as a child process to find parent/child disk chains and to detach leftover work disks.
 * Files that are skipped or fail keep an ErrorDesc, and that text shows up in the summary that is
 * logged, optionally emailed and optionally posted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Run drives all the work through the injected settings and log managers. Individual files are
    /// compacted by ICompactOneFile instances resolved from the Ninject kernel.
    /// </summary>
    internal class CompactVHDs : ICompactVHDs
    {
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Stays null until GetFilesToCompact assigns it. CompactFiles, GenerateReport and the
        /// stats post all read it afterwards, so they must run after that call.
        /// </summary>
        private List<CompactableFileInfo> _filesToCompact;

        public CompactVHDs(ILogManager logManager, ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
        }

        [LogAttribute]
        public virtual void Run()
        {            
            // Counts processes whose name matches the entry executable, and this process is one of
            // them. A count above 1 therefore means another instance is running.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() > 1)
            {
                _logManager.WriteError("Another copy of CompactVHD is currently running");
                return;
            }

            // Without acceptance, Run only prints where the EULA is and stops. FindFileUpTree
            // throws when the file is not found, and the catch turns that into a message.
            if (!_settingsManager.AcceptEULA)
            {
                _logManager.WriteError("You must indicate your acceptance of the");
                _logManager.WriteError("End User License Agreement by using the");
                _logManager.WriteError("/AcceptEULA option.");
                _logManager.WriteError("");

                try
                {
                    var f = FindFileUpTree("eula.rtf");
                    _logManager.WriteError("The licensing agreement can be found in:");
                    _logManager.WriteError(f);
                }                
                catch (Exception)
                {
                    _logManager.WriteError("*** EULA.RTF file not found");
                }

                return;
            }

            // Erase mode deletes only *.VHD.BK and *.VHDX.BK files, recursively. It uses
            // BackupPath when that is set and otherwise VHDDir, then exits without compacting
            // anything.
            if (_settingsManager.EraseBK)
            {
                if (string.IsNullOrWhiteSpace(_settingsManager.VHDDir) && string.IsNullOrWhiteSpace(_settingsManager.BackupPath))
                {
                    throw new Exception("When using /EraseBK true, you must also specify /VHDDir or /BackupPath");
                }
                
                var dir = _settingsManager.VHDDir;
                if (!string.IsNullOrWhiteSpace(_settingsManager.BackupPath))
                {
                    dir = _settingsManager.BackupPath;
                }

                var workfiles = new List<string>();
                workfiles.AddRange(Directory.GetFiles(dir, "*.VHD.BK", SearchOption.AllDirectories));
                workfiles.AddRange(Directory.GetFiles(dir, "*.VHDX.BK", SearchOption.AllDirectories));

                _logManager.WriteInfo("Deleting {0} BK files...", workfiles.Count());
                foreach (var fn in workfiles)
                {
                    _logManager.WriteInfo("Deleting {0}", fn);
                    File.Delete(fn);
                }

                return;
            }
                        
            // Password mode finds the config file by walking up from the current directory. It
            // writes the encrypted password into the SMTPPass setting and exits. The "ENCRYPTED:"
            // prefix is what SendEmail checks for before it decrypts.
            if (!string.IsNullOrWhiteSpace(_settingsManager.SetSMTPPass))
            {
                var fn = FindFileUpTree("BrisaTec.ProfileUnity.Client.CompactVHD.exe.config");
                var xdoc = XElement.Load(fn);

                var node = xdoc.XPathSelectElement("userSettings/BrisaTec.ProfileUnity.Client.CompactVHD.Properties.Settings/setting[@name='SMTPPass']/value");
                if (node == null)
                {
                    Console.WriteLine("<setting name='SMTPPass'> node not found in " + fn);
                    return;
                }

                node.Value = "ENCRYPTED:" + ProfileUnityAesUtil.EncryptStringToStringAes(_settingsManager.SetSMTPPass);
                xdoc.Save(fn);
                Console.WriteLine("Encrpyted password saved to " + fn);
                return;
            }

            //---------------------------------------------------------
            // Get files to compact
            //---------------------------------------------------------
            Directory.CreateDirectory(_settingsManager.WorkDir);

            // Any .VHD or .VHDX left in the work directory comes from an earlier run. If a file
            // cannot be deleted, it is assumed to be still attached and gets detached. This
            // happens before the general cleanup below, which then tries to delete it again.
            var bkfiles = new List<string>();
            bkfiles.AddRange(Directory.GetFiles(_settingsManager.WorkDir, "*.VHD", SearchOption.AllDirectories));
            bkfiles.AddRange(Directory.GetFiles(_settingsManager.WorkDir, "*.VHDX", SearchOption.AllDirectories));

            if (bkfiles.Any())
            {
                var detachlogdir = Path.Combine(_settingsManager.WorkDir, "DetachLogs");
                Directory.CreateDirectory(detachlogdir);
                foreach (var fn in bkfiles)
                {
                    try
                    {
                        File.Delete(fn);
                    }
                    catch (Exception)
                    {
                        _logManager.WriteWarning("Detaching leftover workdir VHD: " + fn);
                        DetachDriveIfWeHaveItAttached(fn, detachlogdir);
                    }
                }

                // The detach log folder is created by DetachDriveIfWeHaveItAttached, and it is
                // removed once all leftovers have been handled.
                Directory.Delete(detachlogdir, true);
            }
            
            // Remove leftover files in the work dir
            foreach (var dir in Directory.GetDirectories(_settingsManager.WorkDir, "*", SearchOption.AllDirectories))
            {
                // A failure to delete a folder is only logged as a warning, so locked leftovers do
                // not stop the run.
                _logManager.WriteDebug("Deleting leftover work subdir: " + dir);
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning("Couldn't delete dir " + dir + ": " + e.Message);
                }
            }

            foreach (var fn in Directory.GetFiles(_settingsManager.WorkDir, "*", SearchOption.AllDirectories))
            {
                _logManager.WriteDebug("Deleting leftover workdir file: " + fn);
                try
                {
                    File.Delete(fn);
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning("Couldn't delete file " + fn + ": " + e.Message);
                }
            }

            //---------------------------------------------------------
            // Make sure vhd.exe is working
            //---------------------------------------------------------
            var exefn = GetFilenameOfVhdExe();
            // vhd.exe is looked up next to this program, through GetFilenameOfVhdExe, not on the
            // PATH.
            if (!File.Exists(exefn))
            {
                throw new Exception("VHD.exe must be in the same directory as this program");
            }
                        
            var precheckLogDir = Path.Combine(_settingsManager.WorkDir, "PreCheckLogDir");
            // This is a smoke test. vhd.exe is asked to exit with code 42, and any other exit code
            // means it could not start or run properly.
            var startinfo = new ProcessStartInfo(exefn, "/return 42 /log \"" + precheckLogDir + "\"");
            var testproc = Process.Start(startinfo);            
            testproc.WaitForExit();
            Directory.Delete(precheckLogDir, true);

            if (testproc.ExitCode != 42)
            {
                throw new Exception("Unable to invoke VHD.exe - check 32/64, missing DLLs, etc");
            }

            // Get the list        
            GetFilesToCompact();

            // Compact each file in the list
            CompactFiles();

            // Gather summary
            var report = GenerateReport();

            // print summary on console and/or email it
            _logManager.WriteInfo("");
            // The report lines are joined with CRLF, so the log gets the same table that SendEmail
            // formats as HTML.
            _logManager.WriteInfo("Summary:\r\n" + string.Join("\r\n", report));
            SendEmail(report);

            // The stats post gets the whole _filesToCompact list, including skipped and failed
            // entries.
            if (_settingsManager.GlobalStats)
            {
                string postURL = "https://stats.example/compactvhd";
                PostSummaryToStatsServer.PostSummary(_filesToCompact, postURL, _logManager);
            }
            Console.WriteLine("Log file is {0}", _settingsManager.LogFile);            
        }

        public static string GetFilenameOfVhdExe()
        {
            // Uses the AppDomain base directory, so the result does not depend on the current
            // working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vhd.exe");
        }
        
        private void GetFilesToCompact()
        {
            // Exactly one of VHDFile and VHDDir must be set. If both are blank, both sides are
            // true; if both are set, both are false; either way the equality holds and the method
            // throws.
            if (string.IsNullOrWhiteSpace(_settingsManager.VHDFile) == string.IsNullOrWhiteSpace(_settingsManager.VHDDir))
            {
                throw new Exception("You must specify /VHDDir or /VHDFile (but not both)");
            }

            // Get VHD(X) file list
            var allVHD = new List<string>();
            // Set here so the early returns below still leave an empty list, not null, for
            // CompactFiles and GenerateReport.
            _filesToCompact = new List<CompactableFileInfo>();
            
            if (!string.IsNullOrWhiteSpace(_settingsManager.VHDFile))
            {
                if (!File.Exists(_settingsManager.VHDFile))
                {
                    _logManager.WriteError("/VHDFile does not exist: " + _settingsManager.VHDFile);
                    return;
                }

                allVHD.Add(_settingsManager.VHDFile);
            }
            
            if (!string.IsNullOrWhiteSpace(_settingsManager.VHDDir))
            {
                if (!Directory.Exists(_settingsManager.VHDDir))
                {
                    _logManager.WriteError("/VHDDir does not exist: " + _settingsManager.VHDDir);
                    return;
                }

                // On Windows, a three-letter extension pattern such as "*.VHD" also matches longer
                // extensions like .VHDX. The two searches therefore overlap, and the Distinct
                // below removes the duplicates.
                allVHD.AddRange(Directory.GetFiles(_settingsManager.VHDDir, "*.VHD", SearchOption.AllDirectories));
                allVHD.AddRange(Directory.GetFiles(_settingsManager.VHDDir, "*.VHDX", SearchOption.AllDirectories));
            }
            
            allVHD = allVHD.Distinct().ToList();

            if (!string.IsNullOrWhiteSpace(_settingsManager.StartsWith))
            {
                if (string.IsNullOrWhiteSpace(_settingsManager.VHDDir))
                {
                    throw new Exception("/StartsWith is only valid with /VHDDir");
                }

                // Parses a comma-separated list of single prefixes or Lo-Hi ranges. For example,
                // "A-C,M" becomes {A,C} and {M,M}, and "A-B-C" throws. A file is kept when any one
                // range matches.
                var loHi = _settingsManager.StartsWith.Split(',')
                    .Select(r =>
                        {
                            var parts = r.Split('-');
                            switch (parts.Length)
                            {
                                case 1:
                                    return new {Lo = parts[0], Hi = parts[0]};
                                case 2:
                                    return new {Lo = parts[0], Hi = parts[1]};
                                default:
                                    throw new Exception("Error in StartsWith parameter: too many hyphens");
                            }                            
                        }).ToList();

                // Modify the file list to include only the given starting letters
                allVHD.RemoveAll(fn =>
                    {
                        // Compares only the path below VHDDir, with leading separators removed.
                        // Each bound is compared against as many leading characters as it has.
                        // Example: "A-C" keeps "Bob\..." because "B" is from "A" to "C"; "M" keeps
                        // "Mary\..." but not "Nina\...".
                        fn = fn.Substring(_settingsManager.VHDDir.Length).TrimStart('\\', Path.DirectorySeparatorChar);
                        return !loHi.Any(r =>
                            string.Compare(fn.Substring(0, r.Lo.Length), r.Lo, StringComparison.OrdinalIgnoreCase) >= 0
                            && string.Compare(fn.Substring(0, r.Hi.Length), r.Hi, StringComparison.OrdinalIgnoreCase) <= 0);
                    });
            }            

            // From here on, each path is wrapped in a CompactableFileInfo. The later filters mark
            // entries with an ErrorDesc and do not remove them.
            _filesToCompact = allVHD.Select(fn => new CompactableFileInfo() {OrigVHDFile = fn}).ToList();
            if (!_filesToCompact.Any())
            {
                _logManager.WriteWarning("No VHD(x) files to compact");
                return;
            }

            // The parent scan covers VHDDir plus the folder of every candidate. The set ignores
            // case, so folders that differ only in case are scanned once.
            var dirList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(_settingsManager.VHDDir))
            {
                dirList.Add(_settingsManager.VHDDir.TrimEnd('\\'));
            }
            foreach (var f in _filesToCompact)
            {
                var d = Path.GetDirectoryName(f.OrigVHDFile);
                dirList.Add(d);                
            }
            
            var scanDirList = new List<string>();
            // Each folder is searched recursively, so nested folders are scanned more than once.
            // The case-insensitive Distinct below drops the repeats. .AVHD and .AVHDX files are
            // included so that their parents are found.
            foreach (var d in dirList.OrderBy(x => x))
            {
                scanDirList.AddRange(Directory.GetFiles(d, "*.VHD", SearchOption.AllDirectories));
                scanDirList.AddRange(Directory.GetFiles(d, "*.VHDX", SearchOption.AllDirectories));
                scanDirList.AddRange(Directory.GetFiles(d, "*.AVHDX", SearchOption.AllDirectories));
                scanDirList.AddRange(Directory.GetFiles(d, "*.AVHD", SearchOption.AllDirectories));
            }

            // Remove any scanned entries that are RW.VHD(X)
            scanDirList = scanDirList.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Disks named RW are left out of the parent scan. Their folders are handled separately
            // by the RW-folder skip below.
            scanDirList.RemoveAll(f => Path.GetFileNameWithoutExtension(f).Equals("RW", StringComparison.OrdinalIgnoreCase));
            
            _logManager.WriteInfo($"Scanning {scanDirList.Count()} VHD(x) files for parent disks...");
            var parents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var children = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var sw = new Stopwatch();
            sw.Start();

            var parentCheckLogsDir = Path.Combine(_settingsManager.WorkDir, "ParentCheckLogs");
            foreach (var fnVHD in scanDirList)
            {
                // A non-blank result means fnVHD has a parent. The child and the parent path that
                // vhd.exe reported are both recorded.
                var excludefn = FindParentDiskIfAny(fnVHD, parentCheckLogsDir);
                if (!string.IsNullOrWhiteSpace(excludefn))
                {
                    children.Add(fnVHD);
                    parents.Add(excludefn);                    
                }
            }
            _logManager.WriteInfo($"...Found {parents.Count()} parent(s) and {children.Count()} child(ren)");

            // Gives the average seconds per scanned file. For example, 30,000 ms over 60 files is
            // 30 / 60 = 0.50 s.
            var avgsecs = sw.ElapsedMilliseconds / 1000.0 / scanDirList.Count();
            _logManager.WriteInfo($"...Avg time to check one child for parents = {avgsecs:0.00} secs");
            Directory.Delete(parentCheckLogsDir, true);

            foreach (var fileInfo in _filesToCompact.Where(f => !f.Failed))
            {
                // The parent test comes first, so a disk that is both a parent and a child gets
                // the parent label.
                if (parents.Contains(fileInfo.OrigVHDFile))
                {
                    fileInfo.ErrorDesc = "Skipping (parent disk)";
                }
                else if(children.Contains(fileInfo.OrigVHDFile))
                {
                    fileInfo.ErrorDesc = "Skipping (child disk)";
                }
            }
            
            // Collects the folders of any candidates named RW. Every candidate whose path starts
            // with one of those folders is skipped, and that includes the RW disk itself.
            var fslogixDirs = _filesToCompact.Where(f => Path.GetFileNameWithoutExtension(f.OrigVHDFile).Equals("RW", StringComparison.OrdinalIgnoreCase)).Select(f => Path.GetDirectoryName(f.OrigVHDFile)).Distinct().ToList();
            foreach (var fileInfo in _filesToCompact.Where(f => !f.Failed))
            {                
                if (fslogixDirs.Any(f => fileInfo.OrigVHDFile.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
                {
                    fileInfo.ErrorDesc = "Skipping (FSLogix dir)";
                }
            }
            
            // Skip the CompactVHD working directory
            foreach (var fileInfo in _filesToCompact.Where(f => !f.Failed))
            {
                // Keeps the tool from compacting its own working copies when WorkDir lies under
                // VHDDir.
                if (fileInfo.OrigVHDFile.StartsWith(_settingsManager.WorkDir, StringComparison.OrdinalIgnoreCase))
                {
                    fileInfo.ErrorDesc = "Skipping (in/under work dir)";
                }
            }
            
            // Skip files below /MinDiskSize
            foreach (var fileInfo in _filesToCompact.Where(f => !f.Failed))
            {
                var fi = new FileInfo(fileInfo.OrigVHDFile);
                // Integer division rounds down to whole MB. For example, 1,572,864,000 bytes gives
                // 1500 MB.
                var mb = fi.Length/1024/1024;                
                
                if (mb < _settingsManager.MinDiskMB)
                {
                    fileInfo.ErrorDesc = "Skipping (" + mb + " MB < MinDiskMB of " + _settingsManager.MinDiskMB + ")";
                }
            }
                        
            // Skip files compacted too recently, using the ***.LastCompacted file
            foreach (var f in _filesToCompact)
            {                
                // The date of the last compaction is the last-write time of the .LastCompacted
                // file stored next to the disk. This loop covers every entry, including skipped
                // ones, because the sort below uses LastCompacted for all of them.
                var markfn = f.OrigVHDFile + ".LastCompacted";
                if (File.Exists(markfn))
                {
                    f.LastCompacted = new FileInfo(markfn).LastWriteTimeUtc;
                }
                else                
                {
                    // A disk with no marker gets DateTime.MinValue. That makes its day count very
                    // large, so it is never skipped for recency and it sorts first.
                    f.LastCompacted = DateTime.MinValue;
                }
            }

            foreach (var fileInfo in _filesToCompact.Where(f => !f.Failed))
            {
                // Elapsed days are rounded. For example, 2.6 days becomes 3, which is skipped when
                // MinDaysSinceLastCompaction is 7.
                var days = (int)Math.Round((DateTime.Now - fileInfo.LastCompacted).TotalDays);
                if (days < _settingsManager.MinDaysSinceLastCompaction)
                {
                    fileInfo.ErrorDesc = "Skipping (Compacted " + days + " days ago)";
                }
            }

            // Precede failed/skipped files with good files
            _filesToCompact = _filesToCompact.OrderBy(x => x.LastCompacted).ThenBy(x => x.OrigVHDFile).ToList();
            // Entries that are not Failed come first, with the least recently compacted first and
            // ties broken by path. Failed entries follow, sorted by path.
            _filesToCompact = _filesToCompact.Where(x => !x.Failed).Concat(_filesToCompact.Where(x => x.Failed).OrderBy(x => x.OrigVHDFile)).ToList();

            // Assign a log prefix to each file
            for (int i = 0; i < _filesToCompact.Count(); i++)
            {
                // Prefixes are four-digit and 1-based, so the list reads "0001", "0002" and so on
                // in the order above.
                _filesToCompact[i].LogPrefix = ((i + 1).ToString("0000"));
            }
        }

        private string FindParentDiskIfAny(string fnVHD, string parentChecklogDir)
        {
            // The file name combines the UTC time down to microseconds with the process id, so
            // parallel runs do not share an output file. The file is written to WorkDir, not the
            // log folder.
            var fn = "FindParent-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-ffffff") + "-" + Process.GetCurrentProcess().Id + ".txt";
            fn = Path.Combine(_settingsManager.WorkDir, fn);

            var sp = new Process();
            sp.StartInfo.UseShellExecute = false;
            sp.StartInfo.CreateNoWindow = false;
            sp.StartInfo.FileName = GetFilenameOfVhdExe();
            sp.StartInfo.Arguments = "/findparent \"" + fn + "\" /path \"" + fnVHD + "\" /log \"" + parentChecklogDir + "\"";
            _logManager.WriteDebug("Starting: " + sp.StartInfo.FileName + " " + sp.StartInfo.Arguments);

            sp.Start();
            sp.WaitForExit();
            // If vhd.exe writes no output file, ReadAllText throws and the exception leaves
            // GetFilesToCompact. The file is deleted after it is read.
            var result = File.ReadAllText(fn);
            File.Delete(fn);
            return result;
        }

        internal void DetachDriveIfWeHaveItAttached(string workfn, string logDir)
        {
            // Holds a Global\ named mutex shared by code that deals with drive letters, so the
            // unmount does not overlap that work in other processes.
            using (new MutexWrapper("Global\\BRISATEC.ThingsThatUseDriveLetters"))
            {
                var sp = new Process();
                sp.StartInfo.UseShellExecute = false;
                sp.StartInfo.CreateNoWindow = true;
                sp.StartInfo.FileName = GetFilenameOfVhdExe();

                Directory.CreateDirectory(logDir);
                sp.StartInfo.Arguments = "/unmount /path \"" + workfn + "\" /log \"" + logDir;
                _logManager.WriteDebug("Starting: " + sp.StartInfo.FileName + " " + sp.StartInfo.Arguments);

                sp.Start();
                sp.WaitForExit();
            }
        }

        private void CompactFiles()
        {
            if (!_filesToCompact.Any())
            {
                return;
            }

            // The second character must be a colon. "D:\Work" passes and "\\server\share" fails.
            if (_settingsManager.WorkDir.Length < 2 || _settingsManager.WorkDir.Substring(1,1) != ":")
            {
                throw new Exception("/WorkDir must start with a drive letter (UNC paths are not supported)");
            }

            //
            // Find our how much free space there is in the work directory
            //
            var drive = _settingsManager.WorkDir.Substring(0, 1);
            // The root of the work dir's full path: its drive on Windows, and under Mono (where
            // DriveInfo knows no drive letters and "X:\..." is a folder) the file system holding it.
            var driveInfo = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_settingsManager.WorkDir)));
            // The value is clamped at zero below so the space comparisons never run against a
            // negative number.
            var availableFreeSpace = driveInfo.AvailableFreeSpace;
            if (availableFreeSpace < 0)
            {
                availableFreeSpace = 0;
            }

            // Each file needs its own size plus 100,000 bytes. A 4,000,000,000-byte file needs
            // 4,000,100,000 bytes free in WorkDir.
            int cushionForVhdFilename = 100 * 1000;
            foreach (var f in _filesToCompact)
            {                
                f.FreeSpaceNeededOnWorkDrive = new FileInfo(f.OrigVHDFile).Length + cushionForVhdFilename;
                if (f.FreeSpaceNeededOnWorkDrive >= availableFreeSpace)
                {
                    f.ErrorDesc = "Skipped (insufficient space in /WorkDir)";
                }
            }

            var filesDoable = _filesToCompact.Where(x => !x.Failed).ToList();
            if (!filesDoable.Any())
            {
                return;
            }

            // Space needs are sorted largest first, so the loop below plans for the worst case:
            // the biggest files all being worked on at once.
            var freeSpaceNeeds = filesDoable.Select(x => x.FreeSpaceNeededOnWorkDrive).OrderByDescending(x => x).ToList();

            // Are there enough for our loop?
            int maxThreadsUsed = _settingsManager.MaxThreads;

            // Lowers the thread count until the largest N needs fit. For example, needs of 10, 8
            // and 5 GB with 20 GB free and MaxThreads 3 give 23 > 20, then 18 ≤ 20, so 2 threads.
            // Take(0) sums to 0, so the loop stops at 0 at the latest.
            while (freeSpaceNeeds.Take(maxThreadsUsed).Sum() > availableFreeSpace)
            {
                maxThreadsUsed--;
            }

            if (maxThreadsUsed == 0)
            {
                _logManager.WriteError("Insufficient disk space in the work directory (" + drive + ":)");
                return;
            }

            if (maxThreadsUsed < _settingsManager.MaxThreads)
            {
                _logManager.WriteWarning($"Max threads reduced from {_settingsManager.MaxThreads} to {maxThreadsUsed} because of limited disk space in the work directory ({drive}:)");
            }
            else
            {
                var threadStr = (maxThreadsUsed == 1) ? "" : "s";
                _logManager.WriteWarning($"Running with {maxThreadsUsed} thread{threadStr}");
            }            

            // The shared stopwatch on CompactOneFile is started once, before any worker begins.
            CompactOneFile._sharedStopwatch.Start();
            // Each doable file is handled on the parallel query, with at most maxThreadsUsed at a
            // time. An ICompactOneFile is resolved from the kernel for each file.
            filesDoable.AsParallel().WithDegreeOfParallelism(maxThreadsUsed).ForAll(f => 
            {
                try
                {
                    Program.Kernel.Get<ICompactOneFile>().CompactionDriver(f);
                }
                catch (Exception e)
                {
                    // An exception here is stored on that file's entry and not rethrown, so one
                    // failure does not stop ForAll for the other files.
                    f.ErrorDesc = "ERROR: " + e.Message;
                }
            });
        }

        private List<string> GenerateReport()
        {
            List<string> report = new List<string>();
            report.Add(CompactableFileInfo.Headings);
            report.Add(CompactableFileInfo.HeadSeps);

            // Keeps a running total of every row through Accumulate. The total row is shown only
            // when there is more than one file.
            CompactableFileInfo totalCFI = new CompactableFileInfo() {OrigVHDFile = "TOTAL"};
            foreach (var fileinfo in _filesToCompact)
            {
                report.Add(fileinfo.FormatForReport());
                totalCFI.Accumulate(fileinfo);
            }

            if (_filesToCompact.Count() > 1)
            {
                report.Add(CompactableFileInfo.HeadSeps);
                report.Add(totalCFI.FormatForReport());
            }

            return report;
        }
        
        private void SendEmail(List<string> report)
        {
            // Email is sent only when both MailTo and SMTPServer are set; otherwise the method
            // does nothing.
            if (string.IsNullOrWhiteSpace(_settingsManager.MailTo))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(_settingsManager.SMTPServer))
            {
                return;
            }

            _logManager.WriteDebug("Sending email, server=" + _settingsManager.SMTPServer + ":" + _settingsManager.SMTPPort);

            // The monospace, pre-formatted paragraph keeps the report's columns lined up in the
            // HTML mail.
            var body =
                "Summary of results from CompactVHD:<br/><p style='font-family:monospace; font-size:0.9em; white-space:pre;'>" +
                string.Join("<br/>", report) + "</p>";

            // Recipients can be split by commas or semicolons. For example, "a@x,b@y;c@z" gives
            // three addresses, and with no MailFrom the first one, "a@x", is also the sender.
            var tolist = _settingsManager.MailTo.Split(',', ';');
            var from = _settingsManager.MailFrom;
            if (String.IsNullOrWhiteSpace(_settingsManager.MailFrom))
            {
                // Use the first recipient as the sender
                from = tolist.First();
            }

            var message = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(from),
                Subject = "CompactVHD",
                IsBodyHtml = true,
                Body = body
            };

            foreach (var addr in tolist)
            {
                message.To.Add(addr);
            }

            var smtp = new System.Net.Mail.SmtpClient(_settingsManager.SMTPServer);
            smtp.EnableSsl = _settingsManager.SMTPSSL;

            // A port of 0 or less leaves the SmtpClient default port in place.
            if (_settingsManager.SMTPPort > 0)
            {
                smtp.Port = _settingsManager.SMTPPort;
            }

            if (!String.IsNullOrWhiteSpace(_settingsManager.SMTPUser))
            {
                var pw = _settingsManager.SMTPPass;
                // A stored value starting with "ENCRYPTED:" was written by the SetSMTPPass mode
                // and is decrypted before use. Any other value is used as plain text.
                if (pw.StartsWith("ENCRYPTED:"))
                {
                    pw = ProfileUnityAesUtil.DecryptStringFromStringAes(pw.Substring("ENCRYPTED:".Length));
                }
                smtp.Credentials = new System.Net.NetworkCredential(_settingsManager.SMTPUser, pw);
            }

            smtp.Send(message);
            _logManager.WriteDebug("Email sent");
        }

        /// <summary>
        /// Looks for the file first in the starting folder and then in each parent folder. From
        /// C:\A\B it checks C:\A\B, then C:\A, then C:\, and throws after the root. A folder with
        /// the same name also counts as found.
        /// </summary>
        public static string FindFileUpTree(string fileName, string dir = null)
        {
            if (dir == null)
            {
                dir = Directory.GetCurrentDirectory();
            }

            var origdir = dir;
            while (true)
            {
                var path = Path.Combine(dir, fileName);
                if (File.Exists(path) || Directory.Exists(path))
                    return path;

                var di = Directory.GetParent(dir);
                if (di == null)
                    throw new Exception("File <" + fileName + "> not found at/above " + origdir);

                dir = di.FullName;
            }
        }
    }
}
