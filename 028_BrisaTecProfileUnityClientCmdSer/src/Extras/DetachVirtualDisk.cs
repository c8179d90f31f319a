/*
 * Detaches one user's virtual disk at logoff, in one of two ways. If either the user token or the
 * environment block is missing, or the PdUseComputerPerms registry value is "1", the steps run
 * directly in this service process. Otherwise the VHD command builder returns an executable and
 * arguments, and these are launched under the user's token. Both ways flush the mount point if it
 * exists, then unmount the child disk (or the parent when no child is given). They merge the child
 * into the parent when both files exist, and upload the parent when a cloud path is given. Any
 * exception from these steps is logged, not passed to the caller.
 */
using System;
using System.IO;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.Sys.Io.Cloud.Cloud;
using LogAttribute = BrisaTec.ProfileUnity.Client.Framework.Logging.LogAttribute;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    /// <summary>
    /// This extra runs when an agent event is recieved that a user is logging off.
    /// </summary>
    internal class DetachVirtualDisk : IDetachVirtualDiskV1
    {
        /// <summary>
        /// UploadVhd casts this to ICloudFileSystem to test for cloud paths and to reach the Upload
        /// call, so the injected instance must also implement that interface.
        /// </summary>
        private readonly ICloudFileSystemReadWrite _fileSystem;
        private readonly ILogManager              _logManager;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Wraps an executable and its arguments in an elevation command before RunElevatedAsUser
        /// starts it.
        /// </summary>
        private readonly ITriggerExeCommand _triggerExeCommand;
        /// <summary>
        /// In the service-process path this runs unmount and merge directly. In the user path, its
        /// overloads with out parameters only produce the exe and args that RunElevatedAsUser
        /// launches.
        /// </summary>
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IFlusherExe _flusherExe;

        public DetachVirtualDisk(
            ICloudFileSystemReadWrite fileSystem,
            ILogManager logManager,
            IRegistryManager registryManager,
            IVhdExeCommand vhdExeCommand,
            ITriggerExeCommand triggerExeCommand,
            IFlusherExe flusherExe)
        {
            _fileSystem = fileSystem;
            _logManager = logManager;
            _registryManager = registryManager;
            _vhdExeCommand = vhdExeCommand;
            _triggerExeCommand = triggerExeCommand;
            _flusherExe = flusherExe;
        }


        /// <summary>
        /// Handles one disk. It returns early with nothing detached when the user name cannot be
        /// turned into a SID, or when parentDiskPath is null or empty. Only the service-process
        /// path checks File.Exists before unmounting.
        /// </summary>
        [LogAttribute()]
        public virtual void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock, string mountPath, string parentDiskPath,
            string childDiskPath, string cloudDiskPath)
        {
            try
            {
                // Settings are read before anything else. When PdUseComputerPerms is "1",
                // pdUseServiceCredentials comes back as "0", so the service name below is not
                // passed in that case.
                GetPdSettings(out var pdUseServiceCredentials, out var pdUseComputerPerms);

                // A null or empty name, or one Windows cannot resolve, gives null here.
                SecurityIdentifier sid = TryGetSecurityIdentifier(userName);

                if (sid == null)
                {
                    _logManager.WriteWarning($"could not translate user '{userName}' into sid, done");
                    return;
                }

                string userSid = sid.ToString();

                _logManager.WriteDebug($"sessionId               : {sessionId}");
                _logManager.WriteDebug($"userName                : {userName}");
                _logManager.WriteDebug($"sid                     : {userSid}");
                _logManager.WriteDebug($"mountPath               : {mountPath}");
                _logManager.WriteDebug($"parentDiskPath          : {parentDiskPath}");
                _logManager.WriteDebug($"pdUseServiceCredentials : {pdUseServiceCredentials}");
                _logManager.WriteDebug($"pdUseComputerPerms      : {pdUseComputerPerms}");
                _logManager.WriteDebug($"childDiskPath           : {childDiskPath}");
                _logManager.WriteDebug($"cloudDiskPath           : {cloudDiskPath}");

                // Without a parent disk path there is nothing to unmount, merge or upload.
                if (string.IsNullOrEmpty(parentDiskPath))
                {
                    _logManager.WriteDebug("parent disk path was null or empty, done");
                    return;
                }

                // Only the exact string "1" turns on computer permissions. Any other value,
                // including null, keeps the user path as long as both handles are non-zero.
                if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero || pdUseComputerPerms == "1")
                {
                    if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero)
                    {
                        _logManager.WriteDebug("unable to get userToken, will launch vhd.exe as cmd service user");
                    }
                    else if (pdUseComputerPerms == "1")
                    {
                        _logManager.WriteDebug("PdUseComputerPerms == 1, will launch vhd.exe as cmd service user");
                    }

                    // The flush comes before the unmount. A flush failure is only logged, so the
                    // unmount still runs.
                    if (mountPath != null && Directory.Exists(mountPath))
                    {
                        try
                        {
                            _flusherExe.FlushMountPoint(mountPath);
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("an exception occurred running flush");
                            _logManager.WriteWarning(e);
                        }
                    }

                    // A given child path is unmounted instead of the parent. For example, an empty
                    // child path with parent P unmounts P.
                    var diskPathToUse = string.IsNullOrEmpty(childDiskPath) ? parentDiskPath : childDiskPath;
                    if (File.Exists(diskPathToUse))
                    {
                        // The last argument is a fixed service name only when
                        // PdUseServiceCredentials is "1"; otherwise it is null.
                        _vhdExeCommand.Unmount(diskPathToUse,
                            true,
                            null,
                            pdUseServiceCredentials == "1" ? "ProuNetClientService" : null);
                    }

                    // at this point, mp is dismounted, we can clean up any hives or vhds we have work to do with!
                    if (childDiskPath != null && File.Exists(childDiskPath) && File.Exists(parentDiskPath))
                    {
                        try
                        {
                            // The merge runs only when both child and parent files exist. The
                            // child is deleted only on exit code 0, so a nonzero code leaves it on
                            // disk.
                            int mergeExitCode = _vhdExeCommand.Merge(childDiskPath, true, true);

                            if (mergeExitCode != 0)
                            {
                                _logManager.WriteDebug($"will not delete childDiskPath, mergeExitCode = '{mergeExitCode}'");
                            }
                            else
                            {
                                _logManager.WriteDebug($"deleting childDiskPath");
                                File.Delete(childDiskPath);
                            }
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("failed to merge/delete profileChildDiskVhdPath type:" +
                                                     e.GetType().Name + " message:" + e.Message + ", continuing");
                        }

                    }

                    // The upload is attempted even if the unmount or merge failed. UploadVhd
                    // itself skips non-cloud paths and missing local files.
                    if (!string.IsNullOrEmpty(cloudDiskPath))
                    {
                        UploadVhd(cloudDiskPath, parentDiskPath);
                    }
                }
                else
                {
                    // The same sequence as the other branch, but unmount and merge run as commands
                    // under the user's token, and the user's registry hive is flushed as well.
                    _logManager.WriteDebug("usertoken exists, will launch vhd.exe via trigger.exe");

                    if (mountPath != null && Directory.Exists(mountPath))
                    {
                        try
                        {
                            _flusherExe.FlushMountPoint(mountPath);
                            _flusherExe.FlushUserRegistry(userSid);
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("an exception occurred running flush");
                            _logManager.WriteWarning(e);
                        }
                    }

                    var diskPathToUse = string.IsNullOrEmpty(childDiskPath) ? parentDiskPath : childDiskPath;
                    // For example, with %windir% set to C:\Windows this becomes
                    // C:\Windows\Temp\ProfileUnity. It is passed to the unmount builder.
                    var tempPath = Environment.ExpandEnvironmentVariables(@"%windir%\Temp\ProfileUnity");
                    // This branch has no File.Exists check before the unmount. The built command
                    // comes back through deleteVhdFileExe and deleteVhdFileArgs.
                    _vhdExeCommand.Unmount(
                        diskPathToUse,
                        true,
                        tempPath,
                        pdUseServiceCredentials == "1" ? "ProuNetClientService" : null, false,
                        out var deleteVhdFileExe, out var deleteVhdFileArgs);
                    // The exit code is not checked here. The existence tests below decide whether
                    // a merge follows.
                    RunElevatedAsUser(deleteVhdFileExe, deleteVhdFileArgs, userToken , environmentBlock);

                    // check for both files before we do merges, if one does not exist it will be cleaned up
                    // and if we try to merge a file that doesn't exist, id do more harm than good.
                    bool childDiskExists = FileExists(childDiskPath, userToken, environmentBlock);
                    // FileExists reads the registry settings again on each call. In this branch it
                    // tests for the file by running cmd.exe as the user, not from the service
                    // process.
                    bool parentDiskExists = FileExists(parentDiskPath, userToken, environmentBlock);
                    _logManager.WriteDebug($"childDiskExists  : {childDiskExists}");
                    _logManager.WriteDebug($"parentDiskExists : {parentDiskExists}");

                    if (childDiskExists && parentDiskExists)
                    {
                        // at this point, mp is dismounted, we can clean up any hives or vhds we have work to do with!
                        try
                        {
                            // This overload only builds the merge command. The merge happens when
                            // RunElevatedAsUser starts it, and its exit code is not inspected.
                            _vhdExeCommand.Merge(
                                childDiskPath,
                                true,
                                out var cleanupChildFileExe,
                                out var cleanupChildFileArgs);
                            RunElevatedAsUser(
                                cleanupChildFileExe,
                                cleanupChildFileArgs,
                                userToken,
                                environmentBlock);
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("failed to merge/delete profileChildDiskVhdPath type:" +
                                                     e.GetType().Name + " message:" + e.Message + ", continuing");
                        }
                    }

                    // The same upload rule as the service-process branch.
                    bool hasCloudDiskPath = !string.IsNullOrEmpty(cloudDiskPath);
                    _logManager.WriteDebug($"hasCloudDiskPath : {hasCloudDiskPath}");
                    if (hasCloudDiskPath)
                    {
                        UploadVhd(cloudDiskPath, parentDiskPath);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception not caught by an inner block ends the work for this disk here.
                // Later steps are skipped and nothing is rethrown.
                _logManager.WriteError("an error occured running DetachVirtualDisk");
                _logManager.WriteError(e);
            }
        }

        /// <summary>
        /// Returns without action when cloudVhd is null or not a cloud path, or when the local file
        /// is missing. If Upload throws, the deletion below is skipped, the local file stays, and
        /// the exception reaches Run's outer catch.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void UploadVhd(string cloudVhd, string tempLocalVhd)
        {
            if (cloudVhd == null || !((ICloudFileSystem)_fileSystem).Path.IsCloud(cloudVhd))
            {
                _logManager.WriteDebug("cloudVhd is actually not cloud so, done");
                return;
            }

            if (!File.Exists(tempLocalVhd))
            {
                _logManager.WriteWarning("tempLocalVhd does not exist, done");
                return;
            }

            ((BrisaTec.Sys.Io.Cloud.IFile)((ICloudFileSystem)_fileSystem).File).Upload(tempLocalVhd, cloudVhd, true);

            if (File.Exists(tempLocalVhd))
            {
                _logManager.WriteWarning("deleting tempLocalVhd");
                File.Delete(tempLocalVhd);
            }
        }

        /// <summary>
        /// Strips at most one leading and one trailing double quote from exe; for example
        /// "\"C:\\a.exe\"" becomes "C:\\a.exe". Args are left unchanged. The pair is then wrapped
        /// by the trigger builder and started with the user's token and environment, and the
        /// process exit code is returned.
        /// </summary>
        [LogAttribute()]
        protected virtual uint RunElevatedAsUser(string exe, string args, IntPtr userToken, IntPtr environmentBlock)
        {
            // make sure we don't have double quotes in the strings, as this could happen with old data
            // and adopted data. Force remove them as leading/ending quote marks.
            if (exe.StartsWith("\""))
            {
                exe = exe.Substring(1);
            }

            if (exe.EndsWith("\""))
            {
                exe = exe.Substring(0, exe.Length - 1);
            }

            // Both strings are passed by ref and replaced with the wrapped command line, so the
            // values logged and launched are the wrapped ones.
            _triggerExeCommand.BuildElevateCommand(ref exe, ref args);

            _logManager.WriteDebug($"triggerExe  : {exe}");
            _logManager.WriteDebug($"triggerArgs : {args}");

            _logManager.WriteDebug($"CreateProcessAsUserInSessionZero");
            ProcessResult p = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, exe, args);
            _logManager.WriteDebug($"exitCode : {p.ExitCode}");
            _logManager.WriteDebug($"Output   : {p.Output}");
            _logManager.WriteDebug($"Error    : {p.Error}");

            return p.ExitCode;
        }

        /// <summary>
        /// Returns null for a null or empty name, and for any exception from the translation, such
        /// as an account Windows cannot map, instead of throwing.
        /// </summary>
        private static SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user)
                    ? null
                    : (SecurityIdentifier) new NTAccount(user).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each value comes from the native key, or from the Wow6432Node key only when the native
        /// value is null; for example, native null and Wow64 "1" gives "1". Either output can be
        /// null when both keys lack the value. On return the two flags are never both "1".
        /// </summary>
        [LogAttribute()]
        protected virtual void GetPdSettings(out string pdUseServiceCredentials, out string pdUseComputerPerms)
        {
            const string brisatecKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
            const string brisatecKeyWow64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity";

            string pdUseServiceCredentialsNative = _registryManager.GetValue(brisatecKey, "PdUseServiceCredentials");
            string pdUseServiceCredentialsWow6432Node = _registryManager.GetValue(brisatecKeyWow64, "PdUseServiceCredentials");
            pdUseServiceCredentials = pdUseServiceCredentialsNative ?? pdUseServiceCredentialsWow6432Node;

            string pdUseComputerPermsNative = _registryManager.GetValue(brisatecKey, "PdUseComputerPerms");
            string pdUseComputerPermsWow6432Node = _registryManager.GetValue(brisatecKeyWow64, "PdUseComputerPerms");
            pdUseComputerPerms = pdUseComputerPermsNative ?? pdUseComputerPermsWow6432Node;

            if (pdUseComputerPerms == "1")
            {
                _logManager.WriteDebug("pdUseComputerPerms is 1, so force pdUseServiceCredentials to 0");
                pdUseServiceCredentials = "0";
            }

            _logManager.WriteDebug($"pdUseServiceCredentials : {pdUseServiceCredentials}");
            _logManager.WriteDebug($"pdUseComputerPerms      : {pdUseComputerPerms}");
        }

        /// <summary>
        /// Returns false for a null or empty path. Otherwise it uses File.Exists in this process or
        /// runs a cmd.exe IF EXIST test as the user, with the same branch rule as Run.
        /// </summary>
        [LogAttribute()]
        public virtual bool FileExists(string file, IntPtr userToken, IntPtr environmentBlock)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            GetPdSettings(out string pdUseServiceCredentials, out string pdUseComputerPerms);

            _logManager.WriteDebug($"file               : {file}");
            _logManager.WriteDebug($"userToken          : {userToken}");
            _logManager.WriteDebug($"environmentBlock   : {environmentBlock}");
            _logManager.WriteDebug($"pdUseComputerPerms : {pdUseComputerPerms}");

            if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero || pdUseComputerPerms == "1")
            {
                _logManager.WriteDebug("pdUseComputerPerms is 1 (or user token is missing), so doing regular file exists");
                return File.Exists(file);
            }

            // Paths containing any character from Path.GetInvalidPathChars are refused before
            // being quoted into the cmd.exe command line, and they count as missing.
            if (file.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                _logManager.WriteWarning("file contains invalid path characters, done");
                return false;
            }

            _logManager.WriteDebug($"CreateProcessAsUserInSessionZero");
            var result = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, "cmd.exe", "/c IF EXIST \"" + file + "\" ECHO true");
            _logManager.WriteDebug($"exitCode : {result.ExitCode}");
            _logManager.WriteDebug($"Output   : {result.Output}");
            _logManager.WriteDebug($"Error    : {result.Error}");

            // True only when the output begins with "true" (ignoring case); a null output gives
            // false, whatever the exit code.
            return result.Output?.StartsWith("true", StringComparison.InvariantCultureIgnoreCase) ?? false;
        }

        /// <summary>
        /// Follows the same branch rule as FileExists: File.Delete in this process, or cmd.exe DEL
        /// run as the user. In the user branch the result is only logged, so a failed delete does
        /// not reach the caller.
        /// </summary>
        [LogAttribute()]
        protected virtual void FileDelete(string file, IntPtr userToken, IntPtr environmentBlock)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            GetPdSettings(out string pdUseServiceCredentials, out string pdUseComputerPerms);

            _logManager.WriteDebug($"file               : {file}");
            _logManager.WriteDebug($"userToken          : {userToken}");
            _logManager.WriteDebug($"environmentBlock   : {environmentBlock}");
            _logManager.WriteDebug($"pdUseComputerPerms : {pdUseComputerPerms}");

            if (userToken == IntPtr.Zero || environmentBlock == IntPtr.Zero || pdUseComputerPerms == "1")
            {
                _logManager.WriteDebug("pdUseComputerPerms is 1 (or user token is missing), so doing regular file delete");
                File.Delete(file);
                return;
            }

            if (file.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                _logManager.WriteWarning("file contains invalid path characters, done");
                return;
            }

            _logManager.WriteDebug($"CreateProcessAsUserInSessionZero");
            var result = CreateProcess.CreateProcessAsUser(userToken, environmentBlock, "cmd.exe", "/c DEL \"" + file + "\"");
            _logManager.WriteDebug($"exitCode : {result.ExitCode}");
            _logManager.WriteDebug($"Output   : {result.Output}");
            _logManager.WriteDebug($"Error    : {result.Error}");
        }
    }
}
