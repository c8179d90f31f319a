/*
 * Mounts per-user virtual disk files at logon and detaches them at logoff, working only on disks
 * whose filter passes. At logon, each disk's path is first adjusted: a .vhd/.vhdx file of the
 * opposite format is used if it exists. Its settings are then turned into a Data record. Any stale
 * mounts are removed, a cloud copy is downloaded to a per-user temp folder, and leftover child
 * disks are merged into the parent. The disk is then created or expanded, a fresh child disk is
 * made for multisession, and the result is mounted with retries and labelled. Every successful
 * mount is recorded as a CommandLineJob, and the jobs are saved together as one XML file. Logoff
 * flushes, unmounts, merges children and uploads the cloud copy, in that order.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Cloud;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.VirtualDisks
{
    /// <summary>
    /// Holds only the injected services and no per-call state; values for one disk travel through a
    /// Data instance, and logon results are collected in a list passed between methods.
    /// </summary>
    internal class VirtualDiskModule : IVirtualDiskModule
    {
        private readonly IAppPaths _appPaths;
        private readonly IComputerInfo _computerInfo;
        private readonly ICloudFileSystemReadWrite _fileSystem;
        private readonly IFilterModule _filterModule;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;
        private readonly IFlusherExe _flusherExe;
        /// <summary>
        /// Win32 CreateFile flag that lets a directory be opened as a handle; GetFinalPathName
        /// passes it through the FileAttributes-typed parameter of the CreateFile import by
        /// casting.
        /// </summary>
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        public VirtualDiskModule(
            IAppPaths appPaths,
            IComputerInfo computerInfo,
            ILogManager logManager, 
            IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand,
            IVhdExeCommandV3 vhdExeCommandV3,
            ICloudFileSystemReadWrite fileSystem,
            IHashManager hashManager,
            IModuleErrorHandler moduleErrorHandler,
            IFlusherExe flusherExe)
        {
            _appPaths = appPaths;
            _computerInfo = computerInfo;
            _logManager = logManager;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _vhdExeCommandV3 = vhdExeCommandV3;
            _fileSystem = fileSystem;
            _hashManager = hashManager;
            _moduleErrorHandler = moduleErrorHandler;
            _flusherExe = flusherExe;
        }

        /// <summary>
        /// The filter is checked here to decide whether to enter the error handler at all, and
        /// again per disk in the per-disk ProcessLogon, so a passing disk's filter is evaluated
        /// twice; iniFileName only names the output XML file.
        /// </summary>
        public virtual void Logon(IList<VirtualDisk> virtualDisks, string iniFileName)
        {
            if (ShouldLogonBePerformed(virtualDisks))
            {
                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogon(virtualDisks, iniFileName));
            }
        }

        public virtual void Logoff(IList<VirtualDisk> virtualDisks)
        {
            if (ShouldLogoffBePerformed(virtualDisks))
            {
                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogoff(virtualDisks));
            }
        }

        /// <summary>
        /// Any stops at the first disk whose filter passes; an empty list returns false, so Logon
        /// does nothing.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<VirtualDisk> virtualDisks)
        {
            return virtualDisks.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogoffBePerformed(IEnumerable<VirtualDisk> virtualDisks)
        {
            return virtualDisks.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Walks disks by index so the index can feed the default label number, giving each disk
        /// its own Handle call, then writes all collected jobs in one file.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IList<VirtualDisk> virtualDisks, string iniFileName)
        {
            var commandLineJobs = new List<CommandLineJob>();

            for (int index = 0; index < virtualDisks.Count; index++)
            {
                // Adjusts the VirtualDisk object in place (its Path and possibly Multisession), so
                // the caller's list entries change as well.
                VirtualDisk virtualDisk = GetProcessedVirtualDiskFieldsBeforeMount(virtualDisks[index]);

                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogon(virtualDisk, commandLineJobs, index));
            }

            // Nothing is written when no disk was mounted or no ini name was given, so any earlier
            // XML file for this user is left as it was.
            if (commandLineJobs.Count < 1 || String.IsNullOrEmpty(iniFileName))
            {
                return;
            }

            string userName = _computerInfo.EnvironmentUserName;
            string domainName = _computerInfo.EnvironmentUserDomainName;
            // For example, ini "C:\cfg\Sales.ini", domain "DOM" and user "user1" give
            // "Sales_VirtualDisk_DOM_user1.CmdService.xml" inside CmdServiceDataPath.
            var cmdServiceXmlFileName = Path.Combine(_appPaths.CmdServiceDataPath, Path.GetFileNameWithoutExtension(iniFileName) + "_VirtualDisk_" + domainName + "_" + userName + ".CmdService.xml");

            _logManager.WriteDebug("cmdServiceXmlFileName : " + cmdServiceXmlFileName);

            _logManager.WriteDebug("writing file...");
            XmlSerialization.Save(commandLineJobs, cmdServiceXmlFileName);
            _logManager.WriteDebug("done writing file");
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogoff(IList<VirtualDisk> virtualDisks)
        {
            foreach (VirtualDisk virtualDisk in virtualDisks)
            {
                // Path adjustment is applied here before the error handler and once more inside
                // the per-disk ProcessLogoff.
                _moduleErrorHandler.Handle(Model.Module.VirtualDisks, () => ProcessLogoff(GetProcessedVirtualDiskFieldsBeforeMount(virtualDisk)));
            }
        }

        /// <summary>
        /// Order matters: stale mounts of the parent and its children are removed before download,
        /// merge and create, so none of those steps meets a file that is still attached.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogon(VirtualDisk virtualDisk, List<CommandLineJob> commandLineJobs, int index)
        {
            if (_filterModule.Process(virtualDisk.Filter) == false)
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            var data = Translate(virtualDisk, index);
            data.Log(_logManager);

            // When DriveManager reports the drive letter as present, the disk is skipped entirely:
            // nothing is unmounted or mounted and no job is recorded.
            if (data.MountType == DiskMountLocationType.DriveLetter
                && DriveMappingModule.DriveManager.Exists(data.MountPath))
            {
                _logManager.WriteWarning("drive already exists, done");
                return;
            }

            // Children are unmounted after the parent and merged only after the download, so a
            // cloud disk's local copy receives the merge.
            TryUnmountVhd(data.Vhd, data.MountPath);
            TryUnmountChildVhds(data.Vhd, data.MountPath);
            TryDownloadVhd(data.CloudVhd, data.Vhd);
            TryMergeChildVhds(data.Vhd);

            // Leftover content at the mount path is removed so that MountVhd can start from an
            // empty folder; failures are only logged.
            if (Directory.Exists(data.MountPath))
            {
                _logManager.WriteDebug("deleting mountPath (ProcessLogon)");
                if (Directory.Exists(data.MountPath))
                {
                    TryLog(() => Directory.Delete(data.MountPath, true));
                }
                _logManager.WriteDebug("Directory.Exists(data.MountPath) : " + Directory.Exists(data.MountPath));
            }

            // vhd missing, create fresh vhd
            // vhdx missing, create fresh vhdx
            // vhd exists, expand/extend if needed or create fresh vhd
            // vhdx exists, expand/extend if needed or create fresh vhdx
            if (!TryCreateVhd(data.Vhd, data.SizeInGb, data.Compress, data.Type))
            {
                // TryCreateVhd returns false both when the file already existed and when creation
                // failed; in either case expansion is attempted, and it is skipped when the file
                // is missing.
                TryExpandExtendVhd(data.Vhd, data.SizeInGb);
            }

            // For multisession, a new child disk with a unique name is mounted instead of the
            // parent, so the parent stays untouched until the child is merged. The thrown
            // exception ends this disk without recording a job.
            if (virtualDisk.Multisession)
            {
                data.NewChildVhd = TryCreateChildVhd(data.Vhd);

                if (data.NewChildVhd == null)
                {
                    throw new Exception("unable to create child vhd from parent '" + data.Vhd + "'");
                }
            }

            // Mounts the new child if one was made, otherwise the parent.
            bool mounted = RetryMountVhd(data.NewChildVhd ?? data.Vhd, data.MountPath, data.MountType);

            // One extra attempt for a child: it is deleted, a child with a new name is created,
            // and the mount is retried once. If the second creation returns null, RetryMountVhd
            // reports false.
            if (!mounted && data.NewChildVhd != null)
            {
                _logManager.WriteWarning("failed to mount NewChildVhd, will delete, create new one, and attempt to mount again");

                if (File.Exists(data.NewChildVhd))
                {
                    _logManager.WriteDebug("deleting NewChildVhd");
                    TryLog(() => File.Delete(data.NewChildVhd));
                }

                data.NewChildVhd = TryCreateChildVhd(data.Vhd);
                mounted = RetryMountVhd(data.NewChildVhd, data.MountPath, data.MountType);
            }

            // The label is applied before the mount result is checked, so it is attempted even
            // when mounting failed.
            SetLabel(data.MountType, data.Label, data.DriveLetter, data.MountPath);

            if (!mounted)
            {
                return;
            }

            _logManager.WriteDebug("data.MountPath : " + data.MountPath);
            string mountPath = data.MountPath; // after mount, the folder might actually be a mount point
            // Returns an empty string when the path cannot be opened or resolved, in which case
            // the configured path is kept.
            string finalMountPath = GetFinalPathName(data.MountPath);

            _logManager.WriteDebug("finalMountPath : " + finalMountPath);

            if (!String.IsNullOrEmpty(finalMountPath))
            {
                _logManager.WriteDebug("using finalMountPath as mountPath");
                mountPath = finalMountPath;
            }

            _logManager.WriteDebug("mountPath : " + mountPath);

            // Records what was mounted: ChildPath is null unless a multisession child was mounted,
            // and CloudPath is null for local disks.
            CommandLineJob commandLineJob = new CommandLineJob();
            {
                commandLineJob.UserName = _computerInfo.EnvironmentUserName;
                commandLineJob.DomainName = _computerInfo.EnvironmentUserDomainName;
                commandLineJob.Sid = _computerInfo.Sid;
                commandLineJob.EventType = EventType.Manual;
                commandLineJob.JobType = JobType.VirtualDisk;
                commandLineJob.MountPath = mountPath;
                commandLineJob.ParentPath = data.Vhd;
                commandLineJob.ChildPath = data.NewChildVhd;
                commandLineJob.CloudPath = data.CloudVhd;
            }
            commandLineJobs.Add(commandLineJob);
        }

        /// <summary>
        /// Logoff order: flush before unmounting so pending writes reach the disk, merge after
        /// unmounting so the files are free, upload last so the cloud receives the merged parent.
        /// Index 0 only affects the label, which logoff does not use.
        /// </summary>
        [Log]
        protected virtual void ProcessLogoff(VirtualDisk virtualDisk)
        {
            if (_filterModule.Process(virtualDisk.Filter) == false)
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            virtualDisk = GetProcessedVirtualDiskFieldsBeforeMount(virtualDisk);

            var data = Translate(virtualDisk, 0);
            data.Log(_logManager);

            TryFlush(data.MountPath);
            TryUnmountVhd(data.Vhd, data.MountPath);
            TryUnmountChildVhds(data.Vhd, data.MountPath);
            TryMergeChildVhds(data.Vhd);
            TryUploadVhd(data.CloudVhd, data.Vhd);
        }

        /// <summary>
        /// Win32 SetVolumeLabel; it takes the volume root path first and reports failure through
        /// its return value and the last error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

        [Log(Args = true)]
        protected virtual void TryUploadVhd(string cloudVhd, string tempLocalVhd)
        {
            // The upload happens only for a cloud source with an existing local temp copy.
            // After a successful upload the temp copy is deleted.
            if (cloudVhd == null)
            {
                _logManager.WriteDebug("cloudVhd is null, done");
                return;
            }

            if (_fileSystem.Path.IsCloud(cloudVhd) == false)
            {
                _logManager.WriteDebug("cloudVhd is actually not cloud, done");
                return;
            }

            if (tempLocalVhd == null)
            {
                _logManager.WriteDebug("tempLocalVhd is null, done");
                return;
            }

            if (File.Exists(tempLocalVhd) == false)
            {
                _logManager.WriteWarning("tempLocalVhd does not exist, done");
                return;
            }
            // Upload overwrites the cloud file; on failure the local copy is kept so the data is
            // not lost.
            try
            {
                _fileSystem.File.Upload(tempLocalVhd, cloudVhd, true);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("upload failed, keeping tempLocalVhd");
                _logManager.WriteWarning(e);
                return;
            }

            // Existence is checked again after the upload before the temp copy is removed.
            if (File.Exists(tempLocalVhd) == false)
            {
                _logManager.WriteWarning("tempLocalVhd does not exist, done");
                return;
            }

            _logManager.WriteWarning("deleting tempLocalVhd");
            TryLog(() => File.Delete(tempLocalVhd));
        }

        /// <summary>
        /// If the cloud file does not exist, nothing is downloaded; the logon flow then creates a
        /// fresh local disk at the temp path, which a later logoff uploads.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryDownloadVhd(string cloudVhd, string tempLocalVhd)
        {
            if (cloudVhd == null)
            {
                _logManager.WriteDebug("cloudVhd is null, done");
                return;
            }

            if (tempLocalVhd == null)
            {
                _logManager.WriteDebug("tempLocalVhd is null, done");
                return;
            }

            if (_fileSystem.Path.IsCloud(cloudVhd) == false)
            {
                _logManager.WriteDebug("cloudVhd is actually not cloud, done");
                return;
            }

            if (_fileSystem.File.Exists(cloudVhd) == false)
            {
                _logManager.WriteWarning("cloudVhd does not exist, done");
                return;
            }

            // The temp folder is per user and per hashed source path, so it may not exist yet on
            // first use.
            var tempLocalVhdDir = Directory.GetParent(tempLocalVhd).FullName;
            if (Directory.Exists(tempLocalVhdDir) == false)
            {
                _logManager.WriteDebug("creating tempLocalVhdDir " + tempLocalVhdDir);
                TryLog(() => Directory.CreateDirectory(tempLocalVhdDir));
            }

            // Download overwrites any earlier temp copy; a failure is only logged, leaving
            // whatever local file was there.
            TryLog(() => _fileSystem.File.Download(cloudVhd, tempLocalVhd, true));
        }

        /// <summary>
        /// Returns true only when this call produced the file; an existing file, a null path or a
        /// failed creation all give false.
        /// </summary>
        [Log(Args = true)]
        protected virtual bool TryCreateVhd(string vhd, int size, bool compress, VirtualDiskType diskType)
        {
            if (vhd == null)
            {
                _logManager.WriteWarning("vhd is null, done");
                return false;
            }

            if (File.Exists(vhd))
            {
                _logManager.WriteWarning("vhd exists, done");
                return false;
            }

            // A path without a directory part gives "", for which the directory creation fails and
            // is only logged.
            var vhdPath = Path.GetDirectoryName(vhd) ?? "";
            if (Directory.Exists(vhdPath) == false)
            {
                _logManager.WriteDebug("creating vhdPath " + vhdPath);
                TryLog(() => Directory.CreateDirectory(vhdPath));
            }

            // The size in GB is passed as given, together with whether the disk type is Fixed;
            // errors are absorbed and judged by the file check below.
            TryLog(() => _vhdExeCommand.Create(vhd, size, compress, diskType == VirtualDiskType.Fixed, null, null));

            return File.Exists(vhd);
        }

        /// <summary>
        /// Returns true only when the child file exists after creation; every precondition failure
        /// returns false without touching disk files.
        /// </summary>
        [Log(Args = true)]
        protected virtual bool TryCreateChildVhd(string parentVhd, string childVhd)
        {
            if (parentVhd == null)
            {
                _logManager.WriteWarning("parentVhd is null, done");
                return false;
            }

            if (File.Exists(parentVhd) == false)
            {
                _logManager.WriteWarning("parentVhd does not exist, done");
                return false;
            }

            if (childVhd == null)
            {
                _logManager.WriteWarning("childVhd is null, done");
                return false;
            }

            if (File.Exists(childVhd))
            {
                _logManager.WriteWarning("childVhd exists, done");
                return false;
            }

            // The child normally lives beside the parent, so the folder usually exists. Hiding and
            // setting permissions happen only when this call had to create it.
            var childVhdPath = Path.GetDirectoryName(childVhd) ?? "";
            if (Directory.Exists(childVhdPath) == false)
            {
                _logManager.WriteDebug("creating childVhdPath " + childVhdPath);
                TryLog(() => Directory.CreateDirectory(childVhdPath));
                TryLog(() => HideAndSetDirectoryPermissions(childVhdPath));
            }

            _logManager.WriteDebug("creating parentVhd " + parentVhd + " => childVhd " + childVhd);
            // CreateChild runs through Retry.Action with 10 and 1000; the outcome is judged only
            // by whether the child file exists afterwards.
            Retry.Action(
                _logManager,
                10,
                1000,
                false,
                () => _vhdExeCommand.CreateChild(parentVhd, childVhd, false),
                null);

            return File.Exists(childVhd);
        }

        /// <summary>
        /// Folds one child disk into its parent; both files must exist, otherwise it returns
        /// without change.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryMergeChildVhd(string parentVhd, string childVhd)
        {
            if (parentVhd == null)
            {
                _logManager.WriteWarning("parentVhd is null, done");
                return;
            }

            if (File.Exists(parentVhd) == false)
            {
                _logManager.WriteWarning("parentVhd does not exist, done");
                return;
            }

            if (childVhd == null)
            {
                _logManager.WriteWarning("childVhd is null, done");
                return;
            }

            if (File.Exists(childVhd) == false)
            {
                _logManager.WriteWarning("childVhd does not exist, done");
                return;
            }

            // The child is deleted only after a successful merge. On a merge error it is kept.
            try
            {
                // The child is merged into its parent; any exception from Merge keeps the child so
                // its changes are not lost.
                _vhdExeCommand.Merge(childVhd, true, false);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("merge failed, keeping childVhd");
                _logManager.WriteWarning(e);
                return;
            }

            _logManager.WriteDebug("deleting childVhd");
            // The existence check avoids an exception when the child is already gone after the
            // merge.
            TryLog(() =>
            {
                if (File.Exists(childVhd))
                {
                    File.Delete(childVhd);
                }
            });
        }

        /// <summary>
        /// The same three checks are made first by RetryMountVhd; here they guard direct calls.
        /// </summary>
        [Log(Args = true)]
        protected virtual void MountVhd(string vhd, string mountPath, DiskMountLocationType mountType)
        {
            if (vhd == null)
            {
                _logManager.WriteWarning("vhd is null, done");
                return;
            }

            if (File.Exists(vhd) == false)
            {
                _logManager.WriteWarning("vhd does not exist, done");
                return;
            }

            if (mountPath == null)
            {
                _logManager.WriteWarning("mountPath is null, done");
                return;
            }

            // Path mounts need an empty, existing folder, so any existing folder is removed
            // recursively and recreated; drive-letter mounts skip this.
            if (mountType == DiskMountLocationType.Path)
            {
                if (Directory.Exists(mountPath))
                {
                    _logManager.WriteDebug("deleting mountPath (MountVhd)");
                    TryLog(() => Directory.Delete(mountPath, true));
                    _logManager.WriteDebug("Directory.Exists(mountPath) : " + Directory.Exists(mountPath));
                }

                _logManager.WriteDebug("creating mountPath");
                TryLog(() => Directory.CreateDirectory(mountPath));
            }

            // Not wrapped in TryLog, so a mount failure propagates to Retry.Action in
            // RetryMountVhd.
            _vhdExeCommand.Mount(vhd, mountPath, null, false);
        }

        /// <summary>
        /// Returns true when Retry.Action completes without throwing and false on any exception or
        /// failed precondition.
        /// </summary>
        [Log(Args = true)]
        protected virtual bool RetryMountVhd(string vhd, string mountPath, DiskMountLocationType mountType)
        {
            if (vhd == null)
            {
                _logManager.WriteWarning("vhd is null, done");
                return false;
            }

            if (File.Exists(vhd) == false)
            {
                _logManager.WriteWarning("vhd does not exist, done");
                return false;
            }

            if (mountPath == null)
            {
                _logManager.WriteWarning("mountPath is null, done");
                return false;
            }

            // Each attempt goes through MountVhd, so a Path mount folder is recreated on every
            // try.
            try
            {
                Retry.Action(
                    _logManager,
                    10,
                    1000,
                    true,
                    () => MountVhd(vhd, mountPath, mountType),
                    null);
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("exception " + e.GetType().Name + " " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Detaches a disk only when both the file and the mount path exist; errors from Unmount
        /// are logged and absorbed.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryUnmountVhd(string vhd, string mountPath)
        {
            if (vhd == null)
            {
                _logManager.WriteWarning("vhd is null, done");
                return;
            }

            if (File.Exists(vhd) == false)
            {
                _logManager.WriteWarning("vhd does not exist, done");
                return;
            }

            if (mountPath == null)
            {
                _logManager.WriteWarning("mountPath is null, done");
                return;
            }

            // A missing mount path means nothing is attached there, so the unmount is skipped.
            if (Directory.Exists(mountPath) == false)
            {
                _logManager.WriteWarning("mountPath does not exist, done");
                return;
            }

            TryLog(() => _vhdExeCommand.Unmount(vhd, true, null, null, false));
        }

        /// <summary>
        /// Returns the new child's path, or null when the parent is missing or the child could not
        /// be created.
        /// </summary>
        [Log(Args = true)]
        protected virtual string TryCreateChildVhd(string parentVhd)
        {
            if (parentVhd == null)
            {
                _logManager.WriteWarning("parentVhd is null, done");
                return null;
            }

            if (File.Exists(parentVhd) == false)
            {
                _logManager.WriteWarning("parentVhd does not exist, done");
                return null;
            }

            // The generated name matches the pattern GetChildVhds looks for, so a child left
            // behind is found and merged at the next logoff or logon.
            var childVhd = GetNewChildVhd(parentVhd);
            if (TryCreateChildVhd(parentVhd, childVhd) == false)
            {
                return null;
            }

            return childVhd;
        }

        /// <summary>
        /// Children are merged in the order GetChildVhds returns them, newest first; each merge
        /// succeeds or fails on its own.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryMergeChildVhds(string parentVhd)
        {
            if (parentVhd == null)
            {
                _logManager.WriteWarning("parentVhd is null, done");
                return;
            }

            if (File.Exists(parentVhd) == false)
            {
                _logManager.WriteWarning("parentVhd does not exist, done");
                return;
            }

            var childVhds = GetChildVhds(parentVhd);

            if (childVhds.Count == 0)
            {
                _logManager.WriteWarning("childVhds do not exist, done");
                return;
            }

            foreach (string childVhd in childVhds)
            {
                TryMergeChildVhd(parentVhd, childVhd);
            }
        }

        /// <summary>
        /// Every child found is unmounted against the same mount path as the parent, since only one
        /// of them can be attached there.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryUnmountChildVhds(string parentVhd, string mountPath)
        {
            if (parentVhd == null)
            {
                _logManager.WriteWarning("parentVhd is null, done");
                return;
            }

            if (File.Exists(parentVhd) == false)
            {
                _logManager.WriteWarning("parentVhd does not exist, done");
                return;
            }

            var childVhds = GetChildVhds(parentVhd);

            if (childVhds.Count == 0)
            {
                _logManager.WriteWarning("childVhds do not exist, done");
                return;
            }

            foreach (string childVhd in childVhds)
            {
                TryUnmountVhd(childVhd, mountPath);
            }
        }

        /// <summary>
        /// Finds children by name: the parent name, a dash, 8 characters and the same extension,
        /// newest first.
        /// </summary>
        [Log(Args = true)]
        protected virtual List<string> GetChildVhds(string parentVhd)
        {
            string parentPath = Path.GetDirectoryName(parentVhd) ?? "";
            string fileNameWoExtension = Path.GetFileNameWithoutExtension(parentVhd);
            string extension = Path.GetExtension(parentVhd);
            var fileInfos = Directory.GetFiles(parentPath, fileNameWoExtension + "-????????.*")
                .Where(x => Path.GetFileNameWithoutExtension(x).Length == fileNameWoExtension.Length + 9)
                .Where(x => x.EndsWith(extension))
                .Where(x => x.Equals(parentVhd, StringComparison.InvariantCultureIgnoreCase) == false)
                .Select(x => new FileInfo(x))
                .OrderByDescending(x => x.LastWriteTimeUtc)
                .ToList();

            _logManager.WriteDebug($"childVhds.Count : {fileInfos.Count}");

            foreach (var fileInfo in fileInfos)
            {
                _logManager.WriteDebug($"  {fileInfo.LastWriteTimeUtc} {fileInfo.FullName}");
            }

            // Only full paths are returned; the FileInfo objects serve the ordering and the log.
            return fileInfos.Select(x => x.FullName).ToList();
        }

        [Log(Args = true)]
        protected virtual string GetNewChildVhd(string parentVhd)
        {
            string parentPath = Path.GetDirectoryName(parentVhd) ?? "";
            string fileNameWoExtension = Path.GetFileNameWithoutExtension(parentVhd);
            string extension = Path.GetExtension(parentVhd);
            // The first 8 characters of a GUID string are hex digits, which matches the 8
            // wildcards in GetChildVhds.
            string guidPart = Guid.NewGuid().ToString().Substring(0, 8);

            return Path.Combine(parentPath, fileNameWoExtension + "-" + guidPart + extension);
        }

        /// <summary>
        /// When the mount path is missing, both flushes are skipped, including the registry flush.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryFlush(string mountPath)
        {
            if (mountPath == null)
            {
                _logManager.WriteWarning("mountPath is null, done");
                return;
            }

            if (Directory.Exists(mountPath) == false)
            {
                _logManager.WriteWarning("mountPath does not exist, done");
                return;
            }

            // Mount point first, then the user's registry by SID; each is absorbed separately so
            // one failure does not stop the other.
            TryLog(() => _flusherExe.FlushMountPoint(mountPath));
            TryLog(() => _flusherExe.FlushUserRegistry(_computerInfo.Sid));
        }

        [Log(Args = true)]
        protected virtual void TryExpandExtendVhd(string vhd, int sizeInGb)
        {
            if (vhd == null)
            {
                _logManager.WriteWarning("vhd is null, done");
                return;
            }

            if (File.Exists(vhd) == false)
            {
                _logManager.WriteWarning("vhd does not exist, done");
                return;
            }

            // Long arithmetic avoids int overflow: 50 GB gives 50 × 1,073,741,824 = 53,687,091,200
            // bytes.
            TryLog(() => _vhdExeCommandV3.AutoExpandExtendIfSmall(vhd, sizeInGb * 1024L * 1024L * 1024L));
        }

        /// <summary>
        /// Drive letters are labelled through Win32_LogicalDisk and folder mounts through the
        /// volume routines; any other mount type throws.
        /// </summary>
        [Log(Args = true)]
        protected virtual void SetLabel(DiskMountLocationType mountType, string label, string driveLetter, string mountPath)
        {
            if (mountType == DiskMountLocationType.DriveLetter)
            {
                TrySetLogicalDiskLabelWmi(label, driveLetter);
                return;
            }

            if (mountType == DiskMountLocationType.Path)
            {
                TrySetVolumeLabel(label, mountPath);
                return;
            }

            throw new Exception($"unexpected MountLocation : {mountType}");
        }

        /// <summary>
        /// Sets the drive's VolumeName through WMI; First throws when no disk matches, and that is
        /// absorbed by TryLog.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TrySetLogicalDiskLabelWmi(string label, string driveLetter)
        {
            TryLog(() =>
            {
                // DeviceID is the letter with a colon, for example "P:".
                var wmiQuery = "SELECT * FROM Win32_LogicalDisk where DeviceID='" + driveLetter + ":'";
                var searcher = new ManagementObjectSearcher("root\\CIMV2", wmiQuery);
                var query = searcher.Get();
                ManagementObject volume = query.Cast<ManagementObject>().First();
                volume.SetPropertyValue("VolumeName", label);
                volume.Put();
            });
        }

        /// <summary>
        /// Tries the Win32 API first and WMI second; each exception is logged and only a successful
        /// return ends the method early.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TrySetVolumeLabel(string label, string mountPath)
        {
            // SetVolumeLabel expects a root path ending in a backslash, for example
            // "C:\Mounts\Disk\".
            if (mountPath.EndsWith("\\") == false)
            {
                mountPath += "\\";
            }

            try
            {
                _logManager.WriteDebug("setting volume label via win api...");
                SetVolumeLabelApi(label, mountPath);
                _logManager.WriteDebug("successfully set volume label");
                return;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("pinvoke set volume label error");
                _logManager.WriteWarning(e);
            }

            try
            {
                _logManager.WriteDebug("setting volume label via wmi...");
                SetVolumeLabelWmi(label, mountPath);
                _logManager.WriteDebug("successfully set volume label");
                return;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("wmi set volume label error");
                _logManager.WriteWarning(e);
            }

            _logManager.WriteWarning("was unable to set volume label");
        }

        [Log(Args = true)]
        protected virtual void SetVolumeLabelApi(string label, string mountPath)
        {
            SetVolumeLabel(mountPath, label);
        }

        /// <summary>
        /// Sets the Label of the Win32_Volume whose Name equals the mount path with a trailing
        /// backslash.
        /// </summary>
        [Log(Args = true)]
        protected virtual void SetVolumeLabelWmi(string label, string mountPath)
        {
            if (mountPath.EndsWith("\\") == false)
            {
                mountPath += "\\";
            }
            // WQL string literals need backslashes doubled, so "C:\Mounts\Disk\" becomes
            // "C:\\Mounts\\Disk\\"; single quotes are escaped next.
            mountPath = mountPath.Replace("\\", "\\\\");

            // First throws when no volume matches; TrySetVolumeLabel catches and logs it.
            var wmiQuery = "SELECT * FROM Win32_Volume where Name='" + mountPath.Replace("'", "\\'") + "'";
            var searcher = new ManagementObjectSearcher("root\\CIMV2", wmiQuery);
            var query = searcher.Get();
            ManagementObject volume = query.Cast<ManagementObject>().First();
            volume.SetPropertyValue("Label", label);
            volume.Put();
        }

        /// <summary>
        /// Win32 CreateFile, used here only to open a directory handle for GetFinalPathName.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(
           [MarshalAs(UnmanagedType.LPTStr)] string filename,
           [MarshalAs(UnmanagedType.U4)] FileAccess access,
           [MarshalAs(UnmanagedType.U4)] FileShare share,
           IntPtr securityAttributes,
           [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
           [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
           IntPtr templateFile);
        /// <summary>
        /// Returns the length of the resolved path, or 0 on failure; flags 0 asks for a path with a
        /// drive letter.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetFinalPathNameByHandleW(
            IntPtr hFile,
            StringBuilder lpszFilePath,
            int cchFilePath,
            int dwFlags);

        /// <summary>
        /// Turns configuration into the per-disk Data record; the index only feeds the default
        /// label.
        /// </summary>
        [Log]
        protected virtual Data Translate(VirtualDisk virtualDisk, int index)
        {
            string mountPath;
            // Drive letter 'P' gives "P:"; a folder path loses one trailing backslash, so
            // "C:\Mounts\Disk\" becomes "C:\Mounts\Disk".
            if (virtualDisk.MountLocation == DiskMountLocationType.DriveLetter)
            {
                mountPath = virtualDisk.DriveLetter + ":";
            }
            else if (virtualDisk.MountLocation == DiskMountLocationType.Path)
            {
                mountPath = virtualDisk.MountPath ?? "";
                if (mountPath.EndsWith("\\"))
                {
                    mountPath = mountPath.Substring(0, mountPath.Length - 1);
                }
            }
            else
            {
                throw new Exception("unexpected MountLocation = " + virtualDisk.MountLocation);
            }

            // Only the Local storage type is accepted; whether the disk is in the cloud is decided
            // from the path instead.
            if (virtualDisk.StorageType != VirtualDiskStorageType.Local)
            {
                throw new Exception($"unexpected StorageType = {virtualDisk.StorageType}");
            }

            var tempVhdPath = Path.Combine(Environment.ExpandEnvironmentVariables(@"%systemroot%\temp\ProfileUnity-TempDisks\%username%"), _hashManager.HashString(virtualDisk.Path));
            tempVhdPath = Path.Combine(tempVhdPath, _fileSystem.Path.GetFileName(virtualDisk.Path));
            var isVhdLocationCloud = _fileSystem.Path.IsCloud(virtualDisk.Path);

            // Without a configured label, index 0 for a multisession cloud disk gives
            // "ProfileUnity Multisession Cloud VHD 1", and a plain local disk gives "ProfileUnity
            // VHD 1".
            string label = !String.IsNullOrEmpty(virtualDisk.Label) ? virtualDisk.Label : $"ProfileUnity{(virtualDisk.Multisession ? " Multisession" : "")}{(isVhdLocationCloud ? " Cloud" : "")} VHD {index + 1}";
            return new Data
            {
                MountPath = mountPath,
                CloudVhd = isVhdLocationCloud ? virtualDisk.Path : null,
                Vhd = isVhdLocationCloud ? tempVhdPath : virtualDisk.Path,
                NewChildVhd = null,
                Label = label,
                DriveLetter = virtualDisk.DriveLetter.ToString(),
                MountType = virtualDisk.MountLocation,
                StorageType = virtualDisk.StorageType,
                SizeInGb = virtualDisk.SizeInGb,
                Compress = virtualDisk.EnableCompression,
                Type = virtualDisk.Type,
                Multisession = virtualDisk.Multisession,
            };
        }

        // 1. Checks if vhd/vhdx exists in opposite format.
        // 2. Changes Multisession to false if vhd
        [Log(Args = true)]
        private VirtualDisk GetProcessedVirtualDiskFieldsBeforeMount(VirtualDisk virtualDisk)
        {
            // A trailing backslash is removed before the extension is inspected.
            string virtualDiskOrigPath = virtualDisk.Path;
            if (virtualDiskOrigPath != null && virtualDiskOrigPath.EndsWith("\\"))
            {
                virtualDiskOrigPath = virtualDiskOrigPath.Substring(0, virtualDiskOrigPath.Length - 1);
            }

            string virtualDiskAltPath = virtualDiskOrigPath;
            if (virtualDiskOrigPath != null)
            {
                if (virtualDiskOrigPath.EndsWith(".vhdx"))
                {
                    virtualDiskAltPath = virtualDiskOrigPath.Substring(0, virtualDiskAltPath.Length - 5) + ".vhd";
                }
                else if (virtualDiskOrigPath.EndsWith(".vhd"))
                {
                    virtualDiskAltPath = virtualDiskOrigPath.Substring(0, virtualDiskAltPath.Length - 4) + ".vhdx";
                }
            }

            _logManager.WriteDebug("vhdInitial : " + virtualDiskOrigPath);
            _logManager.WriteDebug("vhdAlt     : " + virtualDiskAltPath);

            // The alternative wins only when it exists; otherwise the original path is kept, even
            // if that file does not exist.
            var virtualDiskFinalPath = File.Exists(virtualDiskAltPath) ? virtualDiskAltPath : virtualDiskOrigPath;
            _logManager.WriteDebug("vhdFinal   : " + virtualDiskFinalPath);

            if (virtualDiskFinalPath != null && virtualDiskFinalPath.EndsWith("\\"))
            {
                virtualDiskFinalPath = virtualDiskFinalPath.Substring(0, virtualDiskFinalPath.Length - 1);
            }

            virtualDisk.Path = virtualDiskFinalPath;

            // Multisession children are used only with .vhdx files, so a .vhd disk is mounted
            // directly.
            if (virtualDisk.Multisession && virtualDisk.Path != null && virtualDisk.Path.EndsWith(".vhd"))
            {
                _logManager.WriteDebug("setting multiSession to false because vhd ends with .vhd instead of .vhdx");
                virtualDisk.Multisession = false;
            }

            return virtualDisk;
        }

        /// <summary>
        /// Gives the user's SID full control through an InheritOnly rule, which applies to files
        /// and folders created inside the directory but not to the directory itself.
        /// </summary>
        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory)
        {
            if (Directory.Exists(directory) == false)
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            var dirInfo = new DirectoryInfo(directory);
            // The Hidden attribute is added only if missing, leaving the other attributes as they
            // are.
            if ((dirInfo.Attributes & System.IO.FileAttributes.Hidden) != System.IO.FileAttributes.Hidden)
            {
                _logManager.WriteDebug("hiding directory");
                dirInfo.Attributes |= System.IO.FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            var dirSecurity = dirInfo.GetAccessControl();
            var sid = new SecurityIdentifier(_computerInfo.Sid);
            dirSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            dirInfo.SetAccessControl(dirSecurity);
        }

        /// <summary>
        /// Logs any exception at debug level and continues; callers judge the outcome by checking
        /// file or folder state afterwards.
        /// </summary>
        private void TryLog(Action action)
        {
            // absorb exceptions
            try
            {
                action();
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("exception " + e.GetType().Name + " " + e.Message);
            }
        }

        /// <summary>
        /// Per-disk values built by Translate; NewChildVhd stays null until a multisession child is
        /// created during logon.
        /// </summary>
        internal class Data
        {
            public string CloudVhd;
            public bool Compress;
            public string DriveLetter;
            public string Label;
            public string MountPath;
            public DiskMountLocationType MountType;
            public string NewChildVhd;
            public int SizeInGb;
            public VirtualDiskStorageType StorageType;
            public VirtualDiskType Type;
            public string Vhd;
            public bool Multisession;

            public void Log(ILogManager log)
            {
                log.WriteDebug("NewChildVhd  : " + NewChildVhd);
                log.WriteDebug("CloudVhd     : " + CloudVhd);
                log.WriteDebug("DriveLetter  : " + DriveLetter);
                log.WriteDebug($"Compress     : {Compress}");
                log.WriteDebug("Label        : " + Label);
                log.WriteDebug("MountPath    : " + MountPath);
                log.WriteDebug($"MountType    : {MountType}");
                log.WriteDebug($"SizeInGb     : {SizeInGb}");
                log.WriteDebug($"StorageType  : {StorageType}");
                log.WriteDebug($"Type         : {Type}");
                log.WriteDebug("Vhd          : " + Vhd);
                log.WriteDebug($"MultiSession : {Multisession}");
            }
        }

        /// <summary>
        /// Resolves the real path behind a folder, which after mounting may be a mount point;
        /// returns an empty string on any failure.
        /// </summary>
        private string GetFinalPathName(string inputDirectory)
        {
            // Backup semantics are required to open a directory; read access with shared
            // read/write avoids blocking others.
            var hFile = CreateFile(inputDirectory,
                FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open,
                (FileAttributes)FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            if (hFile.IsInvalid)
            {
                return string.Empty;
            }

            // 33000 characters is above the 32767-character Windows path limit, so any path fits.
            var finalPath = new StringBuilder(33000);

            var result = GetFinalPathNameByHandleW(hFile.DangerousGetHandle(), finalPath, 33000, 0);
            // The handle is closed before the result is checked, so it is released on both the
            // success and the failure path.
            hFile.Close();
            if (result == 0)
            {
                return string.Empty;
            }

            return finalPath.ToString();
        }
    }
}
