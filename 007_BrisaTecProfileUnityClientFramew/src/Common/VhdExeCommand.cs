using System;
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>
    /// Runs the product's vhd.exe: "/path" names the disk and a verb switch (/create, /mount,
    /// /unmount, /merge, ...) the work, as the compact tool (033) calls it.
    /// </summary>
    public class VhdExeCommand : IVhdExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly ITriggerExeCommand _triggerExeCommand;

        public VhdExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager, ITriggerExeCommand triggerExeCommand)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _triggerExeCommand = triggerExeCommand;
        }

        [Log(Args = true)]
        public virtual void Create(string vhdFileNameAndPath, int sizeInGb, bool compress, bool fixedFormat, string vhdMountPath = null, string workingDirectory = null)
        {
            // Example: ("d:\p.vhdx", 10, true, false, "d:\m") gives /create /path "d:\p.vhdx"
            // /size 10 /compress /mount "d:\m" /log "<log directory>".
            var args = $"/create /path \"{vhdFileNameAndPath}\" /size {sizeInGb}";
            if (compress)
                args += " /compress";
            if (fixedFormat)
                args += " /fixed";
            // The disk is mounted by the same call only when a mount path is given.
            if (!string.IsNullOrEmpty(vhdMountPath))
                args += $" /mount \"{vhdMountPath}\"";
            // Create never elevates. It calls vhd.exe directly, in the given working directory,
            // and always throws on failure.
            Run(new Command(_appPaths.VhdExe, Logged(args)) { WorkingDirectory = workingDirectory }, false);
        }

        [Log(Args = true)]
        public virtual void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath, bool elevate = false)
        {
            // With elevate, the whole vhd.exe call is wrapped in trigger /elevate without /async,
            // so the exit code is still checked after the trigger waits.
            Run(Build($"/createchild /parent \"{parentVhdFileNameAndPath}\" /path \"{childVhdFileNameAndPath}\"", elevate), false);
        }

        [Log(Args = true)]
        public virtual void Mount(string vhdFileNameAndPath, string vhdMountPath, string workingDirectory = null, bool readOnly = false)
        {
            var args = $"/path \"{vhdFileNameAndPath}\" /mount \"{vhdMountPath}\"" + (readOnly ? " /readonly" : "");
            Run(new Command(_appPaths.VhdExe, Logged(args)) { WorkingDirectory = workingDirectory }, false);
        }

        [Log(Args = true)]
        public virtual void Mount(string vhdFileNameAndPath, string vhdMountPath, int timeOutInMs, bool systemFlag, bool elevate)
        {
            // The timeout is set on the built command, which is the trigger's command when
            // elevated.
            var command = Build($"/path \"{vhdFileNameAndPath}\" /mount \"{vhdMountPath}\"" + (systemFlag ? " /system" : ""), elevate);
            command.TimeoutMs = timeOutInMs;
            Run(command, false);
        }

        /// <summary>
        /// Mounts each disk in its own folder under vhdMountPath (named after the disk file) and
        /// returns the folders of those that mounted; a failure is logged and skipped.
        /// </summary>
        [Log(Args = true)]
        public virtual List<string> Mount(List<string> vhdFileNameAndPaths, string vhdMountPath, bool systemFlag)
        {
            var mounted = new List<string>();
            foreach (var vhd in vhdFileNameAndPaths)
            {
                // Folders are named after the file name without extension. Two disks with the same
                // name in different folders therefore share one mount folder.
                var mountPath = Path.Combine(vhdMountPath, Path.GetFileNameWithoutExtension(vhd));
                try
                {
                    // The folder is created before mounting and is kept even when the mount fails.
                    Directory.CreateDirectory(mountPath);
                    Run(Build($"/path \"{vhd}\" /mount \"{mountPath}\"" + (systemFlag ? " /system" : ""), false), false);
                    mounted.Add(mountPath);
                }
                catch (Exception ex)
                {
                    // Failures are logged, not thrown, so the result can be shorter than the
                    // input. An empty input gives an empty list.
                    _logManager.WriteError(ex, "mount of " + vhd + " failed");
                }
            }
            return mounted;
        }

        public virtual void Unmount(string vhdFileNameAndPath, bool ignoreErrors, string workingDirectory = null, string runAs = null, bool elevate = false)
        {
            Unmount(vhdFileNameAndPath, ignoreErrors, workingDirectory, runAs, elevate, out _, out _);
        }

        /// <summary>runAs names the account whose mount is undone (passed to vhd.exe as /runas).</summary>
        [Log(Args = true)]
        public virtual void Unmount(string vhdFileNameAndPath, bool ignoreErrors, string workingDirectory, string runAs, bool elevate, out string exe, out string args)
        {
            // runAs is quoted and added only when non-empty.
            var command = Build($"/unmount /path \"{vhdFileNameAndPath}\"" + (string.IsNullOrEmpty(runAs) ? "" : $" /runas \"{runAs}\""), elevate);
            command.WorkingDirectory = workingDirectory;
            // They report the command actually run, which is the trigger's when elevated.
            exe = command.FileName;
            args = command.Arguments;
            Run(command, ignoreErrors);
        }

        [Log(Args = true)]
        public virtual int Merge(string childVhdFileNameAndPath, bool deleteChild, bool ignoreErrors)
        {
            // Returns vhd.exe's exit code, which may be non-zero when ignoreErrors is true.
            return Run(Build(MergeArgs(childVhdFileNameAndPath, deleteChild), false), ignoreErrors);
        }

        [Log(Args = true)]
        public virtual void Merge(string childVhdFileNameAndPath, bool deleteChild, out string exe, out string args)
        {
            // This overload never elevates. The args it reports lack the /log part, which the run
            // itself includes.
            exe = _appPaths.VhdExe;
            args = MergeArgs(childVhdFileNameAndPath, deleteChild);
            Run(new Command(exe, Logged(args)), false);
        }

        /// <summary>
        /// Points the FlexApp driver at the redirect path; a null flexappEnabled leaves that
        /// setting as it is.
        /// </summary>
        [Log(Args = true)]
        public virtual void SetConfigXml(string redirectPath, bool? flexappEnabled)
        {
            var args = $"/setconfig /redirect \"{redirectPath}\"";
            if (flexappEnabled.HasValue)
                args += " /flexapp " + (flexappEnabled.Value ? "true" : "false");
            Run(new Command(_appPaths.VhdExe, Logged(args)), false);
        }

        [Log(Args = true)]
        public virtual void FlexDisk(int timeOutMs)
        {
            // The timeout is the only setting; there is no elevation and no working directory.
            Run(new Command(_appPaths.VhdExe, Logged("/flexdisk")) { TimeoutMs = timeOutMs }, false);
        }

        private static string MergeArgs(string child, bool deleteChild)
        {
            return $"/merge /path \"{child}\"" + (deleteChild ? " /delete" : "");
        }

        private string Logged(string args)
        {
            return args + $" /log \"{_logManager.LogDirectory}\"";
        }

        private Command Build(string args, bool elevate)
        {
            var exe = _appPaths.VhdExe;
            args = Logged(args);
            // When elevated, the trigger logs to the same directory as vhd.exe.
            if (elevate)
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args, false, _logManager.LogDirectory);
            return new Command(exe, args);
        }

        /// <summary>A non-zero exit code throws unless ignoreErrors; it is returned either way.</summary>
        private int Run(Command command, bool ignoreErrors)
        {
            var exitCode = _commandLineManager.Run(command);
            if (exitCode != 0 && !ignoreErrors)
                throw new Exception($"{command.FileName} {command.Arguments} failed with exit code {exitCode}");
            return exitCode;
        }
    }
}
