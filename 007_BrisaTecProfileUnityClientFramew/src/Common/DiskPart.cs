/*
 * Drives the Windows diskpart tool to create, attach, detach, format, mount, unmount, merge and
 * compact virtual disk files. Each public operation builds a short diskpart script from its
 * arguments, passing file, parent, label and mount paths through Sanitize, and hands it to
 * RunDiskPart. RunDiskPart launches diskpart under cmd.exe and writes the script to its standard
 * input. One private Run overload logs the script, output and exit code at debug level, and the
 * other owns the process. The exit code is only logged, so callers must check disk state
 * themselves to detect failure.
 */
using System;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public class DiskPart: IDiskPart
    {
        private readonly ILogManager _logManager;

        public DiskPart(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Builds a single create command; for example sizeInMb 1024 with typeFixed false gives
        /// "create vdisk file="C:\d\a.vhdx" maximum=1024 type=expandable", with maximum taken as
        /// megabytes.
        /// </summary>
        [Log(Args = true)]
        public virtual void Create(string file, long sizeInMb, bool typeFixed)
        {
            string[] cmds = new string[2]
              {
                string.Format("create vdisk file=\"{0}\" maximum={1} type={2}",  Sanitize(file), sizeInMb, typeFixed ? "fixed" : "expandable"),
                "exit"
              };
            RunDiskPart(cmds);
        }

        /// <summary>
        /// Creates a differencing disk whose parent is the given existing disk file.
        /// </summary>
        [Log(Args = true)]
        public virtual void Create(string file, string parent)
        {
            string[] cmds = new string[2]
              {
                "create vdisk file=\"" + Sanitize(file) + "\" parent=\"" + Sanitize(parent) + "\"",
                "exit"
              };
            RunDiskPart(cmds);
        }

        [Log(Args = true)]
        public virtual void Attach(string file)
        {
            string[] cmds = new string[3]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "attach vdisk",
                "exit"
              };
            RunDiskPart(cmds);
        }

        [Log(Args = true)]
        public virtual void Detach(string file)
        {
            string[] cmds = new string[3]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "detach vdisk",
                "exit"
              };
            RunDiskPart(cmds);
        }

        /// <summary>
        /// Attaches the disk, creates one primary partition, quick-formats it as NTFS with the
        /// label, then detaches, so the disk ends up detached again.
        /// </summary>
        [Log(Args = true)]
        public virtual void Format(string file, string label)
        {
            string[] cmds = new string[6]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "attach vdisk",
                "create partition primary",
                "format fs = ntfs label = \"" + Sanitize(label) + "\" quick",
                "detach vdisk",
                "exit"
              };
            RunDiskPart(cmds);
        }

        /// <summary>
        /// Runs two separate diskpart sessions: the first turns off automount, scrubs stale mount
        /// entries and attaches the disk; the second reselects it, attaches again, selects
        /// partition 1 and assigns the folder path. The list commands only add state to the logged
        /// output. Partition 1 matches the single partition that Format creates.
        /// </summary>
        [Log(Args = true)]
        public virtual void Mount(string file, string mountpoint)
        {
            string[] cmds1 = new string[9]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "automount disable",
                "automount scrub",
                "list partition",
                "list volume",
                "attach vdisk",
                "list partition",
                "list volume",
                "exit"
              };
            RunDiskPart(cmds1);
            string[] cmds2 = new string[11]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "list partition",
                "list volume",
                "attach vdisk",
                "list partition",
                "list volume",
                "select partition 1",
                "list partition",
                "list volume",
                "assign mount = \"" + Sanitize(mountpoint) + "\"",
                "exit"
              };
            RunDiskPart(cmds2);
        }

        /// <summary>
        /// Detaches the whole disk; selecting partition 1 first means a disk without that partition
        /// can make the session fail.
        /// </summary>
        [Log(Args = true)]
        public virtual void Unmount(string file)
        {
            string[] cmds = new string[4]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "select partition 1",
                "detach vdisk",
                "exit"
              };
            RunDiskPart(cmds);
        }

        /// <summary>
        /// Depth 1 merges this child disk's changes into its immediate parent only.
        /// </summary>
        [Log(Args = true)]
        public virtual void Merge(string file)
        {
            string[] cmds = new string[3]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "merge vdisk depth = 1",
                "exit"
              };
            RunDiskPart(cmds);
        }

        [Log(Args = true)]
        public virtual void Compact(string file)
        {
            string[] cmds = new string[3]
              {
                "select vdisk file=\"" + Sanitize(file) + "\"",
                "compact vdisk",
                "exit"
              };
            RunDiskPart(cmds);
        }

        /// <summary>
        /// Setting code page 437 before diskpart fixes the console encoding of the captured output.
        /// Every script above ends with "exit", which is what lets diskpart quit, because standard
        /// input is never closed and the output read would otherwise wait.
        /// </summary>
        [Log(Args = true)]
        public virtual void RunDiskPart(string[] cmds)
        {
            Run("cmd.exe", "/c chcp 437 && diskpart.exe", cmds, true);
        }

        /// <summary>
        /// Each command is one line quoted by the caller, so removing quotes, CR and LF keeps a
        /// value from closing its quoted argument or starting a new diskpart command. Null stays
        /// null and is then concatenated as an empty quoted value.
        /// </summary>
        private static string Sanitize(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Logging is all this overload adds. A non-zero exit code is written out but neither
        /// thrown nor returned.
        /// </summary>
        private void Run(string cmd, string args, string[] cmds, bool log)
        {
            if (log) _logManager.WriteDebug("cmd: " + cmd + " args: " + args + " cmds: " + string.Join(", ", cmds), Array.Empty<object>());
            int code = Run(cmd, args, cmds, out string stdOutput, out string stdError);
            if (log) _logManager.WriteDebug("stdOutput   : " + stdOutput, Array.Empty<object>());
            if (log) _logManager.WriteDebug("stdError    : " + stdError, Array.Empty<object>());
            if (log) _logManager.WriteDebug($"exitCode    : {code}", Array.Empty<object>());
        }

        private static int Run(string file, string args, string[] cmds, out string standardOutput, out string standardError)
        {
            // The whole script is written before any output is read, and diskpart runs it as it
            // reads. The returned ExitCode is that of cmd.exe, which after && reflects diskpart.
            using (Process process = new Process()
            {
                StartInfo =
                  {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    FileName = file,
                    Arguments = args
                  }
            })
            {
                process.Start();
                foreach (string cmd in cmds)
                    process.StandardInput.WriteLine(cmd);
                // Stderr is drained in the background while stdout is read, so neither pipe can
                // fill and block the process.
                var standardErrorTask = process.StandardError.ReadToEndAsync();
                standardOutput = process.StandardOutput.ReadToEnd();
                standardError = standardErrorTask.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
