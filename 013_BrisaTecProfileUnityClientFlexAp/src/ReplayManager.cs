/*
 * Starts and undoes playback of packages' child disks, either directly through the player command
 * or just in time through the container service. The public list methods loop over packages, catch
 * each package's exception and continue. The replay methods time each package with ReportManager
 * and collect failures, storing the message on the package, while the reverse methods only log.
 * The protected per-package overloads do the work: JIT replay hands the package XML links, disk
 * paths, isolation flags, icon and session to the container service and may follow with a direct
 * replay. JIT reverse undoes the container playback and then the direct one. Direct replay and
 * reverse are skipped when the child mount directory does not exist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class ReplayManager : IReplayManager
    {
        readonly ILogManager _logManager;
        readonly IBrisatecContainerService _brisatecContainerService;
        readonly IPlayerExeCommand _playerExeCommand;

        public ReplayManager(ILogManager logManager, IBrisatecContainerService brisatecContainerService, IPlayerExeCommand playerExeCommand)
        {
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _playerExeCommand = playerExeCommand;
        }
        
        [LogAttribute]
        public virtual void ReplayNonJitCut(List<PuncPackage> packages, bool sessionLock, bool elevate, out List<PuncPackage> failedPackages)
        {
            // Assigned before the empty-list return, so callers always receive a list, empty when
            // nothing failed.
            failedPackages = new List<PuncPackage>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // Each package becomes its own item in the ReplayNonJitCut report group; an
                    // exception from the replay passes through TimeAction into the catch below.
                    ReportManager.TimeAction(
                        ReportManager.ReplayNonJitCut,
                        package.ChildVhdFile,
                        () =>
                        {
                            ReplayNonJitCut(package, sessionLock, elevate);
                        });
                }
                catch (Exception e)
                {
                    // Unlike the JIT variant, this message also carries the stack trace, and it is
                    // kept on the package so the caller can read the reason from failedPackages.
                    var message = "ReplayManager.ReplaNonJitCut failed to replay '" + package.ChildVhdFile + "', error '" + e.GetType().Name + "' '" + e.Message + "' '" + e.StackTrace + "'";
                    _logManager.WriteError(message);
                    package.ExceptionMessage = message;

                    // Keeps a package listed once even if the same instance occurs more than once
                    // in the input.
                    if (!failedPackages.Contains(package))
                    {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [LogAttribute]
        public virtual void ReplayJitCut(List<PuncPackage> packages, int sessionId, bool sessionLock, bool elevate, out List<PuncPackage> failedPackages)
        {
            failedPackages = new List<PuncPackage>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // The per-package overload returns bool, so the lambda binds to the generic
                    // Func overload of TimeAction; the returned value is discarded here.
                    ReportManager.TimeAction(
                        ReportManager.ReplayJitCut,
                        package.ChildVhdFile,
                        () =>
                        {
                            return ReplayJitCut(package, sessionId, sessionLock, elevate);
                        });
                }
                catch (Exception e)
                {
                    var message = "ReplayManager.ReplayJitCut failed to replay jitcut '" + package.ChildVhdFile + "', error '" + e.GetType().Name + "' '" + e.Message + "'";
                    _logManager.WriteError(message);
                    package.ExceptionMessage = message;

                    if (!failedPackages.Contains(package))
                    {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [LogAttribute]
        public virtual void ReverseNonJitCut(List<PuncPackage> packages, bool elevate)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // Reverse failures are logged and skipped; they are neither collected nor
                    // timed.
                    ReverseNonJitCut(package, elevate);
                }
                catch (Exception e)
                {
                    _logManager.WriteError("failed to reverse '" + package.ChildMountDir + "', error '" + e.GetType().Name + "' '" + e.Message + "'");
                }
            }
        }

        [LogAttribute]
        public virtual void ReverseJitCut(List<PuncPackage> packages, bool elevate)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    ReverseJitCut(package, elevate);
                }
                catch (Exception e)
                {
                    _logManager.WriteError("failed to reverse '" + package.ChildMountDir + "', error '" + e.GetType().Name + "' '" + e.Message + "'");
                }
            }
        }

        [LogAttribute]
        protected virtual bool ReplayJitCut(PuncPackage package, int sessionId, bool sessionLock, bool elevate)
        {
            // The mount directory is checked before JitPlayback runs, so only a directory that
            // existed beforehand triggers the direct replay afterwards, not one created by this
            // call.
            bool shouldDoNonJitPlaybackAfterwards = false;
            if (Directory.Exists(package.ChildMountDir))
            {
                _logManager.WriteDebug("child mount dir already exists, which implies jitcut has already been clicked, will now do jitplayback anyway AND then nonjitplayback after");
                shouldDoNonJitPlaybackAfterwards = true;
            }

            // When sessionLock is false the caller's id is replaced; for sessionId 3 with
            // sessionLock false, JitPlayback receives -1.
            if (!sessionLock)
            {
                sessionId = -1;
            }

            var icoFileLocal = package.IcoFileLocal;
            // Falls back to the running executable's path; because MainModule is accessed with ?.,
            // the fallback can itself be null.
            if (!File.Exists(package.IcoFileLocal))
            {
                var exe = Process.GetCurrentProcess().MainModule?.FileName;
                _logManager.WriteWarning("could not find package ico file, passing default as " + exe);
                icoFileLocal = exe;
            }

            // Now that we are working with containers that have multiple shims we need to pass additional information from the package.xml
            // in addition to the disk images
            _brisatecContainerService.JitPlayback(
                ((PackageXmlV2)package.PackageXml).Links,
                package.XmlFileLocal,
                package.ChildMountDir,
                package.ChildVhdFile,
                package.Isolation,
                package.IsolationPrewarm,
                icoFileLocal,
                sessionId);

            // Isolated packages never get the follow-up direct replay, even when their mount
            // directory already existed.
            if (shouldDoNonJitPlaybackAfterwards && !package.Isolation)
            {
                // This calls the protected overload directly, so its time is counted inside this
                // package's ReplayJitCut item rather than in a separate one.
                ReplayNonJitCut(package, sessionLock, elevate);
            }

            // The result is always true; failures reach the caller only as exceptions.
            return true;
        }

        [LogAttribute]
        protected virtual void ReplayNonJitCut(PuncPackage package, bool sessionLock, bool elevate)
        {
            // A missing directory is not treated as a failure; the package is not added to
            // failedPackages.
            if (!Directory.Exists(package.ChildMountDir))
            {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            _playerExeCommand.ReplayAsync(package.ChildMountDir, sessionLock, elevate);
        }

        [LogAttribute]
        protected virtual void ReverseNonJitCut(PuncPackage package, bool elevate)
        {
            if (!Directory.Exists(package.ChildMountDir))
            {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }

            _playerExeCommand.Reverse(package.ChildMountDir, true, elevate);
        }

        [LogAttribute]
        protected virtual void ReverseJitCut(PuncPackage package, bool elevate)
        {
            // Now that we are working with containers that have multiple shims we need to pass additional information from the package.xml
            // in addition to the disk images
            _brisatecContainerService.ReverseJitPlayback(((PackageXmlV2)package.PackageXml).Links, package.XmlFileLocal, package.ChildMountDir, package.ChildVhdFile, package.IcoFileLocal);
            // Runs after the container reverse and does nothing if that step has already removed
            // the mount directory.
            ReverseNonJitCut(package, elevate);
        }

        /// <summary>
        /// Lists the visible subfolders of bulkMountDir as mount directories. For C:\M holding A, B
        /// and XUTC, it returns C:\M\A, C:\M\B and C:\M. A missing directory yields an empty list
        /// rather than an exception.
        /// </summary>
        [LogAttribute]
        protected virtual List<string> GetMountDirs(string bulkMountDir)
        {
            var results = new List<string>();

            if (!Directory.Exists(bulkMountDir))
            {
                return results;
            }

            var folders = Directory.GetDirectories(bulkMountDir);
            foreach (var folder in folders)
            {
                if ((new DirectoryInfo(folder).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + folder);
                    continue;
                }

                // Contains tests the whole path, including bulkMountDir itself, not just the
                // folder's own name.
                if (folder.Contains("!!!!!"))
                {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + folder);
                    continue;
                }

                // some of my containers, with no joining app_content_document, end up with a UTC folder in the mount dir. resolve that.
                if (folder.Contains("UTC"))
                {
                    // A direct child's parent is bulkMountDir itself, so each folder containing
                    // UTC contributes that same path.
                    results.Add(Directory.GetParent(folder).FullName);
                    continue;
                }

                results.Add(folder);
            }

            // some of my containers, with no joining app_content_document, end up with both the correct containers and the
            // UTC folders. this allows me to amalgamate them and only return the distinct containers.
            results = results.Distinct().ToList();

            // Distinct uses ordinal, case-sensitive string equality, so paths that differ only in
            // case stay separate.
            return results;
        }

        [LogAttribute]
        public virtual void HardReverse()
        {
            // Only logs; no reversal is performed.
            _logManager.WriteDebug("skipping dia hard reverse");
        }
    }
}
