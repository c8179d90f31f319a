/*
 * Drives the Windows diskpart tool to create, attach, format, mount, merge, compact and resize
 * virtual disk files. Each public operation starts its own diskpart session through the nested
 * DiskPartProcess and selects the vdisk by file path. It then sends a fixed script one command at
 * a time, reading output up to each DISKPART> prompt. The session ends in a finally block, so the
 * process is closed and disposed even when a step throws. Attach steps look in the 'detail disk'
 * output for localized diskpart messages from IDiskPartMui and retry through TryAgain. String
 * arguments pass through CleanArgument before they are placed inside quotes in a command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    /// <summary>
    /// Holds no per-call state besides the injected logger and message source, so each method runs
    /// in its own diskpart session and a failure in one session does not carry into another.
    /// </summary>
    public class DiskPart : IDiskPart
    {
        #region private fields

        private readonly ILogManager _logManager;
        /// <summary>
        /// Supplies the diskpart messages, in the installed UI language, that AttachVDisk looks for
        /// to recognise a failed attach.
        /// </summary>
        private readonly IDiskPartMui _diskPartMui;

        #endregion
        #region constructors

        public DiskPart(ILogManager logManager, IDiskPartMui diskPartMui)
        {
            _logManager = logManager;
            _diskPartMui = diskPartMui;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a new vdisk file with a single diskpart command; sizeInMb is sent as the maximum
        /// size in megabytes, and typeFixed picks fixed over expandable allocation.
        /// </summary>
        public void Create(string file, long sizeInMb, bool typeFixed)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                // For example, file C:\v\a.vhdx with 1024 and false sends: create vdisk
                // file="C:\v\a.vhdx" maximum=1024 type=expandable.
                process.IssueCommand(string.Format("create vdisk file=\"{0}\" maximum={1} type={2}", CleanArgument(file), sizeInMb, typeFixed ? "fixed" : "expandable"));
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Creates a differencing vdisk on top of the existing parent file; no size or type is
        /// sent, only the two paths.
        /// </summary>
        public void Create(string file, string parent)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();

                process.WaitForPrompt();
                process.IssueCommand("create vdisk file=\"" + CleanArgument(file) + "\" parent=\"" + CleanArgument(parent) + "\"");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Attaches the vdisk without requiring a volume on it; the result of AttachVDisk is not
        /// used, so even an attach that fails all retries ends the session without an exception.
        /// </summary>
        public void Attach(string file, int maxTries, int sleepMs)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                AttachVDisk(process, false, true, maxTries, sleepMs);
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Attaches the vdisk and returns the letter of the volume that appeared; the letter is
        /// computed before 'exit' is sent, and End still runs in finally after the return value is
        /// set.
        /// </summary>
        public char AttachAndGetDriveLetter(string file, int maxTries, int sleepMs)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                var driveLetter = AttachVDiskAndGetDriveLetter(process, maxTries, sleepMs);
                process.IssueCommand("exit");
                return driveLetter;
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Selects and detaches the vdisk; diskpart's replies are only logged, not checked, so this
        /// returns normally whatever diskpart reports.
        /// </summary>
        public void Detach(string file)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                process.IssueCommand("detach vdisk");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Attaches the vdisk, creates one primary partition, quick-formats it as NTFS with the
        /// given label and detaches it again; the order matters because format acts on the
        /// partition just created.
        /// </summary>
        public void Format(string file, string label, int maxTries, int sleepMs)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                // Only a missing selected disk counts as failure here, since a fresh disk has no
                // volume yet; on failure the format steps are skipped and the method returns
                // without an exception.
                if (!AttachVDisk(process, false, true, maxTries, sleepMs))
                {
                    process.IssueCommand("exit");
                    return;
                }
                process.IssueCommand("create partition primary");
                process.WaitForPrompt();
                process.IssueCommand("format fs = ntfs label = \"" + CleanArgument(label) + "\" quick");
                process.WaitForPrompt();
                // The disk is detached before exit, so a successful Format leaves the vdisk
                // unattached.
                process.IssueCommand("detach vdisk");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Attaches the vdisk and mounts its first partition at the folder path mountpoint instead
        /// of a drive letter.
        /// </summary>
        public void Mount(string file, string mountpoint, int maxTries, int sleepMs)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();

                // Here an attach that shows no volumes also counts as failure, because the next
                // steps select partition 1 and give it a mount path; on failure Mount returns
                // quietly, and VhdExeCommandV2.Mount then finds the folder is not a reparse point.
                if (!AttachVDisk(process, true, true, maxTries, sleepMs))
                {
                    process.IssueCommand("exit");
                    return;
                }
                // Partition 1 is taken to hold the volume, matching the single primary partition
                // that Format creates.
                process.IssueCommand("select partition 1");
                process.WaitForPrompt();
                process.IssueCommand("assign mount = \"" + CleanArgument(mountpoint) + "\"");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Removes the mount path from partition 1 when one is given, then detaches the vdisk; with
        /// a null mountpoint only the detach is done.
        /// </summary>
        public void Unmount(string file, string mountpoint)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                process.IssueCommand("select partition 1");
                process.WaitForPrompt();
                if (mountpoint != null)
                {
                    process.IssueCommand("remove mount = \"" + CleanArgument(mountpoint) + "\"");
                    process.WaitForPrompt();
                }
                process.IssueCommand("detach vdisk");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        public void Merge(string file)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");
                process.WaitForPrompt();
                // depth = 1 merges the selected differencing disk only into its immediate parent,
                // one level up the chain.
                process.IssueCommand("merge vdisk depth = 1");
                // no attempt will be made to delete the source file
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// compact vdisk reduces the physical size of the vdisk file; diskpart's reply is only
        /// logged, so a refusal does not surface as an exception.
        /// </summary>
        public void Compact(string file)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();
                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");

                process.WaitForPrompt();
                process.IssueCommand("compact vdisk");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        public void Expand(string file, long newCapacityMegabytes)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();

                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");

                process.WaitForPrompt();
                // For 20480 the command is expand vdisk maximum=20480; this grows only the disk's
                // capacity, not the partition inside it, which Extend handles.
                process.IssueCommand(string.Format("expand vdisk maximum={0}", newCapacityMegabytes));
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        /// <summary>
        /// Attaches the vdisk, selects partition partNumber, extends it, then detaches; with
        /// partNumber 1 the selection command is select partition 1.
        /// </summary>
        public void Extend(string file, int partNumber, int maxTries, int sleepMs)
        {
            var process = new DiskPartProcess(_logManager);
            try
            {
                process.Start();

                process.WaitForPrompt();
                process.IssueCommand("select vdisk file=\"" + CleanArgument(file) + "\"");

                process.WaitForPrompt();
                if (!AttachVDisk(process, false, true, maxTries, sleepMs))
                {
                    process.IssueCommand("exit");
                    return;
                }
                process.IssueCommand(string.Format("select partition {0}", partNumber));
                process.WaitForPrompt();
                // extend with no size grows the selected partition over the contiguous unallocated
                // space after it, such as space added by Expand.
                process.IssueCommand("extend");
                process.WaitForPrompt();
                process.IssueCommand("detach vdisk");
                process.WaitForPrompt();
                process.IssueCommand("exit");
            }
            finally
            {
                string standardOutput, standardError;
                process.End(out standardOutput, out standardError);
            }
        }

        #endregion
        #region private methods

        // quotes and line breaks would end the argument or start another diskpart command
        private static string CleanArgument(string value)
        {
            // Null passes through as null; a value with a quote, a CR and an LF, such as
            // a"b<CR><LF>c, becomes abc.
            return value?.Replace("\"", "").Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Both getters read the cached diskpart message text from IDiskPartMui, which loads it on
        /// first use.
        /// </summary>
        private string GetNoVolumes()
        {
            return _diskPartMui.GetNoVolumes;
        }
        private string GetNoDiskSelected()
        {
            return _diskPartMui.GetNoDiskSelected;
        }

        /// <summary>
        /// Attaches the selected vdisk and judges the result from the 'detail disk' output; each
        /// flag turns on one message check, and a match on either sends the same pair of commands
        /// through TryAgain. Returns false only when TryAgain runs out of tries, after 'exit' has
        /// already been sent, so callers stop issuing commands.
        /// </summary>
        private bool AttachVDisk(DiskPartProcess process, bool noVolumeMeansError, bool noDiskSelectedMeansError, int maxTries, int sleepMs)
        {
            process.IssueCommand("attach vdisk");
            process.WaitForPrompt();
            process.IssueCommand("detail disk");
            var response = process.WaitForPrompt();
            if (response == null)
                return true;
            var metFailCondition = false;
            // Contains looks for the whole localized message, including its line breaks, anywhere
            // in the detail disk output.
            if (noVolumeMeansError && response.Contains(GetNoVolumes()))
            {
                _logManager.WriteWarning("*****************************************************************************************************************");
                _logManager.WriteWarning("attach attempt failed, a volume was expected");
                metFailCondition = true;
            }
            if (noDiskSelectedMeansError && response.Contains(GetNoDiskSelected()))
            {
                _logManager.WriteWarning("*****************************************************************************************************************");
                _logManager.WriteWarning("attach attempt failed, a selected disk was expected");
                metFailCondition = true;
            }
            if (metFailCondition)
            {
                // Passing null for a message turns off that check in TryAgain, so retries use the
                // same conditions as the first attempt; with the first attempt added, up to
                // maxTries + 1 attaches are tried in all.
                if (!process.TryAgain(maxTries, sleepMs, "attach vdisk", "detail disk", noVolumeMeansError ? GetNoVolumes() : null, noDiskSelectedMeansError ? GetNoDiskSelected() : null))
                {
                    process.IssueCommand("exit");
                    return false;
                }
            }
            return true;
        }

        // finds the drive letter additionaly attached from a command like 'attach vdisk'
        private char AttachVDiskAndGetDriveLetter(DiskPartProcess process, int maxTries, int sleepMs)
        {
            // The named mutex serializes this step with every other caller that uses the same
            // name, including other processes, so no other volume can appear between the two 'list
            // volume' listings and be taken for this one; WaitOne blocks with no timeout.
            using (var mutex = new Mutex(false, "BRISATEC.AttachVDiskAndGetDriveLetter"))
            {
                mutex.WaitOne();
                try
                {
                // The listing before attaching is the baseline; attach's own output is read and
                // discarded so the next read starts after a fresh prompt.
                var before = process.IssueCommandAndGetResponseLines("list volume");
                process.IssueCommandAndGetResponseLines("attach vdisk");

                int tries = 0;
                List<string> after;
                while (true)
                {
                    after = process.IssueCommandAndGetResponseLines("list volume");
                    // Polls until the number of listed lines changes; tries counts the pauses, so
                    // with maxTries 3 the list is read up to five times with four pauses before
                    // falling through to the difference check.
                    if (after.Count() != before.Count() || tries > maxTries)
                        break;
                    // there were no changes after the attach command, try again after a pause
                    tries++;
                    Thread.Sleep(sleepMs);
                }
                // Except compares distinct whole lines, so a row whose status text changed also
                // counts as different; exactly one differing line is required, else an exception
                // is thrown.
                var difference = after.Except(before).ToList();
                if (difference.Count() != 1)
                    throw new Exception("AttachVDiskAndGetDriveLetter can't find new drive letter");
                var row = difference.Single();
                // For a row such as Volume 3     E   New Volume  NTFS, splitting on spaces and
                // dropping empties gives Volume, 3, E, and so on; the third word is the letter.
                var words = row.Split(' ').Where(w => w != "").ToList();
                // A row without a letter, whose third word is then its label or type, fails the
                // single-character test.
                if (words.Count < 3 || words[0] != "Volume" || words[2].Length != 1)
                    throw new Exception("AttachVDiskAndGetDriveLetter can't find new drive letter in " + row);
                return words[2][0];
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
        #endregion
        
        #region private classes

        #region DiskPartProcess class

        /// <summary>
        /// Wraps one interactive diskpart session over redirected standard streams. Start must come
        /// first; each IssueCommand is then matched by a WaitForPrompt so the reader stays aligned
        /// with the next prompt, and End must run once to close input, drain output and dispose the
        /// process.
        /// </summary>
        private class DiskPartProcess
        {
            #region private fields

            /// <summary>
            /// Null until Start runs; every other member uses it without a check.
            /// </summary>
            private Process _process;
            private readonly ILogManager _logManager;

            #endregion
            #region constructors

            public DiskPartProcess(ILogManager logManager)
            {
                _logManager = logManager;
            }

            #endregion
            #region private methods

            /// <summary>
            /// diskpart runs under cmd /c with input, output and error redirected and no window, so
            /// commands are written to its input and replies read back from its output.
            /// </summary>
            public void Start()
            {
                _process = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        FileName = "cmd.exe",
                        Arguments = "/c diskpart.exe"
                    }
                };
                _process.Start();
            }

            /// <summary>
            /// Reads output one character at a time, since the prompt is not followed by a line
            /// break and a line-based read would block on it. Returns everything read up to and
            /// including the prompt, or up to end of stream if the process exits first, and logs
            /// complete lines as they arrive.
            /// </summary>
            public string WaitForPrompt()
            {
                var reader = _process.StandardOutput;
                var result = new StringBuilder();
                var buffer = new StringBuilder();
                var current = '\0';
                while (true)
                {
                    var last = current;
                    var read = reader.Read();
                    if (read < 0)
                        break;
                    current = (char)read;
                    buffer.Append(current);
                    result.Append(current);
                    // buffer holds only the text since the last CRLF, so the prompt check below
                    // matches only when DISKPART> starts a line.
                    if (last == '\r' && current == '\n')
                    {
                        // emit complete lines to the logger
                        var line = buffer.ToString();
                        buffer.Clear();
                        _logManager.WriteDebug(line);
                    }
                    else if (last == '>' && current == ' ' && buffer.ToString().Equals("DISKPART> "))
                    {
                        // break on the DISKPART> prompt
                        break;
                    }
                }
                // emit any remaining 'partial' line to the logger
                var last2 = buffer.ToString();
                buffer.Clear();
                // After a prompt this logs the prompt text itself; after end of stream it logs any
                // unterminated tail.
                _logManager.WriteDebug(last2);
                return result.ToString();
            }

            /// <summary>
            /// Sends one line to diskpart without reading a reply; the caller must follow with
            /// WaitForPrompt, except for 'exit', whose output End drains.
            /// </summary>
            public void IssueCommand(string command)
            {
                _logManager.WriteDebug(command);
                _logManager.WriteDebug("");
                _process.StandardInput.WriteLine(command);
            }
            /// <summary>
            /// For a reply of CRLF, two volume rows, CRLF, CRLF and then the prompt, the result is
            /// just the two rows, with their leading spaces kept.
            /// </summary>
            public List<string> IssueCommandAndGetResponseLines(string command)
            {
                IssueCommand(command);
                // this implementation relies on the existing WaitForPrompt breakpoint along with the standard
                //  <cr><lf>DISKPART> <space> terminator after the command
                // the logic does an extra split on <lf>, trims the <cr> space suffix,
                //  removes the 'DISKPART>' line and then removes all blank lines
                return WaitForPrompt()
                    .Split('\n')                    // break into lines
                    .Select(x => x.TrimEnd('\r',' '))              // remove trailing spaces and carriage returns
                    .Where(x => x != "DISKPART>")
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();
            }

            /// <summary>
            /// Reissues cmd1 and cmd2 and checks the reply to cmd2 for either fail message; a reply
            /// with neither counts as success. tryNumber is compared with maxTries only after a
            /// failure, so maxTries 3 gives at most three rounds with two pauses between them.
            /// </summary>
            public bool TryAgain(int maxTries, int sleepMs, string cmd1, string cmd2, string failMessage1, string failMessage2)
            {
                int tryNumber = 0;
                while (true)
                {
                    tryNumber++;

                    IssueCommand(cmd1);
                    WaitForPrompt();
                    IssueCommand(cmd2);
                    var response = WaitForPrompt();
                    if (response == null)
                        return true;
                    // A null message disables its check, so with both messages null the first
                    // round succeeds.
                    var hit1 = failMessage1 != null && response.Contains(failMessage1);
                    var hit2 = failMessage2 != null && response.Contains(failMessage2);
                    // did it succeed?
                    if (!hit1 && !hit2)
                        return true;

                    if (tryNumber == maxTries)
                    {
                        _logManager.WriteDebug(string.Format("command failed for the final time on try {0}", tryNumber));
                        return false;
                    }
                    _logManager.WriteDebug("*****************************************************************************************************************");
                    _logManager.WriteDebug(string.Format("command failed on try {0}, will sleep for {1} then retry...", tryNumber, sleepMs));
                    Thread.Sleep(sleepMs);
                }
            }

            /// <summary>
            /// Closing input makes diskpart see end of input and exit; the remaining output and
            /// error are then read to the end before waiting for exit, and Dispose in finally
            /// releases the process even if reading throws.
            /// </summary>
            public void End(out string standardOutput, out string standardError)
            {
                try
                {
                    _process.StandardInput.Close();
                    standardOutput = _process.StandardOutput.ReadToEnd();
                    standardError = _process.StandardError.ReadToEnd();
                    _process.WaitForExit();
                    var exitCode = _process.ExitCode;
                    _logManager.WriteDebug("stdOutput   : " + standardOutput);
                    _logManager.WriteDebug("stdError    : " + standardError);
                    _logManager.WriteDebug(string.Format("exitCode    : {0}", exitCode));
                }
                finally
                {
                    _process.Dispose();
                }
            }

            #endregion
        }
        #endregion

        #endregion
    }
}
