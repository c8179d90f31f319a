using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Processes one disk per CompactionDriver call. _fileInfo holds the current disk, so an
    /// instance works on one file at a time.
    /// </summary>
    class CompactOneFile : ICompactOneFile
    {
        /// <summary>
        /// A Global name is shared by every session on the machine. It is held from choosing a
        /// drive letter until that letter is in use, so two workers never pick the same one.
        /// </summary>
        private const string BrisaTec_DriveLetterMutexName = "Global\\BRISATEC.ThingsThatUseDriveLetters";

        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private CompactableFileInfo _fileInfo;
        /// <summary>
        /// Shared by all instances. MaxHours is judged against whatever elapsed time this holds.
        /// </summary>
        public static System.Diagnostics.Stopwatch _sharedStopwatch = new Stopwatch();

        public CompactOneFile(ILogManager logManager, ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _fileInfo = null;
        }
        /// <summary>
        /// Never throws; any exception becomes ErrorDesc. The finally block always removes the work
        /// file and removes the work subdir when it is empty. After success the subdir is removed
        /// with its contents. After an exception it is kept if it still holds files, such as vhd
        /// logs.
        /// </summary>
        public void CompactionDriver(CompactableFileInfo cfi)
        {
            _fileInfo = cfi;

            bool e = false;
            try
            {
                CompactionDriverInner();
                return;
            }
            catch (System.Exception ex)
            {
                e = true;
                _logManager.WriteError($"{ _fileInfo.LogPrefix} Caught: { ex.Message}");
                _fileInfo.ErrorDesc = ex.Message;
                return;
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(_fileInfo.WorkVHDFile))
                {
                    try
                    {
                        File.Delete(_fileInfo.WorkVHDFile);
                    }
                    catch { }
                }
                if (!string.IsNullOrWhiteSpace(_fileInfo.WorkSubDir))
                {
                    if (Directory.GetFiles(_fileInfo.WorkSubDir).Any() == false)
                    {
                        try
                        {
                            Directory.Delete(_fileInfo.WorkSubDir);
                        }
                        catch { }
                        _fileInfo.WorkSubDir = null;
                    }
                }

                // when an error occurs, I leave the temp directory alone for further manual analysis
                if (!e)
                {
                    if (_fileInfo.WorkSubDir != null)
                    {
                        try
                        {
                            Directory.Delete(_fileInfo.WorkSubDir, true);
                        }
                        catch { }
                        _fileInfo.WorkSubDir = null;
                    }
                }
            }
        }

        public void CompactionDriverInner()
        {
            if (_settingsManager.MaxThreads == 1)
            {
                _logManager.WriteInfo("");
            }
            _logManager.WriteWarning(_fileInfo.LogPrefix + " >>>>>>>>>> {0}", _fileInfo.OrigVHDFile);

            // Checked before any work, so disks reached after the deadline are only marked as
            // skipped.
            if (HaveWeExceededTheMaxHoursParam() == true)
            {
                _fileInfo.ErrorDesc = "Skipping (exceeded MaxHours " + _settingsManager.MaxHours.ToString() + ")";
                _logManager.WriteInfo(_fileInfo.LogPrefix + " " + _fileInfo.ErrorDesc);
                return;
            }

            System.Diagnostics.Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            string originalFileNameWithoutWorking = null;

            // Space is measured where the new disk will be written beside the original, not on
            // WorkDir.
            string workDrive = string.IsNullOrEmpty(_settingsManager.VHDDir) ? _settingsManager.VHDFile : _settingsManager.VHDDir;
            long freeOnWorkDrive = GetFreeSpaceOnPath(workDrive);

            var origVhdFileInfo = new FileInfo(_fileInfo.OrigVHDFile);
            // Needs 10% headroom. For example, a 10 GB disk needs 11 GB free.
            if (origVhdFileInfo.Length * 1.1 > freeOnWorkDrive)
            {
                _fileInfo.ErrorDesc = $"Skipping (Insufficient Space on VHD drive)";
                return;
            }

            // The name has microsecond precision. The mutex plus a 1 ms sleep means the next
            // holder reads a later clock, so threads and processes never share a subdir.
            using (new MutexWrapper("Global\\BRISATEC.EnsureDistinctWorkSubDirName"))
            {
                _fileInfo.WorkSubDir = Path.Combine(_settingsManager.WorkDir, DateTime.Now.ToString("yyyyMMdd-HHmmss-ffffff"));
                Directory.CreateDirectory(_fileInfo.WorkSubDir);
                _logManager.WriteInfo(_fileInfo.LogPrefix + " Work Subdir is: " + _fileInfo.WorkSubDir);
                Thread.Sleep(1);
            }
            string origLastWriteTime = null;

            try
            {
                _logManager.WriteInfo(_fileInfo.LogPrefix + " Checking that " + _fileInfo.OrigVHDFile + " is not in use");
                // FileMode.Open with the default share mode fails if another process has the file
                // open. The write time is captured now so a later change can be detected before
                // replacing.
                using (File.Open(_fileInfo.OrigVHDFile, FileMode.Open))
                {
                    origLastWriteTime = new FileInfo(_fileInfo.OrigVHDFile).LastWriteTimeUtc.ToString("O");
                }
            }
            catch (IOException)
            {
                _fileInfo.ErrorDesc = "Skipping because can't open file (in use?)";
                _logManager.WriteError(_fileInfo.LogPrefix + " " + _fileInfo.ErrorDesc);
                return;
            }

            // Step 1 - Copy disk into work file
            _fileInfo.WorkVHDFile = Path.Combine(_fileInfo.WorkSubDir, Path.GetFileName(_fileInfo.OrigVHDFile));
            // A full path is needed because it is handed to the external VHD tool.
            _fileInfo.WorkVHDFile = Path.GetFullPath(_fileInfo.WorkVHDFile);
            // The destination stays the original name unless conversion changes the extension.
            _fileInfo.DestVHDFile = _fileInfo.OrigVHDFile;

            // Step 2 - Convert if required
            if (!string.IsNullOrWhiteSpace(_settingsManager.ConvertTo))
            {
                // should conversion happen?
                string targetExt = _settingsManager.ConvertTo;
                // ConvertTo is joined after a dot, so it is given without one. For example, "vhdx"
                // turns "p.vhd" into "p.vhdx".
                if (!_fileInfo.WorkVHDFile.EndsWith(targetExt, StringComparison.OrdinalIgnoreCase))
                {
                    _fileInfo.WorkVHDFile = ReplaceExtension(_fileInfo.WorkVHDFile, targetExt);
                    _fileInfo.DestVHDFile = ReplaceExtension(_fileInfo.DestVHDFile, targetExt);
                }
            }

            string origExt = Path.GetExtension(_fileInfo.OrigVHDFile).ToLowerInvariant();
            string destExt = Path.GetExtension(_fileInfo.WorkVHDFile).ToLowerInvariant();
            // Same extension means a plain copy; otherwise the tool converts while writing the
            // work file.
            if (origExt == destExt)
            {
                CopyDiskIntoWorkSubDir();
            }
            else
            {
                ConvertDiskIntoWorkSubDir();
            }

            // Measured on the work copy, which after conversion can differ in size from the
            // original.
            _fileInfo.SizeOfVHD_Before = new FileInfo(_fileInfo.WorkVHDFile).Length;

            // step 3 - Attach the copied vhd file, and free space on the volume
            try
            {
                // Capacity and free space are read from the mounted volume itself.
                char driveLetter = AttachAndGetDriveLetter_VHD(_fileInfo.WorkVHDFile);

                var di = new DriveInfo(driveLetter + "");
                _fileInfo.FreeInVHD = di.TotalFreeSpace;
                _fileInfo.SizeInVHD = di.TotalSize;

                // Defrag first so the zero-fill covers one contiguous free area. Zeroed blocks are
                // what compaction can drop.
                DeFrag(driveLetter);
                FillUnallocatedSpaceWithZeros(driveLetter);
            }
            finally
            {
                // Detached even after a failure so the letter and file are released. Compaction
                // below runs on the detached file.
                Detach_VHD(_fileInfo.WorkVHDFile);
            }

            // step 4 - compact the disk
            Compact_VHD(_fileInfo.WorkVHDFile);
            _fileInfo.SizeOfVHD_After = new FileInfo(_fileInfo.WorkVHDFile).Length;

            // step 5 - copy the disk back into the original folder
            string upperDestExt = Path.GetExtension(_fileInfo.OrigVHDFile).ToUpper();
            string upperConvExt = Path.GetExtension(_fileInfo.DestVHDFile).ToUpper();
            if (upperDestExt == upperConvExt)  // only check space improvements if the format didn't change (otherwise it's bound to increase)
            {
                // Savings rounded to whole MB. For example, 0.4 MB saved rounds to 0 and is
                // abandoned as nothing saved. On abandon the original is left untouched.
                int beforeMB = (int)Math.Round((_fileInfo.SizeOfVHD_Before - _fileInfo.SizeOfVHD_After) / (1024d * 1024d));
                if (beforeMB == 0)
                {
                    _fileInfo.ErrorDesc = "Abandoned (nothing saved by compaction)";
                }
                else if (beforeMB < 0)
                {
                    _fileInfo.ErrorDesc = "Abandoned (got bigger by " + (-beforeMB) + "MB)";
                }
                else if (beforeMB < _settingsManager.MinSaveMB)
                {
                    _fileInfo.ErrorDesc = "Abandoned (only got smaller by " + beforeMB + "MB)";
                }
                if (!string.IsNullOrEmpty(_fileInfo.ErrorDesc))
                {
                    System.IO.File.Delete(_fileInfo.WorkVHDFile);
                    return;
                }
            }

            // check again, there might be more work in the VHD than we thought
            freeOnWorkDrive = GetFreeSpaceOnPath(workDrive);
            // Rechecked using the compacted size, because that copy is about to be written beside
            // the original.
            if (new FileInfo(_fileInfo.WorkVHDFile).Length * 1.1 > freeOnWorkDrive)
            {
                _fileInfo.ErrorDesc = $"Abandoned (Insufficient Space on VHD drive)";
                System.IO.File.Delete(_fileInfo.WorkVHDFile);
                return;
            }

            // The new disk is first moved to a .Tmp name in the destination folder. The slow
            // cross-folder copy therefore finishes before the original is touched, and the final
            // swaps are renames in one folder.
            string tempfn = _fileInfo.DestVHDFile + ".Tmp";

            _logManager.WriteInfo(_fileInfo.LogPrefix + " Moving " + _fileInfo.WorkVHDFile + " to " + tempfn);
            // Move fails if the target exists, so leftovers from an earlier run are removed first.
            System.IO.File.Delete(tempfn);
            System.IO.File.Move(_fileInfo.WorkVHDFile, tempfn);

            originalFileNameWithoutWorking = _fileInfo.OrigVHDFile + ".BK";

            System.IO.File.Delete(originalFileNameWithoutWorking);

            // If the original was written to since it was checked, the compacted copy is stale.
            // Throwing lets the finally block clean up, and the original stays in place.
            if (new FileInfo(_fileInfo.OrigVHDFile).LastWriteTimeUtc.ToString("O") != origLastWriteTime)
            {
                File.Delete(tempfn); // to clean up.

                throw new Exception("File <" + _fileInfo.OrigVHDFile + "> has changed - ABORTING this attempt");
            }

            // The ACL is read before the original is renamed. Protection with inherited rules kept
            // as explicit rules gives the new file the original's exact permissions, whatever the
            // folder would pass down.
            FileSecurity origSecurity = System.IO.File.GetAccessControl(_fileInfo.OrigVHDFile);

            _logManager.WriteInfo(_fileInfo.LogPrefix + " Renaming " + _fileInfo.OrigVHDFile + " to " + originalFileNameWithoutWorking);
            // The original is kept as .BK until the new disk sits under the destination name.
            System.IO.File.Move(_fileInfo.OrigVHDFile, originalFileNameWithoutWorking);

            _logManager.WriteInfo(_fileInfo.LogPrefix + " Renaming " + tempfn + " to " + _fileInfo.DestVHDFile);
            System.IO.File.Move(tempfn, _fileInfo.DestVHDFile);

            origSecurity.SetAccessRuleProtection(true, true);
            System.IO.File.SetAccessControl(_fileInfo.DestVHDFile, origSecurity);

            // step 6 - move BK file
            if (!string.IsNullOrWhiteSpace(_settingsManager.BackupPath))
            {
                // The last 4 bytes of the SHA-256 of the full original path become 8 hex
                // characters in the backup name. Same-named disks from different folders therefore
                // don't overwrite each other in one BackupPath. A repeat backup of the same path
                // replaces the older one.
                byte[] origPathBytes = Encoding.UTF8.GetBytes(_fileInfo.OrigVHDFile);
                byte[] origPathHash = new System.Security.Cryptography.SHA256CryptoServiceProvider().ComputeHash(origPathBytes);
                string origPathHashHex = string.Join("", origPathHash.Skip(origPathHash.Length - 4).Select(b => b.ToString("x2")));

                string bakName = Path.GetFileNameWithoutExtension(_fileInfo.OrigVHDFile) + "_" + origPathHashHex + Path.GetExtension(_fileInfo.OrigVHDFile) + ".BK";
                bakName = Path.Combine(_settingsManager.BackupPath, bakName);
                _logManager.WriteInfo(_fileInfo.LogPrefix + " Moving BK file to " + bakName);
                Directory.CreateDirectory(_settingsManager.BackupPath);
                System.IO.File.Delete(bakName);
                System.IO.File.Move(originalFileNameWithoutWorking, bakName);
            }

            // step 7 - write a LastCompacted file close to the primary VHD file
            File.WriteAllText(_fileInfo.DestVHDFile + ".LastCompacted", "");

            // Only set on success, so skipped, abandoned and failed disks report 0 seconds.
            _fileInfo.ElapsedSecs = stopWatch.ElapsedMilliseconds / 1000.0;
        }

        /// <summary>
        /// Accepts a drive-letter path or a UNC path; anything else throws. Trimming drops stray
        /// whitespace, such as a trailing newline.
        /// </summary>
        private long GetFreeSpaceOnPath(string path)
        {
            // sometimes the path value from the command line contains a newline character at the end, because it was pasted in from a text file.
            path = path.Trim();
            if (path.Length >= 2 && path[1] == ':')
            {
                // The root of the full path, as in CompactVHDs.CompactFiles: the drive on Windows.
                DriveInfo di = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                return di.AvailableFreeSpace;
            }
            else if (path.StartsWith(@"\\"))
            {
                // For example, "\\srv\share\dir" gives ["srv","share","dir"], and only the server
                // and share are used.
                var bits = path.Split(new char[] { '\\' })
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToArray();
                if (bits.Length >= 2)
                {
                    string server = bits[0];
                    string share = bits[1];
                    string networkPath = @"\\" + server + @"\" + share;
                    // Held across choosing, mapping, reading and disconnecting the letter, so no
                    // other worker maps the same letter meanwhile.
                    using (new MutexWrapper(BrisaTec_DriveLetterMutexName))
                    {
                        string letter = CompactOneFile.GetAvailableDriveLetter() + "";
                        NetworkDrive.MapNetworkDrive(letter, networkPath);
                        long freeSpace = new DriveInfo(letter).AvailableFreeSpace;
                        // now delete it again, we'll map it properly for real later when we need it.
                        NetworkDrive.DisconnectNetworkDrive(letter, true);

                        return freeSpace;
                    }
                }
            }
            throw new Exception("Can't figure out free space on <" + path + ">");
        }

        private bool HaveWeExceededTheMaxHoursParam()
        {
            // 0 means no time limit.
            if (_settingsManager.MaxHours == 0)
                return false;

            // Serialises reads of the shared stopwatch across threads.
            using (new MutexWrapper("BRISATEC.CompactVHD.ReadStopwatch"))
            {
                if (_sharedStopwatch.Elapsed.TotalHours > _settingsManager.MaxHours)
                    return true;
                else
                    return false;
            }
        }

        private string ReplaceExtension(string fileName, string newExt)
        {
            // Replaces whatever follows the last dot anywhere in the path.
            string[] bits = fileName.Split('.');
            bits[bits.Length - 1] = newExt;
            fileName = String.Join(".", bits);
            return fileName;
        }

        private void CopyDiskIntoWorkSubDir()
        {
            _logManager.WriteInfo($"{_fileInfo.LogPrefix} Copying {   _fileInfo.OrigVHDFile} to { _fileInfo.WorkVHDFile}");
            try
            {
                // Overwrites any existing work file. Failures are rethrown with both paths in the
                // message.
                System.IO.File.Copy(_fileInfo.OrigVHDFile, _fileInfo.WorkVHDFile, true);
            }
            catch (System.Exception e)
            {
                string msg = $"Unable to copy { _fileInfo.OrigVHDFile} to { _fileInfo.WorkVHDFile}: Err={e.Message}";
                _logManager.WriteError($"{_fileInfo.LogPrefix} {msg}");
                throw new Exception(msg);
            }
        }

        private void ConvertDiskIntoWorkSubDir()
        {
            _logManager.WriteInfo($"{_fileInfo.LogPrefix} Converting {   _fileInfo.OrigVHDFile} to { _fileInfo.WorkVHDFile}");
            System.Diagnostics.Process vhdProc = new System.Diagnostics.Process();
            vhdProc.StartInfo.UseShellExecute = false;
            vhdProc.StartInfo.CreateNoWindow = false;
            vhdProc.StartInfo.FileName = CompactVHDs.GetFilenameOfVhdExe();
            // /log puts the tool's log in the work subdir, which survives a failure for
            // inspection.
            vhdProc.StartInfo.Arguments = "/upgradefrom \"" + _fileInfo.OrigVHDFile + "\" /path \"" + _fileInfo.WorkVHDFile + "\" /log \"" + _fileInfo.WorkSubDir + "\"";
            _logManager.WriteDebug("Starting: " + vhdProc.StartInfo.FileName + " " + vhdProc.StartInfo.Arguments);
            vhdProc.Start();
            vhdProc.WaitForExit();
            if (vhdProc.ExitCode != 0)
            {
                throw new Exception(string.Format("Error {0} converting from <{1}> to <{2}>, see VHD log in <{3}>", vhdProc.ExitCode, _fileInfo.OrigVHDFile, _fileInfo.WorkVHDFile, _fileInfo.WorkSubDir));
            }
        }

        internal char AttachAndGetDriveLetter_VHD(string workfn)
        {
            // The lock is held until the tool has mounted on the letter, so no other worker picks
            // it in between.
            using (new MutexWrapper(BrisaTec_DriveLetterMutexName))
            {
                char letter = CompactOneFile.GetAvailableDriveLetter();

                System.Diagnostics.Process vhdProc = new System.Diagnostics.Process();
                vhdProc.StartInfo.UseShellExecute = false;
                vhdProc.StartInfo.CreateNoWindow = true;
                vhdProc.StartInfo.FileName = CompactVHDs.GetFilenameOfVhdExe();
                vhdProc.StartInfo.Arguments = string.Format("/path \"{0}\" /mount \"{1}:\" /log \"{2}\"", workfn, letter, _fileInfo.WorkSubDir);
                _logManager.WriteDebug("Starting: " + vhdProc.StartInfo.FileName + " " + vhdProc.StartInfo.Arguments);
                vhdProc.Start();
                vhdProc.WaitForExit();
                if (vhdProc.ExitCode != 0)
                {
                    var errmsg = "VHD.exe /mount RC = " + vhdProc.ExitCode.ToString() + " (check vhd log file in " + _fileInfo.WorkSubDir + ")";
                    _logManager.WriteError(_fileInfo.LogPrefix + " " + errmsg);
                    throw new Exception(errmsg);
                }
                return letter;
            }
        }

        /// <summary>
        /// Check currently used drive letters and choose the highest letter free
        /// </summary>
        /// <returns></returns> 
        private static char GetAvailableDriveLetter()
        {
            // A, B and C are excluded, and the highest remaining letter is returned, e.g. Z when
            // free.
            List<char> letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToList();
            letters.Remove('A');
            letters.Remove('B');
            letters.Remove('C');    // never auto-use the usual OS reserved drive letters.

            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                // Drive names look like "D:\"; only lettered entries are removed.
                if (di.Name.Length > 1 && di.Name[1] == ':')
                {
                    char letter = di.Name[0];
                    letters.Remove(letter);
                }
            }

            if (letters.Any() == false)
                throw new Exception("No drive letters available");
            return letters.Last();  // prefer high letters, e.g. Z as opposed to, say, K
        }

        private void DeFrag(char letter)
        {
            try
            {
                _logManager.WriteInfo(_fileInfo.LogPrefix + string.Format(" Running DEFRAG on {0}: drive", letter));
                Process defragProc = new Process();
                defragProc.StartInfo.UseShellExecute = false;
                defragProc.StartInfo.CreateNoWindow = false;
                defragProc.StartInfo.FileName = "Defrag";
                defragProc.StartInfo.Arguments = letter + ":";
                _logManager.WriteDebug("Starting: " + defragProc.StartInfo.FileName + " " + defragProc.StartInfo.Arguments);
                // Output and errors are read asynchronously through events so defrag cannot stall
                // on a full pipe. Its exit code is not checked, and a launch failure is only
                // logged.
                defragProc.StartInfo.RedirectStandardOutput = true;
                defragProc.OutputDataReceived += (object sender, DataReceivedEventArgs eventArgs) => {
                    if (!string.IsNullOrWhiteSpace(eventArgs.Data))
                    {
                        _logManager.WriteDebug(_fileInfo.LogPrefix + " DeFrag: " + eventArgs.Data);
                    }
                };
                defragProc.StartInfo.RedirectStandardError = true;
                defragProc.ErrorDataReceived += (object sender, DataReceivedEventArgs eventArgs) => {
                    if (!string.IsNullOrWhiteSpace(eventArgs.Data))
                    {
                        _logManager.WriteDebug(_fileInfo.LogPrefix + " DeFrag: " + eventArgs.Data);
                    }
                };
                defragProc.Start();
                defragProc.BeginOutputReadLine();
                defragProc.BeginErrorReadLine();
                defragProc.WaitForExit();
            }
            catch (Exception e)
            {
                _logManager.WriteError("Defag failed to launch");
                _logManager.WriteError(e.Message);
                _logManager.WriteError("...continuing, but savings may be less than expected...");
            }
        }

        private void FillUnallocatedSpaceWithZeros(char letter)
        {
            _logManager.WriteInfo(_fileInfo.LogPrefix + string.Format(" Filling unallocated space with zeros on {0}: drive", letter));

            byte[] array = new byte[4096];   // 4KB
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = 0;
            }

            string name = string.Format(@"{0}:\DeleteMe.000", letter);
            // Writes until the volume is full. The resulting write exception is the expected way
            // out of the loop and is swallowed. Deleting the file then leaves the zeroed blocks
            // free.
            try
            {
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.OpenWrite(name)))
                {
                    // this gets progressively slower as the free space decreases!
                    while (true)
                        bw.Write(array);
                }
            }
            catch (Exception)
            {
            }
            File.Delete(name);
        }

        private void Compact_VHD(string workfn)
        {
            _logManager.WriteInfo(_fileInfo.LogPrefix + " Compacting " + workfn);

            System.Diagnostics.Process vhdProc = new System.Diagnostics.Process();
            vhdProc.StartInfo.UseShellExecute = false;
            vhdProc.StartInfo.CreateNoWindow = true;
            vhdProc.StartInfo.FileName = CompactVHDs.GetFilenameOfVhdExe();
            // Must run on the detached file.
            vhdProc.StartInfo.Arguments = "/compact /path \"" + workfn + "\" /log \"" + _fileInfo.WorkSubDir + "\"";
            _logManager.WriteDebug("Starting: " + vhdProc.StartInfo.FileName + " " + vhdProc.StartInfo.Arguments);
            vhdProc.Start();
            vhdProc.WaitForExit();
            if (vhdProc.ExitCode != 0)
            {
                var errmsg = "VHD.exe /compact RC = " + vhdProc.ExitCode.ToString() + " (check vhd log file in " + _fileInfo.WorkSubDir + ")";
                _logManager.WriteError(_fileInfo.LogPrefix + " " + errmsg);
                throw new Exception(errmsg);
            }
        }

        /// <summary>
        /// Called from a finally block, so an exception thrown here replaces any exception already
        /// in flight.
        /// </summary>
        internal void Detach_VHD(string workfn)
        {
            _logManager.WriteInfo(_fileInfo.LogPrefix + " Detaching " + workfn);

            System.Diagnostics.Process vhdProc = new System.Diagnostics.Process();
            vhdProc.StartInfo.UseShellExecute = false;
            vhdProc.StartInfo.CreateNoWindow = true;
            vhdProc.StartInfo.FileName = CompactVHDs.GetFilenameOfVhdExe();
            vhdProc.StartInfo.Arguments = "/unmount /path \"" + workfn + "\" /log \"" + _fileInfo.WorkSubDir + "\"";
            _logManager.WriteDebug("Starting: " + vhdProc.StartInfo.FileName + " " + vhdProc.StartInfo.Arguments);
            vhdProc.Start();
            vhdProc.WaitForExit();
            if (vhdProc.ExitCode != 0)
            {
                var errmsg = "VHD.exe /unmount RC = " + vhdProc.ExitCode.ToString() + " (check vhd log file in " + _fileInfo.WorkSubDir + ")";
                _logManager.WriteError(_fileInfo.LogPrefix + " " + errmsg);
                throw new Exception(errmsg);
            }
        }
    }
}
