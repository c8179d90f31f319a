/*
 * Runs an action while holding a named system mutex, so processes using the same name run it one
 * at a time. The mutex grants Synchronize and Modify to the world SID, so processes under other
 * accounts can open and wait on it. It is released in finally even when the action throws.
 */
using System;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using log4net;

namespace BrivoTra.Utility
{
    public static class MutexUtil
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void MutexLock(string name, int timeoutInMs, Action action)
        {
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow));

            // Not owned on creation; ownership comes only from the WaitOne below.
            using (var mutex = new Mutex(false, name, out bool createdNew, mutexSecurity))
            {
                bool hasHandle = false;
                try
                {
                    try
                    {
                        Logger.Debug("waiting for mutex " + name);
                        // On timeout a TimeoutException is thrown before the action runs, and
                        // nothing is released.
                        hasHandle = mutex.WaitOne(timeoutInMs, false);
                        if (!hasHandle)
                        {
                            Logger.Error(string.Format("TIMOUT {0} while waiting for mutex {1}, blowing up", timeoutInMs,
                                name));
                            throw new TimeoutException("Timeout waiting for exclusive access");
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means the earlier owner exited without releasing it;
                        // the wait still grants ownership, so it is treated as held.
                        hasHandle = true;
                    }

                    Logger.Debug("done waiting waiting for mutex " + name + " beginning action");
                    action();
                    Logger.Debug("mutex action complete");
                }
                finally
                {
                    //release the mutex
                    if (hasHandle)
                    {
                        Logger.Debug("mutex.ReleaseMutex");
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
    }
}
