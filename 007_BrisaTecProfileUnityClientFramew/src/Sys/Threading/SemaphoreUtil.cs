/*
 * Runs an action while holding one slot of a named, system-wide semaphore, so at most maxCount
 * callers across processes run it at the same time.
 */
using System;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Threading
{
    public static class SemaphoreUtil
    {
        public static void SemaphoreLock(string name, int timeoutInMs, int maxCount, Logging.ILogManager logManager, System.Action action)
        {
            // If a semaphore with this name already exists, it is opened as it is and the counts
            // given here are ignored.
            var semaphore = new Semaphore(maxCount, maxCount, name); //open OR create a new system wide semaphore of this name for up to maxCount threads.
            logManager?.WriteDebug("waiting for semaphore '" + name + "'");
            // A timeout of -1 waits indefinitely.
            var ready = semaphore.WaitOne(timeoutInMs);
            if (!ready)
            {
                var message = string.Format("TIMEOUT {0} while waiting for semaphore {1}, blowing up", timeoutInMs,
                    name);
                logManager?.WriteError(message);
                throw new TimeoutException("Timeout waiting for exclusive access");
            }
            logManager?.WriteDebug("done waiting waiting for semaphore " + name + " beginning action");
            try
            {
                action();
                logManager?.WriteDebug("semaphore action complete");
            }
            finally
            {
                // This is reached only after a successful wait, so the slot is returned even when
                // the action throws.
                semaphore.Release();
            }
        }
    }
}
