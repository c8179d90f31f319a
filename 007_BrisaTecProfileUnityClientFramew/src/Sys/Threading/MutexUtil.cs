using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Threading
{
    public static class MutexUtil
    {
        public static void MutexLock(string name, int timeoutInMs, Logging.ILogManager logManager, System.Action action)
        {
            // Parameter values:

            // initiallyOwned: true if the calling thread should be given 
            // immediate ownership; otherwise, false.

            // mutexName: The name of the mutex. If the value of mutexName 
            // is null, the mutex is unnamed.

            // createdNew: When this method returns contains true if the local 
            // thread created the mutex; otherwise, false.

            // Create a security setting
            var allowEveryoneRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            bool createdNew;
            // Constructing with an existing name opens that mutex; the security settings only
            // apply when it is created here.
            using (var mutex = new Mutex(false, name, out createdNew, securitySettings))
            {
                var hasHandle = false;
                try
                {
                    try
                    {
                        logManager?.WriteDebug("waiting for mutex '" + name + "'");
                        // ReleaseMutex must run on the same thread that acquired it; releasing
                        // without ownership throws.
                        hasHandle = mutex.WaitOne(timeoutInMs, false);
                        if (!hasHandle)
                        {
                            var message = string.Format("TIMEOUT {0} while waiting for mutex {1}, blowing up",
                                timeoutInMs, name);
                            logManager?.WriteError(message);
                            throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // AbandonedMutexExceptions are thrown when a mutex is killed before it unlocks.  In other words, if a thread is garbage collected before it can unlock a mutex (e.g., from an unhandled exception)
                        // recover from the exception by continueing
                        hasHandle = true;
                    }
                    logManager?.WriteDebug("done waiting waiting for mutex '" + name + " 'beginning action");
                    action();
                    logManager?.WriteDebug("mutex '" + name + "' action complete");
                }
                finally
                {
                    if (hasHandle)
                    {
                        logManager?.WriteDebug("releasing mutex '" + name + "'");
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a mutex that the calling thread owns; the caller must call EndMutex on that same
        /// thread and dispose the result. On timeout or error the handle is disposed before
        /// throwing.
        /// </summary>
        public static Mutex BeginMutex(string name, int timeoutInMs, Logging.ILogManager logManager)
        {
            // Parameter values:

            // initiallyOwned: true if the calling thread should be given 
            // immediate ownership; otherwise, false.

            // mutexName: The name of the mutex. If the value of mutexName 
            // is null, the mutex is unnamed.

            // createdNew: When this method returns contains true if the local 
            // thread created the mutex; otherwise, false.

            // Create a security setting
            var allowEveryoneRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            var hasHandle = false;
            Mutex result;
            bool createdNew;
            result = new Mutex(false, name, out createdNew, securitySettings);
            try
            {
                logManager?.WriteDebug("waiting for mutex " + name);
                hasHandle = result.WaitOne(timeoutInMs, false);
            }
            catch (AbandonedMutexException e)
            {
                // AbandonedMutexExceptions are thrown when a mutex is killed before it unlocks.  In other words, if a thread is garbage collected before it can unlock a mutex (e.g., from an unhandled exception)
                // recover from the exception by continueing
                logManager?.WriteWarning("begin mutex exception " + e.GetType().Name + " " + e.Message);
                hasHandle = true;
            }
            catch (Exception)
            {
                result.Dispose();
                throw;
            }
            if (!hasHandle)
            {
                var message = string.Format("TIMEOUT {0} while waiting for mutex {1}, blowing up", timeoutInMs,
                    name);
                logManager?.WriteError(message);
                result.Dispose();
                throw new TimeoutException("Timeout waiting for exclusive access");
            }
            logManager?.WriteDebug("done waiting waiting for mutex " + name);
            return result;
        }

        /// <summary>
        /// Release failures, such as calling from a thread that does not own it, are only logged.
        /// The mutex is not disposed here.
        /// </summary>
        public static void EndMutex(Mutex mutex, Logging.ILogManager logManager)
        {
            logManager?.WriteDebug("mutex.EndMutex");
            try
            {
                mutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                logManager?.WriteWarning("release mutex exception " + e.GetType().Name + " " + e.Message);
            }
        }
    }
}
