/*
 * Tears down a user's virtual disk in a fixed order. It picks an identity and probes the paths,
 * then flushes the mount point, unmounts the disk and merges the child disk. After that it uploads
 * the parent disk to cloud storage and deletes the job source file. Each later step is skipped
 * when its path is empty and has its own catch, so a failure is logged and the next step still
 * runs. The chosen token and environment block travel as a pair. When either is zero, commands run
 * directly in this process; when both are set, existence checks, unmount and merge run through
 * CreateProcessAsUser under that identity. Flushing, uploading and file removal run in this
 * process.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class DetachVirtualDiskV2 : IDetachVirtualDiskV2
    {
        private readonly ICloudFileSystemReadWrite _fileSystem;
        private readonly ILogManager               _logManager;
        private readonly IRegistryManager          _registryManager;
        private readonly ITriggerExeCommand        _triggerExeCommand;
        private readonly IVhdExeCommand            _vhdExeCommand;
        private readonly IFlusherExe               _flusherExe;

        public DetachVirtualDiskV2(ICloudFileSystemReadWrite fileSystem, ILogManager logManager, IRegistryManager registryManager, IVhdExeCommand vhdExeCommand, ITriggerExeCommand triggerExeCommand, IFlusherExe flusherExe)
        {
            _fileSystem        = fileSystem;
            _logManager        = logManager;
            _registryManager   = registryManager;
            _vhdExeCommand     = vhdExeCommand;
            _triggerExeCommand = triggerExeCommand;
            _flusherExe        = flusherExe;
        }

        [Log(Args = true)]
        public virtual void Run(IntPtr userToken, IntPtr userEnvironmentBlock, bool virtualDiskModuleMode, string sid, string mountPath, string parentDiskPath, string childDiskPath, string cloudDiskPath, string jobSourceFile)
        {
            // This public entry always passes false for forceRunAsSystem; only a call to
            // RunInternal can force the system identity.
            RunInternal(userToken, userEnvironmentBlock, virtualDiskModuleMode, false, sid, mountPath, parentDiskPath, childDiskPath, cloudDiskPath, jobSourceFile);
        }

        [Log(Args = true)]
        protected virtual void RunInternal(IntPtr userToken, IntPtr userEnvironmentBlock, bool virtualDiskModuleMode, bool forceRunAsSystem, string sid, string mountPath, string parentDiskPath, string childDiskPath, string cloudDiskPath, string jobSourceFile)
        {
            _logManager.WriteDebug($"virtualDiskModuleMode : {virtualDiskModuleMode}");
            _logManager.WriteDebug($"forceRunAsSystem      : {forceRunAsSystem}");
            _logManager.WriteDebug($"sid                   : {sid}");
            _logManager.WriteDebug($"mountPath             : {mountPath}");
            _logManager.WriteDebug($"parentDiskPath        : {parentDiskPath}");
            _logManager.WriteDebug($"childDiskPath         : {childDiskPath}");
            _logManager.WriteDebug($"cloudDiskPath         : {cloudDiskPath}");
            _logManager.WriteDebug($"jobSourceFile         : {jobSourceFile}");

            // The disk to unmount is the child when one is given and the parent otherwise.
            // Example: child "" and parent "p.vhdx" give vhdPath "p.vhdx".
            var vhdPath = string.IsNullOrEmpty(childDiskPath) ? parentDiskPath : childDiskPath;
            _logManager.WriteDebug($"vhdPath               : {vhdPath}");

            // An empty parent ends the whole teardown, even when a child path, mount path or job
            // file was supplied.
            if (string.IsNullOrEmpty(parentDiskPath))
            {
                _logManager.WriteDebug("parent disk path was null or empty, done");
                return;
            }

            ChooseUser(virtualDiskModuleMode, forceRunAsSystem, userToken, userEnvironmentBlock, out var token, out var environmentBlock);

            // These results are only logged; none of the steps below consults them, so each step
            // is still attempted when its path was reported missing.
            var vhdPathExists       = FileExists(vhdPath, token, environmentBlock);
            var childDiskPathExists = FileExists(childDiskPath, token, environmentBlock);
            var parentDiskPathExists = FileExists(parentDiskPath, token, environmentBlock);
            var mountPathExists     = DirectoryExists(mountPath, token, environmentBlock);

            _logManager.WriteDebug($"vhdPathExists         : {vhdPathExists}");
            _logManager.WriteDebug($"childDiskPathExists   : {childDiskPathExists}");
            _logManager.WriteDebug($"parentDiskPathExists  : {parentDiskPathExists}");
            _logManager.WriteDebug($"mountPathExists       : {mountPathExists}");

            if (!string.IsNullOrEmpty(mountPath))
            {
                try
                {
                    // The order is flush, then unmount, then merge, then upload of parentDiskPath.
                    // The upload therefore reads the parent file only after the earlier steps have
                    // been attempted.
                    FlushMountPoint(mountPath, token, environmentBlock);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"failed to flush mountPath {ex.GetType().Name} {ex.Message}, continuing");
                }
            }
            else
            {
                _logManager.WriteDebug("mountPathExists is null or empty, will not flush");
            }

            if (!string.IsNullOrEmpty(vhdPath))
            {
                try
                {
                    Unmount(vhdPath, token, environmentBlock);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"failed to unmount vhdPath {ex.GetType().Name} {ex.Message}, continuing");
                }
            }
            else
            {
                _logManager.WriteDebug("vhdPath is null or empty, will not unmount");
            }

            if (!string.IsNullOrEmpty(childDiskPath))
            {
                try
                {
                    Merge(childDiskPath, token, environmentBlock);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"failed to merge/delete childDiskPath {ex.GetType().Name} {ex.Message}, continuing");
                }
            }
            else
            {
                _logManager.WriteDebug("childDiskPath is null or empty, will not merge");
            }

            if (!string.IsNullOrEmpty(cloudDiskPath))
            {
                try
                {
                    UploadVhd(cloudDiskPath, parentDiskPath);
                }
                catch (Exception ex)
                {
                    // Upload failures are logged at error level, unlike the other steps, but job
                    // file removal still runs afterwards.
                    _logManager.WriteError($"failed to uploadvhd cloudDiskPath {ex.GetType().Name} {ex.Message}, continuing");
                }
            }
            else
            {
                _logManager.WriteDebug("cloudDiskPath is null or empty, will not upload");
            }

            if (!string.IsNullOrEmpty(jobSourceFile))
            {
                try
                {
                    RemoveJobSourceFile(jobSourceFile);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"failed to remove jobSourceFile {ex.GetType().Name} {ex.Message}, continuing");
                }
            }
            else
            {
                _logManager.WriteDebug("jobSourceFile is null or empty, will not remove");
            }
        }

        /// <summary>
        /// The identity is chosen in this order of precedence: module mode, forced system, computer
        /// perms, service credentials, and last the caller's user. An output pair of zero, zero
        /// selects the direct, in-process path in Unmount, Merge and the existence checks.
        /// </summary>
        [Log]
        public virtual void ChooseUser(bool virtualDiskModuleMode, bool forceRunAsSystem, IntPtr userToken, IntPtr userEnvironmentBlock, out IntPtr token, out IntPtr environmentBlock)
        {
            // vdm always gets elevated the same user who opened the app, either admin or the user
            if (virtualDiskModuleMode)
            {
                // This branch returns before the zero check at the end, so a non-zero token can
                // leave with a zero environment block; downstream methods still take the direct
                // path, because they test each value for zero.
                _logManager.WriteDebug("virtualDiskModuleMode == true, will use provided user");
                token            = userToken;
                environmentBlock = userEnvironmentBlock;
                _logManager.WriteDebug($"out token            : {token}");
                _logManager.WriteDebug($"out environmentBlock : {environmentBlock}");
                return;
            }

            // if set by ForceScheduledTaskAsSystem, use an elevated system user
            if (forceRunAsSystem)
            {
                _logManager.WriteDebug("forceRunAsSystem == true, will use system user");
                token            = IntPtr.Zero;
                environmentBlock = IntPtr.Zero;
                _logManager.WriteDebug($"out token            : {token}");
                _logManager.WriteDebug($"out environmentBlock : {environmentBlock}");
                return;
            }

            // get admin perms from registry under either key
            GetPdSettings(out var pdUseServiceCredentials, out var pdUseComputerPerms);

            // if computer, use an elevated system user
            if (pdUseComputerPerms == "1")
            {
                _logManager.WriteDebug("pdUseComputerPerms == 1, will use system user");
                token            = IntPtr.Zero;
                environmentBlock = IntPtr.Zero;
                _logManager.WriteDebug($"out token            : {token}");
                _logManager.WriteDebug($"out environmentBlock : {environmentBlock}");
                return;
            }
            
            // if deploy settings admin, copy user token 
            if (pdUseServiceCredentials == "1")
            {
                // Only the exact string "1" turns a setting on; null, "0" or any other text falls
                // through. Because GetPdSettings forces this value to "0" when computer perms are
                // "1", the branch is reached only with computer perms off.
                _logManager.WriteDebug("pdUseServiceCredentials == 1, will use BrisaTec.ProfileUnity.Client.Service user");

                // this is a weird edge case already, adding in re-usability seems premature optimization...
                // avoid making this logic any more shared than it already is...
                try
                {
                    // Copies the token and environment of the process with this name; on failure
                    // both outputs are zeroed, and the check below turns that into the system
                    // identity.
                    CreateProcess.DuplicateTokenAndEnv("BrisaTec.ProfileUnity.Client.Service", out token, out environmentBlock);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"DuplicateTokenAndEnv error {ex.GetType().Name} {ex.Message}");
                    token            = IntPtr.Zero;
                    environmentBlock = IntPtr.Zero;
                }
            }
            // else just use current user token
            else
            {
                _logManager.WriteDebug("will use provided user");
                token            = userToken;
                environmentBlock = userEnvironmentBlock;
            }
            
            // if token fails or is missing, switch to system user
            if (token == IntPtr.Zero || environmentBlock == IntPtr.Zero)
            {
                // Example: a non-zero token with a zero environment block leaves here as zero,
                // zero, so commands run directly rather than as that user.
                _logManager.WriteWarning("actually, token or environmentBlock is missing, so will use system user");
                token            = IntPtr.Zero;
                environmentBlock = IntPtr.Zero;
            }

            _logManager.WriteDebug($"out token            : {token}");
            _logManager.WriteDebug($"out environmentBlock : {environmentBlock}");
        }

        [Log]
        protected virtual void GetPdSettings(out string pdUseServiceCredentials, out string pdUseComputerPerms)
        {
            // Each value is looked up in the first key and falls back to the Wow6432Node key only
            // when that lookup returns null, so the two settings can come from different keys.
            var paths = new[] { @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity" };

            // get admin perms from registry under 64 bit key
            pdUseServiceCredentials = _registryManager.GetValue(paths[0], "PdUseServiceCredentials", RegistryView.Default) ?? _registryManager.GetValue(paths[1], "PdUseServiceCredentials", RegistryView.Default);
            pdUseComputerPerms      = _registryManager.GetValue(paths[0], "PdUseComputerPerms", RegistryView.Default)      ?? _registryManager.GetValue(paths[1], "PdUseComputerPerms", RegistryView.Default);

            // override, admin implies computer scope
            if (pdUseComputerPerms == "1")
            {
                // Computer scope overrides service credentials, so a "1" here always makes
                // ChooseUser pick the system identity.
                _logManager.WriteDebug("pdUseComputerPerms is 1, so force pdUseServiceCredentials to 0");
                pdUseServiceCredentials = "0";
            }

            _logManager.WriteDebug("pdUseServiceCredentials : " + pdUseServiceCredentials);
            _logManager.WriteDebug("pdUseComputerPerms      : " + pdUseComputerPerms);
        }

        [Log(Args = true)]
        protected virtual void FlushMountPoint(string mountPath, IntPtr userToken, IntPtr environmentBlock)
        {
            _logManager.WriteDebug("mountPath : " + mountPath);

            if (string.IsNullOrEmpty(mountPath))
            {
                _logManager.WriteDebug("mountPath is null or empty, will not flush");
                return;
            }

            _logManager.WriteDebug("running directly");
            // The token and environment arguments are not used; the flusher runs in this process.
            _flusherExe.FlushMountPoint(mountPath);
        }

        /// <summary>
        /// An empty SID does nothing; otherwise the user's registry is flushed through the flusher
        /// in this process, whatever the token pair.
        /// </summary>
        [Log(Args = true)]
        protected virtual void FlushRegistry(string sid, IntPtr userToken, IntPtr environmentBlock)
        {
            _logManager.WriteDebug("sid : " + sid);

            if (string.IsNullOrEmpty(sid))
            {
                _logManager.WriteDebug("sid is null or empty, will not flush");
                return;
            }

            _logManager.WriteDebug("running directly");
            _flusherExe.FlushUserRegistry(sid);
        }

        [Log(Args = true)]
        protected virtual void Unmount(string vhdPath, IntPtr userToken, IntPtr environmentBlock)
        {
            _logManager.WriteDebug("vhdPath   : " + vhdPath);

            if (string.IsNullOrEmpty(vhdPath))
            {
                _logManager.WriteDebug("vhdPath is null or empty, will not unmount");
                return;
            }

            // If either value is zero, the unmount runs in this process. Otherwise the command
            // builder returns the exe and arguments without running them, and they are launched
            // elevated as the user.
            if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero)
            {
                _logManager.WriteDebug("running directly");
                _vhdExeCommand.Unmount(vhdPath, true);
            }
            else
            {
                _vhdExeCommand.Unmount(vhdPath, true, null, null, false, out var exe, out var args);
                RunElevatedAsUser(exe, args, userToken, environmentBlock);
            }
        }

        [Log(Args = true)]
        protected virtual void Merge(string childDiskPath, IntPtr userToken, IntPtr environmentBlock)
        {
            _logManager.WriteDebug("childDiskPath   : " + childDiskPath);

            if (string.IsNullOrEmpty(childDiskPath))
            {
                _logManager.WriteDebug("childDiskPath is null or empty, will not merge");
                return;
            }

            // Uses the same either-zero test as Unmount: direct merge in this process, or a built
            // command launched elevated as the user.
            if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero)
            {
                _logManager.WriteDebug("running directly");
                _vhdExeCommand.Merge(childDiskPath, true, true);
            }
            else
            {
                _vhdExeCommand.Merge(childDiskPath, true, out var exe, out var args);
                RunElevatedAsUser(exe, args, userToken, environmentBlock);
            }
        }

        [Log(Args = true)]
        protected virtual bool DirectoryExists(string path, IntPtr userToken, IntPtr environmentBlock)
        {
            try
            {
                _logManager.WriteDebug("path     : " + path);

                if (string.IsNullOrEmpty(path))
                {
                    _logManager.WriteDebug("path is null or empty, directory exists will return false");
                    return false;
                }

                // With no usable user identity, the check sees this process's view of the file
                // system; otherwise cmd.exe runs as the user, so the answer reflects what that
                // user can reach.
                if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero)
                {
                    _logManager.WriteDebug("running via Directory.Exists");
                    return Directory.Exists(path);
                }

                // The path is wrapped in double quotes on the cmd line, so a path that contains a
                // quote is reported as missing and never passed to cmd.
                if (path.IndexOf('"') >= 0)
                {
                    _logManager.WriteDebug("path contains a quote, directory exists will return false");
                    return false;
                }

                _logManager.WriteDebug("running via CreateProcessAsUser");
                var result = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, "cmd.exe", $"/c IF EXIST \"{path}\" ECHO true");
                _logManager.WriteDebug("ExitCode : " + result.ExitCode);
                _logManager.WriteDebug("Output   : " + result.Output);
                _logManager.WriteDebug("Error    : " + result.Error);

                // The path counts as existing only when the output starts with "true" in any
                // letter case; null output, empty output or error text all give false.
                return (result.Output?.StartsWith("true", StringComparison.InvariantCultureIgnoreCase)).GetValueOrDefault(false);
            }
            catch (Exception ex)
            {
                // Any exception, including a failure to start the process, becomes false, so
                // callers cannot tell "missing" from "could not check".
                _logManager.WriteWarning("failed to get directory exists information. " + ex.GetType().Name + " " + ex.Message + ", continuing");
                return false;
            }
        }

        /// <summary>
        /// Works like DirectoryExists, with File.Exists on the direct path, and is public so other
        /// classes can use the same user-scoped check.
        /// </summary>
        [Log(Args = true)]
        public virtual bool FileExists(string file, IntPtr userToken, IntPtr environmentBlock)
        {
            try
            {
                _logManager.WriteDebug("file     : " + file);

                if (string.IsNullOrEmpty(file))
                {
                    _logManager.WriteDebug("file is null or empty, file exists will return false");
                    return false;
                }

                if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero)
                {
                    _logManager.WriteDebug("running via File.Exists");
                    return File.Exists(file);
                }

                if (file.IndexOf('"') >= 0)
                {
                    _logManager.WriteDebug("file contains a quote, file exists will return false");
                    return false;
                }

                _logManager.WriteDebug("running via CreateProcessAsUser");
                var result = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, "cmd.exe", $"/c IF EXIST \"{file}\" ECHO true");
                _logManager.WriteDebug("ExitCode : " + result.ExitCode);
                _logManager.WriteDebug("Output   : " + result.Output);
                _logManager.WriteDebug("Error    : " + result.Error);

                return (result.Output?.StartsWith("true", StringComparison.InvariantCultureIgnoreCase)).GetValueOrDefault(false);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("failed to get file exists information. " + ex.GetType().Name + " " + ex.Message + ", continuing");
                return false;
            }
        }

        [Log(Args = true)]
        protected virtual void UploadVhd(string cloudVhd, string tempLocalVhd)
        {
            // A null or non-cloud destination makes this a no-op, so a local cloudDiskPath leaves
            // the parent disk file where it is.
            if (cloudVhd == null || !_fileSystem.Path.IsCloud(cloudVhd))
            {
                _logManager.WriteDebug("cloudVhd is actually not cloud so, done");
                return;
            }

            if (!File.Exists(tempLocalVhd))
            {
                _logManager.WriteWarning("tempLocalVhd does not exist, done");
                return;
            }

            // The local copy is deleted only after Upload returns; if Upload throws, the file and
            // its folders stay and RunInternal logs the error.
            _fileSystem.File.Upload(tempLocalVhd, cloudVhd, true);

            if (File.Exists(tempLocalVhd))
            {
                _logManager.WriteDebug("deleting tempLocalVhd");
                File.Delete(tempLocalVhd);

                // Example: for C:\t\a\b\disk.vhdx the file is deleted, then C:\t\a\b if no files
                // remain anywhere under it, then C:\t\a by the same test; C:\t is never touched.
                var parentFolder = Path.GetDirectoryName(tempLocalVhd);
                DeleteDirectoryIfEmpty(parentFolder);

                var gpoFolder = Path.GetDirectoryName(parentFolder);
                DeleteDirectoryIfEmpty(gpoFolder);
            }
        }

        [Log(Args = true)]
        protected virtual void RemoveJobSourceFile(string jobSourceFile)
        {
            // Only null is screened here; an empty or missing path logs a warning through the
            // File.Exists check and deletes nothing.
            if (jobSourceFile == null)
            {
                _logManager.WriteDebug("jobSourceFile is null, done");
                return;
            }

            if (!File.Exists(jobSourceFile))
            {
                _logManager.WriteWarning("jobSourceFile does not exist, done");
                return;
            }

            if (File.Exists(jobSourceFile))
            {
                _logManager.WriteDebug("deleting jobSourceFile");
                File.Delete(jobSourceFile);
            }
        }

        [Log(Args = true)]
        protected virtual void DeleteDirectoryIfEmpty(string dir)
        {
            // Files are counted through all subfolders, so a tree holding only empty folders
            // counts as empty and is removed by the recursive delete; a missing folder makes
            // GetFiles throw.
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                _logManager.WriteDebug("deleting path '" + dir + "'");
                Directory.Delete(dir, true);
            }
            else
            {
                _logManager.WriteDebug("will not delete path '" + dir + "', still has files:");
                foreach (var file in files)
                {
                    _logManager.WriteDebug("   " + file);
                }
            }
        }

        [Log(Args = true)]
        protected virtual uint RunElevatedAsUser(string exe, string args, IntPtr userToken, IntPtr environmentBlock)
        {
            // BuildElevateCommand may not be used if elevated, so make sure these are stripped before calling CreateProcessAsUser
            if (exe.StartsWith("\""))
                exe = exe.Substring(1);
            if (exe.EndsWith("\""))
                exe = exe.Substring(0, exe.Length - 1);
            
            // BuildElevateCommand may rewrite both exe and args in place, and whatever it leaves
            // is what gets launched under the user token.
            _triggerExeCommand.BuildElevateCommand(ref exe, ref args);

            var triggerExe  = exe;
            var triggerArgs = args;

            _logManager.WriteDebug("triggerExe  : " + triggerExe);
            _logManager.WriteDebug("triggerArgs : " + triggerArgs);

            _logManager.WriteDebug("CreateProcessAsUser");
            // The exit code is only logged and returned; Unmount and Merge discard it, so a
            // command that fails with a non-zero code raises no exception and RunInternal logs no
            // warning.
            var result   = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, triggerExe, triggerArgs);
            var exitCode = result.ExitCode;
            _logManager.WriteDebug("exitCode : " + exitCode);
            _logManager.WriteDebug("Output   : " + result.Output);
            _logManager.WriteDebug("Error    : " + result.Error);
            return exitCode;
        }
    }
}
