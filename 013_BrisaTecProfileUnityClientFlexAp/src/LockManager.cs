/*
 * Takes named system mutexes, one per parent disk file hash, so that work on the same disk is
 * serialized across processes, and releases them again. The bulk Lock overloads, for packages or
 * for raw hashes, send each item through the protected single-item Lock, which calls
 * MutexUtil.BeginMutex. Each acquired mutex goes into packageLocks, and its item goes into the
 * locked list. Items that fail go into the failed list instead. Callers must later pass the locked
 * list and packageLocks, in the same order, to the matching Unlock.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class LockManager : ILockManager
    {
        private readonly ILogManager _logManager;
        private readonly IPrintManager _printManager;

        public LockManager(ILogManager logManager, IPrintManager printManager)
        {
            _logManager = logManager;
            _printManager = printManager;
        }

        [Log]
        public virtual void Lock(List<PuncPackage> packages,
            out List<Mutex> packageLocks,
            out List<PuncPackage> lockedPackages,
            out List<PuncPackage> failedToLockPackages)
        {
            // The out lists are created before the empty check, so callers get empty lists rather
            // than null when no packages are given.
            packageLocks = new List<Mutex>();
            lockedPackages = new List<PuncPackage>();
            failedToLockPackages = new List<PuncPackage>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // The protected Lock catches BeginMutex errors itself and returns null, so a
                    // failed acquisition normally arrives here as null rather than as an
                    // exception.
                    var packageLock = Lock(package);

                    if (packageLock != null)
                    {
                        // The mutex and its package are added together, so index i in packageLocks
                        // always matches index i in lockedPackages. For example, with A, B and C
                        // where B fails, the result is [mA, mC] and [A, C], and B ends up in the
                        // failed list.
                        packageLocks.Add(packageLock);
                        lockedPackages.Add(package);
                    }
                    else
                    {
                        failedToLockPackages.Add(package);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to lock '{package.ParentDiskFileRemote}', error '{ex.GetType().Name}' '{ex.Message}', skipping");

                    // This guard keeps a package from being listed twice in the failed list.
                    if (!failedToLockPackages.Contains(package))
                    {
                        failedToLockPackages.Add(package);
                    }
                }
            }

            // Only the package overload prints the skipped packages; the hash overload just logs.
            _printManager.QuickPrint(failedToLockPackages, "skipping failed to lock packages");
        }

        [Log]
        public virtual void Unlock(List<PuncPackage> lockedPackages, List<Mutex> packageLocks)
        {
            if (!lockedPackages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // The loop runs over packageLocks.Count and indexes lockedPackages with the same i, so
            // it relies on the pairing built by Lock. A failure on one item is logged, and the
            // remaining mutexes are still released.
            for (var i = 0; i < packageLocks.Count; i++)
            {
                try
                {
                    var packageLock = packageLocks[i];
                    var package = lockedPackages[i];

                    Unlock(packageLock, package);
                }
                catch (Exception ex)
                {
                    // The null-conditional keeps a null package from throwing again while the
                    // error is logged.
                    _logManager.WriteError($"failed to unlock '{lockedPackages[i]?.ParentDiskFileRemote}', error '{ex.GetType().Name}' '{ex.Message}', skipping");
                }
            }
        }

        [Log]
        public virtual void Lock(List<string> packageHashes,
            out List<Mutex> packageLocks,
            out List<string> lockedPackages,
            out List<string> failedToLockPackages)
        {
            packageLocks = new List<Mutex>();
            lockedPackages = new List<string>();
            failedToLockPackages = new List<string>();

            if (!packageHashes.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var hash in packageHashes)
            {
                try
                {
                    // This works the same way as the package overload, but the hash is used both
                    // as the mutex key and as the log label.
                    var packageLock = Lock(hash);

                    if (packageLock != null)
                    {
                        packageLocks.Add(packageLock);
                        lockedPackages.Add(hash);
                    }
                    else
                    {
                        failedToLockPackages.Add(hash);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to lock '{hash}', error '{ex.GetType().Name}' '{ex.Message}', skipping");

                    if (!failedToLockPackages.Contains(hash))
                    {
                        failedToLockPackages.Add(hash);
                    }
                }
            }
        }

        [Log]
        public virtual void Unlock(List<string> packageHashes, List<Mutex> packageLocks)
        {
            if (!packageHashes.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // As with packages, index i of packageLocks must match index i of packageHashes.
            for (var i = 0; i < packageLocks.Count; i++)
            {
                try
                {
                    var packageLock = packageLocks[i];
                    var hash = packageHashes[i];

                    Unlock(packageLock, hash);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to unlock '{packageHashes[i]}', error '{ex.GetType().Name}' '{ex.Message}', skipping");
                }
            }
        }

        protected virtual Mutex Lock(PuncPackage package) => Lock(package.ParentDiskFileHash, package.ParentDiskFileRemote);

        /// <summary>
        /// A null package passes null hash and remote values, which are only used in error
        /// messages.
        /// </summary>
        protected virtual void Unlock(Mutex mutex, PuncPackage package) => Unlock(mutex, package?.ParentDiskFileHash, package?.ParentDiskFileRemote);

        protected virtual Mutex Lock(string parentDiskFileHash, string parentDiskFileRemote = null)
        {
            try
            {
                // The mutex name comes only from the hash, so packages that share a parent disk
                // share one lock. The Global\ prefix makes the name visible across Windows
                // sessions.
                return MutexUtil.BeginMutex($"Global\\flexappdia-{parentDiskFileHash}", 900000, _logManager);
            }
            catch (Exception ex)
            {
                // The message prefers the remote path and falls back to the hash. Returning null
                // tells the bulk Lock to put the item in the failed list.
                _logManager.WriteError($"lock error '{parentDiskFileRemote ?? parentDiskFileHash}', error '{ex.GetType().Name}' '{ex.Message}', skipping");

                return null;
            }
        }

        protected virtual void Unlock(Mutex mutex, string parentDiskFileHash, string parentDiskFileRemote = null)
        {
            try
            {
                // Release errors are logged and swallowed here, so the bulk Unlock keeps going.
                MutexUtil.EndMutex(mutex, _logManager);
            }
            catch (Exception ex)
            {
                _logManager.WriteError($"unlock error '{parentDiskFileRemote ?? parentDiskFileHash}', error '{ex.GetType().Name}' '{ex.Message}', skipping");
            }
        }
    }
}
