/*
 * Creates, deletes, mounts and unmounts child VHD files for lists of packages, handing the disk
 * work to two VHD command objects and repeating it through Retry.Action. The public list methods
 * loop over packages and catch errors per package, so one failure does not stop the rest; create
 * and mount also return the failed packages through out lists. Mounting mounts each package on its
 * own when the Remote Desktop Services role is installed. Otherwise it groups packages by
 * BulkMountDir and bulk mounts any group with more than one package, writing each resulting mount
 * path back to the package and to its ChildMountDirFile. Deleting removes the child file and,
 * outside cache mode, its directory.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

#endregion

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    internal class VhdManager : IVhdManager
    {
        /// <summary>
        /// Used with CreateChildSleepBetweenTriesInMs as the Retry.Action settings for both the
        /// fast and the normal create-child command.
        /// </summary>
        private const int CreateChildMaxTries = 5;

        private const int CreateChildSleepBetweenTriesInMs = 5000;

        private const int MountChildMaxTries = 5;

        /// <summary>
        /// Used only by BulkMountChildren; MountChild passes a literal 1000 ms instead.
        /// </summary>
        private const int MountChildSleepBetweenTriesInMs = 5000;

        private readonly IComputerInfo _computerInfo;

        private readonly ILogManager _logManager;

        private readonly IPrintManager _printManager;

        private readonly ISettingsManager _settingsManager;

        private readonly IVhdExeCommand _vhdExeCommand;

        /// <summary>
        /// Used only for child creation when CreateChildren is called with fast set; every other
        /// VHD operation goes through _vhdExeCommand.
        /// </summary>
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;

        public VhdManager(IComputerInfo computerInfo, ILogManager logManager,
            IPrintManager printManager, ISettingsManager settingsManager,
            IVhdExeCommand vhdExeCommand, IVhdExeCommandV3 vhdExeCommandV3)
        {
            this._computerInfo = computerInfo;
            this._logManager = logManager;
            this._printManager = printManager;
            this._settingsManager = settingsManager;
            this._vhdExeCommand = vhdExeCommand;
            this._vhdExeCommandV3 = vhdExeCommandV3;
        }

        [Log]
        public virtual void CreateChildren(List<Package> packages, out List<Package> failedPackages, bool fast)
        {
            // Assigned before the empty check because an out parameter must be set on every return
            // path, so callers always get a list, even an empty one.
            failedPackages = new List<Package>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
                try
                {
                    // Out parameters cannot be used inside a lambda, so the list is copied into a
                    // local that the TimeAction delegate can capture; both names refer to the same
                    // list.
                    var currentFailedPackages = failedPackages;

                    ReportManager.TimeAction("CreateChildren", package.ChildVhdFile, () =>
                    {
                        // CreateChild catches its own errors and returns false, so failures
                        // normally arrive here. The outer catch only sees exceptions raised
                        // outside CreateChild. The Contains check keeps a package that appears
                        // twice in the input from being listed twice.
                        if (!CreateChild(package, fast) && !currentFailedPackages.Contains(package))
                            currentFailedPackages.Add(package);
                    });
                }
                catch (Exception e)
                {
                    _logManager.WriteError(
                        $"failed to create child '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                    if (!failedPackages.Contains(package)) failedPackages.Add(package);   
                }
        }

        [Log]
        public virtual void DeleteChildren(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
                try
                {
                    // DeleteChild logs and swallows its own errors, so this catch only sees
                    // exceptions raised outside its try block.
                    DeleteChild(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError(
                        $"failed to delete child '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
        }

        [Log]
        public virtual void MountChildren(List<Package> packages, out List<Package> failedPackages)
        {
            // A plain local that the bulk-mount lambda below can capture, since the out parameter
            // itself cannot be used in a lambda; both names refer to the same list.
            var failedPackagesInternal = new List<Package>();
            failedPackages = failedPackagesInternal;

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // When this is true, every package is mounted individually; otherwise packages are
            // grouped by BulkMountDir.
            var isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;

            _logManager.WriteDebug($"isMultiUserEnv : {isMultiUserEnv}");

            if (isMultiUserEnv)
            {
                _logManager.WriteDebug("isMultiUserEnv is true, will mount all packages individually");

                foreach (var package in packages)
                    try
                    {
                        // MountChild logs and then rethrows, so a mount failure lands in the catch
                        // below and marks the package as failed.
                        ReportManager.TimeAction("MountChildren", package.ChildVhdFile, () => MountChild(package));
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteError(
                            $"failed to mount child '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                        if (!failedPackages.Contains(package)) failedPackages.Add(package);
                    }
            }
            else
            {
                // group by BulkMountDir
                var packagesGroupedByBulkMountDir = packages.GroupBy(x => x.BulkMountDir)
                    .ToDictionary(x => x.Key, x => x.ToList());

                // bulk mount and mount individually when only 1 package in the list
                foreach (var kvp in packagesGroupedByBulkMountDir)
                {
                    // Example: A and B share BulkMountDir X and C has Y. Group X holds two
                    // packages and is bulk mounted; group Y holds only C, which is mounted
                    // individually.
                    var packageList = kvp.Value;

                    if (packageList.Count == 1)
                    {
                        _logManager.WriteDebug("grouped packageList.Count is 1, will mount individually");
                        try
                        {
                            ReportManager.TimeAction("MountChildren", packageList[0].ChildVhdFile,
                                () => MountChild(packageList[0]));
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteError(
                                $"failed to mount child '{packageList[0].ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                            if (!failedPackages.Contains(packageList[0])) failedPackages.Add(packageList[0]);
                        }
                    }
                    else
                    {
                        _logManager.WriteDebug("grouped packageList.Count is greater than 1, will bulk mount");

                        ReportManager.TimeAction("MountChildren", "bulk", () =>
                        {
                            // Only packages sharing one BulkMountDir are passed here, so
                            // BulkMountChildren forms a single group. Its failures are merged into
                            // the caller's list through the captured local.
                            BulkMountChildren(packageList, out var bulkFailedPackages);
                            failedPackagesInternal.AddRange(bulkFailedPackages);
                        });
                    }
                }
            }
        }

        [Log]
        public virtual void UnmountChildren(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
                try
                {
                    // UnmountChild catches its own errors, so a failing unmount does not stop the
                    // loop.
                    UnmountChild(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to unmount child '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}'");
                }
        }

        [Log]
        protected virtual bool CreateChild(Package package, bool fast)
        {
            try
            {
                // An existing file counts as success without being checked or rebuilt, so calling
                // this again for the same package does nothing.
                if (File.Exists(package.ChildVhdFile))
                {
                    _logManager.WriteDebug("child vhd file already exists, will not create");
                    return true;
                }

                // Cache-mode and cloud packages build the child on the local copy of the parent
                // VHD; all other packages use the remote parent.
                var parentVhdFile = package.UseCacheMode || package.IsCloud
                    ? package.ParentVhdFileLocal
                    : package.ParentVhdFileRemote;

                var parentDir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";

                // The child's folder is created first so the create command has a target
                // directory.
                if (!Directory.Exists(parentDir))
                    Directory.CreateDirectory(parentDir);

                // The fast flag chooses the V3 command; both branches pass the same parent, child
                // and retry settings.
                if (fast)
                    Retry.Action(_logManager, CreateChildMaxTries, CreateChildSleepBetweenTriesInMs, true, () =>
                        {
                            _vhdExeCommandV3.CreateChild(parentVhdFile, package.ChildVhdFile);
                        }
                    );
                else
                    Retry.Action(_logManager, CreateChildMaxTries, CreateChildSleepBetweenTriesInMs, true, () =>
                        {
                            _vhdExeCommand.CreateChild(parentVhdFile, package.ChildVhdFile);
                        }
                    );

                // Reached only if Retry.Action returns without throwing; any exception goes to the
                // catch and gives false.
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteError(
                    $"create child error '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                return false;
            }
        }

        [Log]
        protected virtual void DeleteChild(Package package)
        {
            try
            {
                // A missing child file is only logged, and the directory cleanup below still runs.
                if (!File.Exists(package.ChildVhdFile))
                    _logManager.WriteDebug("child vhd file does not exist, will not delete");
                else
                    File.Delete(package.ChildVhdFile);

                var parentDir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";

                if (Directory.Exists(parentDir))
                {
                    // In cache mode the child directory is kept. Otherwise it is removed with
                    // throwError false, so a directory that cannot be deleted only produces a
                    // warning.
                    if (package.UseCacheMode)
                        _logManager.WriteDebug($"UseCacheMode is true, will not delete childVhdDir '{parentDir}'");
                    else
                        TryDeleteDir(parentDir, false);
                }
            }
            catch (Exception e)
            {
                _logManager.WriteError(
                    $"delete child error '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}'");
            }
        }

        [Log]
        public virtual void BulkMountChildren(List<Package> packages, out List<Package> failedPackages)
        {
            failedPackages = new List<Package>();

            // Like MountChildren, the out list is set before any early return.
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // group by BulkMountDir
            var packagesGroupedByBulkMountDir = packages.GroupBy(x => x.BulkMountDir)
                .ToDictionary(x => x.Key, x => x.ToList());

            foreach (var kvp in packagesGroupedByBulkMountDir)
            {
                var bulkMountDir = kvp.Key;
                var packageList = kvp.Value;

                try
                {
                    // The bulk mount directory is wiped recursively and recreated, so anything
                    // left from an earlier mount in that folder is discarded before mounting.
                    if (Directory.Exists(bulkMountDir))
                    {
                        _logManager.WriteDebug($"deleting bulkMountDir '{bulkMountDir}'");
                        Directory.Delete(bulkMountDir, true);
                    }

                    Directory.CreateDirectory(bulkMountDir);

                    Retry.Action(_logManager, MountChildMaxTries, MountChildSleepBetweenTriesInMs, true, () =>
                        {
                            // All child VHDs of the group are passed to one Mount call, which
                            // returns a list of mount paths.
                            var mountDriveLetters = _vhdExeCommand.Mount(packageList.Select(x => x.ChildVhdFile).ToList(),
                                bulkMountDir);

                            for (int i = 0; i < mountDriveLetters.Count; i++)
                            {
                                var mountDriveLetter = mountDriveLetters[i];

                                // The i-th returned path is given to the i-th package, so the
                                // order of the list passed to Mount decides which package gets
                                // which path. The path is also persisted to ChildMountDirFile.
                                packageList[i].ChildMountDir = mountDriveLetter;
                                File.WriteAllText(packageList[i].ChildMountDirFile, packageList[i].ChildMountDir);
                                
                                _logManager.WriteDebug(
                                    $"'{packageList[i].ChildVhdFile}' mount path is now '{packageList[i].ChildMountDir}'");
                            }
                        },
                        () =>
                        {
                            // The second delegate passed to Retry.Action unmounts every VHD in the
                            // group.
                            foreach (var package in packageList)
                                _vhdExeCommand.Unmount(package.ChildVhdFile);
                        }
                    );
                }
                catch (Exception e)
                {
                    _logManager.WriteError(
                        $"failed to mount children to '{bulkMountDir}', error '{e.GetType().Name}' '{e.Message}', skipping");

                    // A failure fails the whole group: every package that shares this BulkMountDir
                    // is added to the failed list.
                    foreach (var package in packageList)
                        if (!failedPackages.Contains(package))
                            failedPackages.Add(package);
                }
            }
        }

        [Log]
        protected virtual void MountChild(Package package)
        {
            try
            {
                // An existing mount directory is taken to mean the package is already mounted, and
                // the method returns without mounting.
                if (Directory.Exists(package.ChildMountDir))
                {
                    _logManager.WriteDebug("child mount dir already exists, will not mount");
                    return;
                }

                if (!Directory.Exists(package.ChildMountDir))
                    Directory.CreateDirectory(package.ChildMountDir);

                // A missing child file gets one 1 s wait and a second check. If it is still
                // missing, only an error is logged and the mount attempt below goes ahead.
                if (!File.Exists(package.ChildVhdFile))
                {
                    _logManager.WriteWarning(
                        $"ChildVhdFile '{package.ChildVhdFile}' does not exist, waiting");
                    Thread.Sleep(1000);

                    if (!File.Exists(package.ChildVhdFile))
                    {
                        _logManager.WriteError(
                            $"ChildVhdFile '{package.ChildVhdFile}' still does not exist");
                    }
                }

                // Uses MountChildMaxTries with a fixed 1000 ms and the configured
                // FlexAppVhdMountTimeoutMs; the second delegate unmounts this child's VHD.
                Retry.Action(_logManager, MountChildMaxTries, 1000, true, () => _vhdExeCommand.Mount(package.ChildVhdFile,
                        package.ChildMountDir, _settingsManager.FlexAppVhdMountTimeoutMs),
                    () => _vhdExeCommand.Unmount(package.ChildVhdFile));
            }
            catch (Exception e)
            {
                _logManager.WriteError(
                    $"unmount child error '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}'");
                // Unlike the other per-package helpers, this one rethrows after logging so the
                // calling MountChildren can record the package as failed.
                throw;
            }
        }

        [Log]
        protected virtual void UnmountChild(Package package)
        {
            try
            {

                // Any error is logged and swallowed, so callers never see an unmount failure.
                _vhdExeCommand.Unmount(package.ChildVhdFile);
            }
            catch (Exception e)
            {
                _logManager.WriteError(
                    $"unmount child error '{package.ChildVhdFile}', error '{e.GetType().Name}' '{e.Message}'");
            }
        }

        [Log(Args = true)]
        protected virtual void TryDeleteDir(string directory, bool throwError)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            // Five attempts with 1000 ms passed to Retry.Action. The inner existence check skips
            // deletion if the directory has already gone between attempts.
            Retry.Action(_logManager, 5, 1000, false,
                () =>
                {
                    if (Directory.Exists(directory))
                    {
                        _logManager.WriteDebug($"deleting directory '{directory}'");
                        Directory.Delete(directory, true);
                    }
                }
            );

            // Success is decided by whether the directory still exists, not by the result of
            // Retry.Action; it throws only when throwError is true.
            if (Directory.Exists(directory))
            {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError)
                    throw new Exception($"unable to delete directory {directory}");
            }
        }
    }
}
