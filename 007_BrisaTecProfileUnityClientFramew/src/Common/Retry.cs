/*
 * Runs an action up to a given number of attempts and returns on the first success. After each
 * failure it logs the error, runs the optional undo callback, then sleeps for the given delay.
 * Once every attempt has failed, it logs a warning and rethrows the last exception, but only when
 * throwError is set.
 */
using System;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public static class Retry
    {
        public static void Action(ILogManager optionalLogManager, int maxTries, int sleepBetweenTriesInMs, bool throwError, Action action, Action undo = null)
        {
            // Holds the most recent failure. When maxTries is zero or less it stays null: the
            // action never runs and nothing is thrown.
            Exception exception = null;

            for (var i = 0; i < maxTries; i++)
                try
                {
                    if (optionalLogManager != null && i > 0)
                        optionalLogManager.WriteDebug("   attempting retry: " + i);

                    action();

                    if (optionalLogManager != null && i > 0)
                        optionalLogManager.WriteDebug("   success on retry: " + i);

                    return;
                }
                catch (Exception ex)
                {
                    exception = ex;

                    if (optionalLogManager != null)
                        optionalLogManager.WriteDebug("   error on retry: " + i + " " + exception.GetType().Name + " " + exception.Message);

                    // Undo runs after every failed attempt, including the last one. Its own
                    // exceptions are logged as warnings and swallowed, so they never stop the
                    // remaining retries.
                    if (undo != null)
                        try
                        {
                            if (optionalLogManager != null)
                                optionalLogManager.WriteDebug("   running undo");

                            undo();
                        }
                        catch (Exception ex2)
                        {
                            if (optionalLogManager != null)
                                optionalLogManager.WriteWarning("   error on undo: " + ex2.GetType().Name + " " + ex2.Message);
                        }

                    if (sleepBetweenTriesInMs > 0)
                        Thread.Sleep(sleepBetweenTriesInMs);
                }

            if (exception != null)
            {
                if (optionalLogManager != null)
                    optionalLogManager.WriteWarning("   error on last retry: " + exception.GetType().Name + " " + exception.Message);

                if (throwError)
                    throw exception;
            }
        }
    }
}
