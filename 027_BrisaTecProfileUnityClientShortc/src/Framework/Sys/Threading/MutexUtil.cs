/*
 * Serializes work across processes with a named system mutex whose access rule lets every account
 * (the World SID) wait on it and release it. MutexLock wraps an action in wait, run and release.
 * BeginMutex and EndMutex split those steps so a caller can hold the mutex across its own code;
 * the caller must then call EndMutex on the acquiring thread and dispose the returned Mutex
 * itself. In both styles a wait that times out throws TimeoutException.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Threading
{
    public static class MutexUtil
    {
        /// <summary>
        ///     Begin mutex sync.
        /// </summary>
        /// <param name="name">Name of mutex.</param>
        /// <param name="timeoutInMs">Time to wait for the mutex, in milliseconds.</param>
        /// <param name="logManager">An <see cref="ILogManager" />.</param>
        /// <param name="action">Action to run while the mutex is held.</param>
        public static void MutexLock(string name, int timeoutInMs, ILogManager logManager, Action action)
        {
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Synchronize | MutexRights.Modify,
                AccessControlType.Allow));
            bool createdNewMutex;

            // Created unowned, so ownership comes only from WaitOne; the using closes this handle
            // after any release.
            using (var mutex = new Mutex(false, name, out createdNewMutex, mutexSecurity))
            {
                bool hasHandle = false;

                try
                {
                    try
                    {
                        logManager?.WriteDebug("waiting for mutex " + name);
                        // A timeoutInMs of -1 (Timeout.Infinite) waits without limit; 0 only tests
                        // the mutex.
                        hasHandle = mutex.WaitOne(timeoutInMs, false);

                        if (!hasHandle)
                        {
                            logManager?.WriteError($"TIMEOUT {timeoutInMs} while waiting for mutex {name}, blowing up");
                            throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // WaitOne throws this when the previous owner exited without releasing,
                        // yet ownership passes to this thread, so it still counts as held.
                        hasHandle = true;
                    }

                    logManager?.WriteDebug("done waiting waiting for mutex " + name + " beginning action");
                    // Exceptions from action propagate after the finally below releases the mutex.
                    action.Invoke();
                    logManager?.WriteDebug("mutex action complete");
                }
                finally
                {
                    // Releases only after a successful acquire; on timeout nothing is owned and
                    // ReleaseMutex would throw.
                    if (hasHandle)
                    {
                        logManager?.WriteDebug("releasing mutex");
                        mutex.ReleaseMutex();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the mutex still open; on timeout it is disposed here before the exception is
        /// rethrown.
        /// </summary>
        public static Mutex BeginMutex(string name, int timeoutInMs, ILogManager logManager)
        {
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Synchronize | MutexRights.Modify,
                AccessControlType.Allow));
            bool createdNewMutex;

            var mutex = new Mutex(false, name, out createdNewMutex, mutexSecurity);

            try
            {
                logManager?.WriteDebug("waiting for mutex " + name);
                bool hasHandle = mutex.WaitOne(timeoutInMs, false);

                if (!hasHandle)
                {
                    logManager?.WriteError($"TIMEOUT {timeoutInMs} while waiting for mutex {name}, blowing up");
                    throw new TimeoutException("Timeout waiting for exclusive access");
                }
            }
            catch (TimeoutException)
            {
                mutex.Dispose();
                throw;
            }
            catch (Exception ex)
            {
                // All other wait errors are logged and swallowed, so the returned
                // mutex may not be held.
                logManager?.WriteWarning("begin mutex exception " + ex.GetType().Name + " " + ex.Message);
            }
            
            logManager?.WriteDebug("done waiting waiting for mutex " + name);

            return mutex;
        }


        /// <summary>
        /// Release errors, such as calling from a thread that does not own the mutex, are logged as
        /// warnings instead of thrown; the mutex is not disposed here.
        /// </summary>
        public static void EndMutex(Mutex mutex, ILogManager logManager)
        {
            logManager?.WriteDebug("mutex.EndMutex");

            try
            {
                mutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                logManager?.WriteWarning("release mutex exception " + ex.GetType().Name + " " + ex.Message);
            }
        }
    }
}
