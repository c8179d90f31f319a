/*
 * Serializes work on packages across processes and sessions by taking one named system mutex per
 * package. The mutex is keyed on the package's parent VHD hash. Lock returns parallel lists: each
 * acquired mutex sits at the same index as its package in lockedPackages. Packages that could not
 * be locked go to a separate list, which is reported through the print manager. Unlock expects
 * those two lists unchanged, so it can release each mutex with its matching package for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using BrisaTec.ProfileUnity.Client.Common;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    internal class LockManager : ILockManager
    {
        readonly ILogManager _logManager;
        readonly IPrintManager _printManager;

        public LockManager(ILogManager logManager, IPrintManager printManager)
        {
            _logManager = logManager;
            _printManager = printManager;
        }

        /// <summary>
        /// Tries every package in turn, so one failure never stops the others. A null mutex from
        /// the per-package Lock puts the package in the failure list. The mutex and package are
        /// added together, which keeps packageLocks and lockedPackages index-aligned.
        /// </summary>
        [Log]
        public virtual void Lock(List<Package> packages, out List<Mutex> packageLocks, out List<Package> lockedPackages, out List<Package> failedToLockPackages)
        {
            // All three out lists are created before the empty check, so callers get empty lists
            // rather than nulls when there are no packages.
            packageLocks = new List<Mutex>();
            lockedPackages = new List<Package>();
            failedToLockPackages = new List<Package>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    var mutex = Lock(package);
                    if (mutex != null)
                    {
                        packageLocks.Add(mutex);
                        lockedPackages.Add(package);
                    }
                    else
                    {
                        failedToLockPackages.Add(package);
                    }
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to lock '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                    // The Contains guard stops a package that reached the catch from being added
                    // twice. A package that appears twice in the input and fails by returning null
                    // is still listed once per occurrence.
                    if (!failedToLockPackages.Contains(package))
                    {
                        failedToLockPackages.Add(package);
                    }
                }
            }
            // QuickPrint logs nothing when the list is empty, so successful runs add no log lines
            // here.
            _printManager.QuickPrint(failedToLockPackages, "skipping failed to lock packages");
        }

        /// <summary>
        /// Both lists must be the index-aligned pair produced by Lock. The loop runs over
        /// packageLocks and reads the package at the same index only for error messages.
        /// </summary>
        [Log]
        public virtual void Unlock(List<Package> lockedPackages, List<Mutex> packageLocks)
        {
            if (!lockedPackages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            for (var i = 0; i < packageLocks.Count; i++)
            {
                try
                {
                    var packageLock = packageLocks[i];
                    var package = lockedPackages[i];
                    Unlock(packageLock, package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to unlock '{lockedPackages[i]?.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }
        }


        protected virtual Mutex Lock(Package package)
        {
            try
            {
                // The "Global\" prefix puts the mutex in the machine-wide Windows namespace, so
                // every session contends for it. Packages with the same ParentVhdFileHash share
                // one lock.
                return MutexUtil.BeginMutex($@"Global\flexappdia-{package.ParentVhdFileHash}", 900000, _logManager);
            }
            catch (Exception e)
            {
                // Errors are logged and turned into null so the caller records a failure instead
                // of handling an exception.
                _logManager.WriteError($"lock error '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                return null;
            }
        }

        protected virtual void Unlock(Mutex mutex, Package package)
        {
            try
            {
                // Release failures are logged and swallowed, so the caller's loop always moves on
                // to the next mutex.
                MutexUtil.EndMutex(mutex, _logManager);
            }
            catch (Exception e)
            {
                _logManager.WriteError($"unlock error '{package?.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
            }
        }
    }
}
