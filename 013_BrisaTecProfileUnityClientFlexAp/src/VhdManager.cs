using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.FlexApp {
    public class VhdManager : IVhdManager {
        /// <summary>
        /// Shared across all instances and process-wide. Once any mount attempt fails while it is
        /// set, it is cleared and every later mount in the process runs without the system flag.
        /// </summary>
        private static bool _systemFlag = true;

        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;
        private readonly IJunctionPoint _junctionPoint;

        public VhdManager(IComputerInfo computerInfo, ILogManager logManager, IVhdExeCommand vhdExeCommand,
            IVhdExeCommandV3 vhdExeCommandV3, IJunctionPoint junctionPoint) {
            _computerInfo = computerInfo;
            _logManager = logManager;
            _vhdExeCommand = vhdExeCommand;
            _vhdExeCommandV3 = vhdExeCommandV3;
            _junctionPoint = junctionPoint;
        }

        [Log]
        public virtual void CreateChildren(List<PuncPackage> packages, out List<PuncPackage> failedPackages, bool fast, bool elevate, int maxTries, int sleepBetweenTriesMs) {
            failedPackages = new List<PuncPackage>();

            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // create each child separately
            foreach (var package in packages) {
                try {
                    // An out parameter cannot be captured in a lambda, so this local alias of the
                    // same list is what the timed action adds to.
                    var failedList = failedPackages;
                    ReportManager.TimeAction("CreateChildren", package.ChildVhdFile, () => {
                        // CreateChild reports failure by returning false rather than throwing, so
                        // failures are detected here and not by the catch below.
                        if (CreateChild(package, fast, elevate, maxTries, sleepBetweenTriesMs)) return;
                        if (!failedList.Contains(package))
                            failedList.Add(package);
                    });
                } catch (Exception ex) {
                    var msg = "VhdManager.CreateChildren failed to create child '" + package.ChildVhdFile +
                              "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping";
                    _logManager.WriteError(msg);
                    package.ExceptionMessage = msg;
                    if (!failedPackages.Contains(package))
                        failedPackages.Add(package);
                }
            }
        }

        [Log]
        public virtual void DeleteChildren(List<PuncPackage> packages, int maxTries, int sleepBetweenTriesMs) {
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // delete each child separately
            foreach (var package in packages) {
                try {
                    DeleteChild(package, maxTries, sleepBetweenTriesMs);
                } catch (Exception ex) {
                    _logManager.WriteError("failed to delete child '" + package.ChildVhdFile +
                                           "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                }
            }
        }

        [Log]
        public virtual void MountChildren(List<PuncPackage> packages, out List<PuncPackage> failedPackages,
            int flexAppVhdMountTimeoutMs, bool elevate, bool applicationPreservationMode, int maxTries, int sleepBetweenTriesMs) {
            var failedPackagesInternal = new List<PuncPackage>();
            // Same list as the out parameter, so the lambda in the bulk branch can add to it while
            // callers still see the result.
            failedPackages = failedPackagesInternal;
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // if server os, always mount each child separately

            var isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug($"isMultiUserEnv              : {isMultiUserEnv}");
            _logManager.WriteDebug($"elevate                     : {elevate}");
            _logManager.WriteDebug($"applicationPreservationMode : {applicationPreservationMode}");


            // In any of these modes every package is mounted on its own and grouping by
            // BulkMountDir is skipped entirely.
            if (isMultiUserEnv || elevate || applicationPreservationMode) {
                _logManager.WriteDebug("isMultiUserEnv, elevate and/or applicationPreservationMode is true, " +
                                       "will mount all packages individually");
                foreach (var package in packages) {
                    try {
                        ReportManager.TimeAction("MountChildren", package.ChildVhdFile, () => {
                            MountChild(package, flexAppVhdMountTimeoutMs, elevate, maxTries, sleepBetweenTriesMs);
                        });
                    } catch (Exception ex) {
                        var msg = "VhdManager.MountChildren failed to mount child '" + package.ChildVhdFile +
                                  "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping";
                        _logManager.WriteError(msg);
                        package.ExceptionMessage = msg;
                        if (!failedPackages.Contains(package))
                            failedPackages.Add(package);
                    }
                }

                return;
            }
            // ToDictionary throws on a null key, so every package reaching this point needs a
            // non-null BulkMountDir.
            var packageGroupings = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());
            foreach (var pg in packageGroupings) {
                var packageList = pg.Value;

                // if 1 item left, just do old approach
                if (packageList.Count == 1) {
                    _logManager.WriteDebug("grouped packageList.Count is 1, will mount individually");
                    try {
                        ReportManager.TimeAction("MountChildren", packageList[0].ChildVhdFile, () => {
                            MountChild(packageList[0], flexAppVhdMountTimeoutMs, elevate, maxTries, sleepBetweenTriesMs);
                        });
                    } catch (Exception ex) {
                        _logManager.WriteError("failed to mount child '" + packageList[0].ChildVhdFile +
                                               "', error '" + ex.GetType().Name + "' '" + ex.Message +
                                               "', skipping");
                        if (!failedPackages.Contains(packageList[0]))
                            failedPackages.Add(packageList[0]);
                    }
                    continue;
                }

                // new, bulk mount
                var bulkMountDir = pg.Key;

                // Prune leftover/broken reparse points in the bulk mount dir before checking it.
                var isNonEmptyDir = false;
                try {
                    // Pruning must run before the emptiness check, otherwise broken leftovers
                    // would make the dir look occupied and force the whole group onto individual
                    // mounts.
                    PruneEmptyBulkMountSubDirs(bulkMountDir);
                    isNonEmptyDir = DirExistsAndIsNotEmpty(bulkMountDir);
                } catch (Exception ex) {
                    _logManager.WriteWarning("failed to prune/inspect bulkMountDir '" + bulkMountDir +
                                           "', error '" + ex.GetType().Name + "' '" + ex.Message +
                                           "', will attempt bulk mount");
                }

                if (isNonEmptyDir) {
                    // Pruning only removes broken/empty leftovers, so a non-empty result means live
                    // mounts remain - we can't cleanly re-bulk-mount from here.
                    _logManager.WriteWarning("bulkMountDir '" + bulkMountDir + "' is still not empty (live " +
                                             "mounts or leftover entries), unmounted packages in this group will be mounted individually");
                    // MountChild skips any package whose own mount dir is already non-empty, so
                    // only packages that are not yet mounted get mounted here.
                    foreach (var package in packageList) {
                        try {
                            ReportManager.TimeAction("MountChildren", package.ChildVhdFile, () => {
                                MountChild(package, flexAppVhdMountTimeoutMs, elevate, maxTries, sleepBetweenTriesMs);
                            });
                        } catch (Exception ex) {
                            var msg = "VhdManager.MountChildren failed to mount child '" + package.ChildVhdFile +
                                      "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping";
                            _logManager.WriteError(msg);
                            package.ExceptionMessage = msg;
                            if (!failedPackagesInternal.Contains(package))
                                failedPackagesInternal.Add(package);
                        }
                    }
                    continue;
                }

                _logManager.WriteDebug("grouped packageList.Count is greater than 1, will bulk mount");
                ReportManager.TimeAction("MountChildren", "bulk", () => {
                    // Failures reported by BulkMountChildren are appended without a duplicate
                    // check.
                    BulkMountChildren(packageList, out var bmFailedPackages, maxTries, sleepBetweenTriesMs);
                    failedPackagesInternal.AddRange(bmFailedPackages);
                });
            }
        }

        [Log]
        public virtual void UnmountChildren(List<PuncPackage> packages, bool elevate) {
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // unmount each child separately
            foreach (var package in packages) {
                try {
                    UnmountChild(package, elevate);
                } catch (Exception ex) {
                    _logManager.WriteError("failed to unmount child '" + package.ChildVhdFile +
                                           "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                }
            }
        }

        /// <summary>
        ///  Create child
        /// </summary>
        /// <param name="package"> Contains the child vhd file to be created in the child dir (Format: " c:\program file\ProfileUnity\FlexApp\Vhds\_childs\#NAME#" </param>
        /// <param name="fast">if true, use the kernel API</param>
        /// <param name="elevate">if true, use the service to elevate privs</param>
        /// <param name="maxTries">Number of tries - default 1</param>
        /// <param name="sleepBetweenTriesMs">Time between attempts - default 100</param>
        /// <returns>true if success</returns>
        [Log]
        protected virtual bool CreateChild(PuncPackage package, bool fast, bool elevate, int maxTries, int sleepBetweenTriesMs) {
            string parentVhdFile;
            try {
                // An existing child file counts as success, so repeated calls leave it untouched.
                if (File.Exists(package.ChildVhdFile)) {
                    _logManager.WriteDebug("child vhd file already exists, will not create");
                    return true;
                }

                // Cache, cloud and VhdxO packages use the local copy of the parent disk. All
                // others reference the remote parent.
                parentVhdFile = package.UseCacheMode || package.IsCloud || package.IsVhdxO ? package.ParentDiskFileLocal : package.ParentDiskFileRemote;

                // create dir if missing
                var childVhdDir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";
                // The differencing disk cannot be created if its folder does not exist.
                if (!Directory.Exists(childVhdDir))
                    Directory.CreateDirectory(childVhdDir);

                // The V3 command is used only when fast is set and elevation is not requested.
                // Elevation always goes through the command that takes the elevate argument.
                if (fast && !elevate) {
                    Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, true, () => {
                        _vhdExeCommandV3.CreateChild(parentVhdFile, package.ChildVhdFile);
                    });
                }
                else {
                    Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, true, () => {
                        _vhdExeCommand.CreateChild(parentVhdFile, package.ChildVhdFile, elevate);
                    });
                }

                return true;
            } catch (Exception ex) {
                _logManager.WriteError("create child error '" + package.ChildVhdFile + "', error '" +
                                       ex.GetType().Name + "' '" + ex.Message + "', skipping");
                return false;
            }
        }

        [Log]
        protected virtual void DeleteChild(PuncPackage package, int maxTries, int sleepBetweenTriesMs) {
            try {
                // A missing file does not stop the directory cleanup below.
                if (!File.Exists(package.ChildVhdFile)) {
                    _logManager.WriteDebug("child vhd file does not exist, will not delete");
                } else {
                    TryDeleteFile(package.ChildVhdFile, false, maxTries, sleepBetweenTriesMs);
                }

                // child .vhd dir
                var childVhdDir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";
                if (Directory.Exists(childVhdDir)) {
                    // In cache mode the child folder is kept, even though the child file itself
                    // was deleted above.
                    if (package.UseCacheMode) {
                        _logManager.WriteDebug("UseCacheMode is true, will not delete childVhdDir '" + childVhdDir +
                                               "'");
                    } else {
                        TryDeleteDir(childVhdDir, false, maxTries, sleepBetweenTriesMs);
                    }
                }
            } catch (Exception ex) {
                _logManager.WriteError("delete child error '" + package.ChildVhdFile + "', error '" +
                                       ex.GetType().Name + "' '" + ex.Message + "'");
            }
        }

        [Log]
        public virtual void BulkMountChildren(List<PuncPackage> packages, out List<PuncPackage> failedPackages, int maxTries, int sleepBetweenTriesMs) {
            failedPackages = new List<PuncPackage>();
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // mount each child to individual dir to save changes while pE is in use
            var packageGroupings = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());
            foreach (var pg in packageGroupings) {
                var bulkMountDir = pg.Key;
                var packageList = pg.Value;
                try {
                    _logManager.WriteDebug("bulkMountDir : " + bulkMountDir);

                    // Packages in a group whose dir is already occupied are not mounted here and
                    // are not added to failedPackages.
                    if (DirExistsAndIsNotEmpty(bulkMountDir)) {
                        _logManager.WriteDebug(
                            "bulkMountDir dir exists (and is not empty), will not mount");
                        continue;
                    }

                    // Only an existing but empty dir reaches this point. It is recreated so the
                    // bulk mount starts from a fresh folder.
                    if (Directory.Exists(bulkMountDir)) {
                        _logManager.WriteDebug("deleting bulkMountDir '" + bulkMountDir + "'");
                        Directory.Delete(bulkMountDir, true);
                    }
                    Directory.CreateDirectory(bulkMountDir);

                    // mount each vhd
                    Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, true, () => {
                            // Results are paired with packageList by index, which assumes the
                            // command returns mount dirs in input order and no more entries than
                            // there are packages.
                            var childMountDirs = _vhdExeCommand.Mount(packageList.Select(x => x.ChildVhdFile).ToList(),
                                bulkMountDir, _systemFlag);
                            for (var i = 0; i < childMountDirs.Count; ++i) {
                                var childMountDir = childMountDirs[i];
                                packageList[i].ChildMountDir = childMountDir;
                                // The mount path is written to ChildMountDirFile so it can be
                                // looked up later without mounting again.
                                File.WriteAllText(packageList[i].ChildMountDirFile, packageList[i].ChildMountDir);
                                _logManager.WriteDebug("'" + packageList[i].ChildVhdFile + "' mount path is now '" +
                                                       packageList[i].ChildMountDir + "'");
                            }
                        },
                        // on fail: remove -s
                        () => {
                            // This runs after a failed attempt. Unmounting every child and
                            // removing the dir resets the state before the next retry.
                            if (_systemFlag) {
                                _logManager.WriteWarning(
                                    "a mount attempt using the system flag failed, subsequent mount attempts will not use this flag");
                                _systemFlag = false;
                            }

                            // attempt an unmount for all childs first
                            foreach (var package in packageList) {
                                _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, false);
                            }

                            TryDeleteDir(bulkMountDir, false, maxTries, sleepBetweenTriesMs);
                        });
                }
                catch (Exception ex) {
                    _logManager.WriteError("failed to mount children to '" + bulkMountDir +
                                           "', error '" + ex.GetType().Name + "' '" + ex.Message +
                                           "', skipping");
                    foreach (var package in packageList) {
                        if (!failedPackages.Contains(package))
                            failedPackages.Add(package);
                    }
                }
            }
        }

        [Log]
        protected virtual void MountChild(PuncPackage package, int flexAppVhdMountTimeoutMs, bool elevate, int maxTries, int sleepBetweenTriesMs) {
            try {
                // A non-empty mount dir is taken to mean the package is already mounted, so
                // mounting is skipped.
                if (DirExistsAndIsNotEmpty(package.ChildMountDir)) {
                    _logManager.WriteDebug("child mount dir already exists (and is not empty), will not mount");
                    return;
                }

                if (!Directory.Exists(package.ChildMountDir)) {
                    _logManager.WriteDebug("childMountDir does not exist, creating");
                    Directory.CreateDirectory(package.ChildMountDir);
                }

                // workaround for issue when shortcut is clicked then existing FlexApp vhd is attempted to be mounted to the
                // the existing folder, because the fusionPipe process to write/create the file might not have completed.
                // sleep to give it time to write/create
                if (!File.Exists(package.ChildVhdFile)) {
                    _logManager.WriteWarning("ChildVhdFile '" + package.ChildVhdFile + "' does not exist, waiting");
                    // The file may still be in the middle of being written. There is one fixed
                    // one-second wait, and the mount is attempted even if the file is still
                    // missing.
                    Thread.Sleep(1000);
                    if (!File.Exists(package.ChildVhdFile)) {
                        _logManager.WriteError("ChildVhdFile '" + package.ChildVhdFile + "' still does not exist");
                    }
                }

                Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, true, () =>
                    {
                        _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir,
                            flexAppVhdMountTimeoutMs, _systemFlag, elevate);
                    },
                    // on fail: remove -s
                    () => {
                        if (_systemFlag) {
                            _logManager.WriteWarning(
                                "a mount attempt using the system flag failed, subsequent mount attempts will not use this flag");
                            _systemFlag = false;
                        }
                        // The half-done mount is undone before the next retry, using the same
                        // elevate setting as the mount.
                        _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, elevate);
                    });
            } catch (Exception ex) {
                _logManager.WriteError("mount child error '" + package.ChildVhdFile + "', error '" +
                                       ex.GetType().Name + "' '" + ex.Message + "'");
                throw;
            }
        }

        [Log]
        protected virtual bool DirExistsAndIsNotEmpty(string path) {
            _logManager.WriteDebug("path       : " + path);
            var pathExists = Directory.Exists(path);
            _logManager.WriteDebug($"pathExists : {pathExists}");

            string[] dirs = null;
            string[] files = null;

            if (pathExists) {
                try {
                    // Enumerating a broken junction can throw. The exception is swallowed so the
                    // result only counts what could be listed.
                    dirs = Directory.GetDirectories(path);
                } catch (Exception ex) {
                    _logManager.WriteDebug("unable to get dirs (is it a ?broken? junction point?), " +
                                           ex.GetType().Name + " " + ex.Message);
                    // no full 'log' since this is a dir that was just checked to exist
                }

                try {
                    files = Directory.GetFiles(path);
                } catch (Exception ex) {
                    _logManager.WriteDebug("unable to get files (is it a ?broken? junction point?), " +
                                           ex.GetType().Name + " " + ex.Message);
                    // no full 'log' since this is a dir that was just checked to exist
                }
            }

            // An array that could not be listed counts as zero entries. A path whose contents
            // cannot be listed is therefore reported as empty.
            var dirCount = dirs != null ? dirs.Length : 0;
            var fileCount = files != null ? files.Length : 0;
            _logManager.WriteDebug($"dirCount  : {dirCount}");
            _logManager.WriteDebug($"fileCount : {fileCount}");
            if (dirCount > 0) {
                _logManager.WriteDebug("dirs:");
                foreach (var dir in dirs)
                    _logManager.WriteDebug("   " + dir);
            }

            if (fileCount > 0) {
                _logManager.WriteDebug("files:");
                foreach (var file in files)
                    _logManager.WriteDebug("   " + file);
            }

            // Returns true only when the path exists and at least one subdirectory or file was
            // listed.
            if (pathExists && (dirCount > 0 || fileCount > 0)) {
                _logManager.WriteDebug("path exists and is not empty");
                return true;
            }

            _logManager.WriteDebug("path does not exist or is empty");
            return false;
        }

        /// <summary>
        /// Remove leftover broken/stale child entries from a bulk mount dir before re-mounting.
        /// A FlexApp mounted as a directory shows up here as an NTFS reparse point (appears as a
        /// symlink). If it's broken (no longer openable, e.g. the underlying disk file is gone)
        /// we prune it. If it's live (still enumerable/openable) we leave it alone.
        /// </summary>
        [Log(Args = true)]
        protected virtual void PruneEmptyBulkMountSubDirs(string bulkMountDir) {
            if (!Directory.Exists(bulkMountDir)) {
                _logManager.WriteDebug("bulkMountDir does not exist, nothing to prune");
                return;
            }

            foreach (var subDir in Directory.GetDirectories(bulkMountDir)) {
                try {
                    // Mounted packages show up as reparse points and are handled separately from
                    // plain folders.
                    var isReparsePoint = (new DirectoryInfo(subDir).Attributes & FileAttributes.ReparsePoint) != 0;
                    if (isReparsePoint) {
                        // only consider it stale if the target no longer exists (openable check),
                        // otherwise leave it be!

                        try {
                            // The result is discarded. The call is only made so that a broken
                            // target throws.
                            Directory.EnumerateFileSystemEntries(subDir).Any();
                            _logManager.WriteDebug("'" + subDir + "' is a live reparse/mount point, leaving it");
                        } catch (Exception ex) when (ex is DirectoryNotFoundException
                                                  || ex is FileNotFoundException) {
                            _logManager.WriteWarning("'" + subDir + "' is a broken reparse/mount point (" +
                                                     ex.GetType().Name + "), pruning");
                            // Only not-found errors count as proof that the link is broken. Only
                            // the reparse point is removed, so the target is left alone.
                            _junctionPoint.Delete(subDir);
                        } catch (Exception ex) {
                            // Can't tell if it's broken (e.g. access/device error) - err on the side
                            // of leaving it alone rather than deleting a potentially-live mount.
                            _logManager.WriteDebug("cannot enumerate reparse/mount point '" + subDir +
                                                   "' (" + ex.GetType().Name + " " + ex.Message +
                                                   "), treating as live and leaving it");
                        }
                        // A reparse point is never passed on to the empty-directory check or the
                        // recursive delete below.
                        continue;
                    }

                    // A non-reparse sub dir with no entries in it is a stale leftover -> prune it.
                    if (!Directory.EnumerateFileSystemEntries(subDir).Any()) {
                        _logManager.WriteDebug("'" + subDir + "' is a stale empty dir, pruning");
                        // Fixed values are used here: 2 tries, 100 ms apart. Failure does not
                        // throw, because throwError is false.
                        TryDeleteDir(subDir, false, 2, 100);
                    }
                } catch (Exception ex) {
                    _logManager.WriteWarning("unable to inspect or prune '" + subDir +
                                             "', " + ex.GetType().Name + " " + ex.Message);
                }
            }
        }

        [Log]
        protected virtual void UnmountChild(PuncPackage package, bool elevate) {
            try {
                _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, elevate);
            } catch (Exception ex) {
                _logManager.WriteError("unmount child error '" + package.ChildVhdFile + "', error '" +
                                       ex.GetType().Name + "' '" + ex.Message + "'");
            }
        }

        /// <summary>
        /// this method was designed to aggressively try to delete a file even if it is still in use
        /// while a shortcut is clicked, a copy is created, but often the copy is blocked by a dismount operation by vhd.cmd
        /// normally vhd.cmd would return sooner than it is finished with this and FileNotFoundException would pop
        /// this function was developed in a way to not to immediately throw an exception when fileNotFound or unmount fails
        /// </summary>
        /// <param name="file">file to remove</param>
        /// <param name="throwError">if true, throw an error after max tries exceeded</param>
        /// <param name="maxTries">number of tries to attempt</param>
        /// <param name="sleepBetweenTriesMs">sleep between each attempt in miliseconds</param>
        [Log(Args = true)]
        protected virtual void TryDeleteFile(string file, bool throwError, int maxTries, int sleepBetweenTriesMs) {
            // no point in running this logic when there is no file to delete
            if (!File.Exists(file)) {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            // Re-checking existence inside each try lets the retries stop doing work once the file
            // has disappeared, whether this code deleted it or something else did.
            Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, false, () => {
                if (File.Exists(file)) {
                    _logManager.WriteDebug("deleting file '" + file + "'");
                    File.Delete(file);
                }
            });

            // The outcome is decided by whether the file still exists, not by the retry result.
            // This method throws only when throwError is true.
            if (File.Exists(file)) {
                _logManager.WriteWarning("unable to delete file max tries exceeded");
                if (throwError) {
                    throw new Exception("unable to delete file '" + file + "'");
                }
            }
        }

        /// <summary>
        /// this method was designed to aggressively try to delete a directory even if it is still in use
        /// while a shortcut is clicked, a copy is created, but often the copy is blocked by a dismount operation by vhd.cmd
        /// normally vhd.cmd would return sooner than it is finished with this and FileNotFoundException would pop up
        /// this function was developed in a way to not to immediately throw an exception when fileNotFound or unmount fails
        /// </summary>
        /// <param name="directory">directory to remove</param>
        /// <param name="throwError">if true, throw an error after max tries exceeded</param>
        /// <param name="maxTries">number of tries to attempt</param>
        /// <param name="sleepBetweenTriesMs">sleep between each attempt in miliseconds</param>
        [Log(Args = true)]
        protected virtual void TryDeleteDir(string directory, bool throwError, int maxTries, int sleepBetweenTriesMs) {

            // no point in running this logic when there is no dir to delete
            if (!Directory.Exists(directory)) {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            // Recursive delete. The existence check inside each try handles a folder that vanishes
            // between attempts.
            Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, false, () => {
                if (Directory.Exists(directory)) {
                    _logManager.WriteDebug("deleting directory '" + directory + "'");
                    Directory.Delete(directory, true);
                }
            });

            // Success is judged by whether the directory still exists after all tries. This method
            // throws only when throwError is true.
            if (Directory.Exists(directory)) {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError) {
                    throw new Exception("unable to delete directory " + directory);
                }
            }
        }
    }
}
