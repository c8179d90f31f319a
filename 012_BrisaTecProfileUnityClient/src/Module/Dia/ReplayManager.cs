/*
 * Replays and reverses packages in two modes. The non-jit mode hands a child mount directory that
 * already exists to the player command. The jit mode asks the container service to run jit
 * playback for a package whose mount directory does not exist yet. Each public list method loops
 * over the packages and wraps each package in its own try/catch, so one failure does not stop the
 * rest. Replay methods report failures through an out list, reverse methods only log them, and
 * each replay is timed into ReportManager's static Replay group.
 */
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia {
    /// <summary>
    /// Holds its collaborators only by reference; the one state kept between calls is
    /// ReportManager's static timing data.
    /// </summary>
    internal class ReplayManager : IReplayManager {
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IPlayerExeCommand _playerExeCommand;
        private readonly IPrintManager _printManager;

        public ReplayManager(ILogManager logManager, IBrisatecContainerService brisatecContainerService, IPlayerExeCommand playerExeCommand,
                             IPrintManager printManager) {
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _playerExeCommand = playerExeCommand;
            _printManager = printManager;
        }

        [Log]
        public virtual void ReplayNonJitCut(List<Package> packages, bool sessionLock, out List<Package> failedPackages) {
            // Assigned before any check, so the caller gets an empty list, not null, when there is
            // nothing to replay.
            failedPackages = new List<Package>();
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    // TimeAction adds its item only after the action returns, so a package that
                    // throws gets no Replay timing entry.
                    ReportManager.TimeAction(ReportManager.Replay, package.ChildVhdFile, () => {
                        // The per-package overload returns quietly when the mount directory is
                        // missing, so such packages are neither replayed nor listed as failed.
                        ReplayNonJitCut(package, sessionLock);
                    });
                } catch (Exception ex) {
                    _logManager.WriteError("failed to replay '" + package.ChildVhdFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                    // Guards against adding the same package twice when it appears more than once
                    // in the input list.
                    if (!failedPackages.Contains(package)) {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [Log]
        public virtual void ReplayJitCut(List<Package> packages, int sessionId, bool sessionLock, out List<Package> failedPackages) {
            failedPackages = new List<Package>();
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    ReportManager.TimeAction(ReportManager.Replay, package.ChildVhdFile, () => {
                        // The bool result is dropped, so a package skipped because its mount
                        // directory already exists is timed but not counted as failed.
                        return ReplayJitCut(package, sessionId, sessionLock);
                    });
                } catch (Exception ex) {
                    _logManager.WriteError("failed to replay jitcut '" + package.ChildVhdFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                    if (!failedPackages.Contains(package)) {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [Log]
        public virtual void ReverseNonJitCut(List<Package> packages) {
            // Reverse errors are only logged; there is no failed list, so the caller cannot tell
            // which packages stayed replayed.
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    ReverseNonJitCut(package);
                } catch (Exception ex) {
                    _logManager.WriteError("failed to reverse '" + package.ChildMountDir + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                }
            }
        }

        [Log]
        public virtual void ReverseJitCut(List<Package> packages) {
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    ReverseJitCut(package);
                } catch (Exception ex) {
                    _logManager.WriteError("failed to reverse '" + package.ChildMountDir + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                }
            }
        }

        [Log]
        protected virtual bool ReplayJitCut(Package package, int sessionId, bool sessionLock) {
            // An existing child mount directory makes this method skip jit playback and return
            // false.
            if (Directory.Exists(package.ChildMountDir)) {
                _logManager.WriteDebug("child mount dir already exists, which implies jitcut has already been clicked, so will perform regular playback, not jit playback");
                return false;
            }

            if (!sessionLock) {
                // Without a session lock, -1 is passed on to JitPlayback in place of the given
                // session id.
                sessionId = -1;
            }

            var icon = package.IcoFileLocal;
            if (!File.Exists(package.IcoFileLocal)) {
                // Falls back to the current executable's path as the icon; if MainModule is null
                // the icon passed on is null.
                var mainModule = Process.GetCurrentProcess().MainModule;
                var defaultIcon = mainModule?.FileName;
                _logManager.WriteWarning("could not find package ico file, passing default as " + defaultIcon);
                icon = defaultIcon;
            }

            // Up to 10 retries with exponential backoff from a base delay of 4000 plus Next(1,
            // 2000), i.e. 4001 to 5999 ms. The random part is drawn once per call, so every
            // attempt for this package shares one base.
            Retry.Action(_logManager, retryMax: 10, retryDelay: 4000 + new Random().Next(1, 2000), exponentialBackoff: true, () => {
                _brisatecContainerService.JitPlayback(package.PackageXml.Links, package.XmlFileLocal, package.ChildMountDir,
                                                 package.ChildVhdFile, icon, sessionId);
            });

            return true;
        }

        [Log]
        protected virtual void ReplayNonJitCut(Package package, bool sessionLock) {
            // Non-jit replay needs the mount directory to exist already; if it is missing, the
            // method logs it and returns without error.
            if (!Directory.Exists(package.ChildMountDir)) {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            _playerExeCommand.ReplayAsync(package.ChildMountDir, sessionLock);
        }

        [Log]
        protected virtual void ReverseNonJitCut(Package package) {
            if (!Directory.Exists(package.ChildMountDir)) {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }

            _playerExeCommand.Reverse(package.ChildMountDir);
        }

        [Log]
        protected virtual void ReverseJitCut(Package package) {
            // The container service reverse runs first; if it throws, the player reverse below is
            // skipped and the list method logs the exception.
            _brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.XmlFileLocal, package.ChildMountDir, package.ChildVhdFile,
                                                    package.IcoFileLocal);
            // Also runs the player reverse, which itself returns quietly when the mount directory
            // is gone.
            ReverseNonJitCut(package);
        }

        [Log]
        protected virtual List<string> GetMountDirs(string bulkMountDir) {
            var mountDirs = new List<string>();
            if (!Directory.Exists(bulkMountDir)) {
                return mountDirs;
            }

            foreach (var mountDir in Directory.GetDirectories(bulkMountDir)) {
                if ((new DirectoryInfo(mountDir).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + mountDir);
                    continue;
                }

                if (mountDir.Contains("!!!!!")) {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + mountDir);
                    continue;
                }

                if (mountDir.Contains("UTC")) {
                    var parent = Directory.GetParent(mountDir);
                    mountDirs.Add(parent.FullName);
                } else {
                    mountDirs.Add(mountDir);
                }
            }

            // Collapses the repeated parent entries that several "UTC" folders produce into one.
            mountDirs = mountDirs.Distinct().ToList();

            return mountDirs;
        }
    }
}
