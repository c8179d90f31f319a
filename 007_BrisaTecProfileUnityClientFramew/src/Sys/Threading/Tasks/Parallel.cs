using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks
{
    // c# 3.5 does not contain Parallel.ForEach or Task Parallel Library
    public class Parallel
    {
        /// <summary>Parallel implementation of for each, processing the items in groups of 64.</summary>
        public static void ForEach<T>(System.Collections.Generic.IEnumerable<T> list, System.Action<T> action, bool reallyDoItParallel = true)
        {
            // Snapshotting the input isolates the loop from later changes to the source and avoids
            // enumerating it again.
            list = list.ToArray(); // prevents multiple choice iteration but more importantly this removes errors we were seeing when items are added/removed from the list during iteration
            var count = list.Count();
            if (count == 0)
            {
                // no items to run, do nothing
                // (turns out .ToList().Max() crashes)
                return;
            }
            if (!reallyDoItParallel)
            {
                // debug
                foreach (var listItem in list)
                {
                    action(listItem);
                }
                return;
            }
            // A single item runs on the caller's thread, so its exception propagates directly.
            if (count == 1)
            {
                action(list.First());
                return;
            }
            // the require WaitAll can only service 64 objects at a time: so we break the list into seperate lists to be procesed in series while things are done in parallel.
            for (var listGroup = 0; listGroup <= count / 64; listGroup++)
            {
                //for 0 to 64 use the range 0-64, for 65 to 128, use the range 64-128
                var thisPartialList = list.Skip(listGroup * 64).Take(64).ToList();
                // The events are never disposed.
                var resetEvents = new System.Threading.ManualResetEvent[thisPartialList.Count()];
                var exceptions = new Exception[thisPartialList.Count()];
                var index = 0;
                foreach (var item in thisPartialList)
                {
                    // Configure an event that will be set when this task has completed.
                    resetEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(data =>
                    {
                        var i = (int)((object[])data)[0];
                        try
                        {
                            action((T)((object[])data)[1]); // passing in index and data ensures that the closure works as intended. (Otherwise the closure will simoutaneously use the same index and data reference for all threads, the values you intend are lost.)
                        }
                        catch (Exception e)
                        {
                            exceptions[i] = e;
                        }
                        // Set after the catch, so the waiter is released even when the action
                        // throws.
                        resetEvents[i].Set();
                    }, new object[] { index, item });
                    index++;
                }
                // Wait for all of them to complete.
                foreach (var doneEvent in resetEvents)
                {
                    doneEvent.WaitOne();
                }
                // Only the first failure in a batch, by item order, is rethrown, and later batches
                // do not start; the stack trace is replaced by the rethrow.
                foreach (var exception in exceptions)
                {
                    if (exception != null)
                    {
                        throw exception;
                    }
                }
            }
        }
        /// <summary>Runs the specified actions asynchronously on dedicated threads.</summary>
        public static void RunOnThreads(params Action[] actions)
        {
            var threads = new List<Thread>();
            var exceptions = new List<Exception>();
            foreach (var action in actions)
            {
                var child = new Thread(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        lock (exceptions)
                        {
                            exceptions.Add(e);
                        }
                    }
                });
                threads.Add(child);
                child.Start();
            }
            // Wait for threads
            foreach (Thread t in threads)
            {
                t.Join();
            }
            foreach (var exception in exceptions)
            {
                throw exception;
            }
        }

        /// <summary>Runs the specified actions asynchronously on threadpool threads.</summary>
        /// <param name="actions">The actions.</param>
        public static void RunInThreadPool(params Action[] actions)
        {
            var resetEvents = new List<System.Threading.ManualResetEvent>(actions.Length);
            var exceptions = new List<Exception>();
            foreach (var action in actions)
            {
                var action1 = action;
                var resetEvent = new System.Threading.ManualResetEvent(false);
                resetEvents.Add(resetEvent);
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        action1();
                    }
                    catch (Exception e)
                    {
                        lock (exceptions)
                        {
                            exceptions.Add(e);
                        }
                    }
                    resetEvent.Set();
                });
            }
            // Wait for all of them to complete.
            foreach (var doneEvent in resetEvents)
            {
                doneEvent.WaitOne();
            }
            foreach (var exception in exceptions)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Every call with a given maxThreads contends for one machine-wide semaphore, so this
        /// limits concurrent calls of this method across processes, not threads inside one call.
        /// The first creator's maxThreads fixes the count.
        /// </summary>
        public static void RunInThreadPool(int maxThreads, params Action[] actions)
        {
            SemaphoreUtil.SemaphoreLock("ParallelRunInThreadPool", -1, maxThreads, null,
                (Action)(() => RunInThreadPool(actions)));
        }
        /// <summary>
        /// Runs an action on a new thread and waits up to the specified amount of time for it. Returns an indicator 
        /// indicating whether the call completed or not.
        /// </summary>
        /// <param name="action">The action to run.</param>
        /// <param name="timeoutInMs">The timeout in ms.</param>
        /// <param name="actionCompleted">Indicator stating if the action completed or timed-out</param>
        public static bool RunWithTimeout(System.Action action, int timeoutInMs, out bool actionCompleted)
        {
            System.Exception exception = null;
            actionCompleted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    exception = e;
                }
            });
            thread.Start();
            bool result = thread.Join(timeoutInMs);
            if (result)
            {
                if (exception != null)
                {
                    throw exception;
                }
            }
            actionCompleted = result;
            return result;
        }

        /// <summary>
        /// result is read at the join, so after a timeout it holds default(T) or a value the
        /// still-running thread may be writing.
        /// </summary>
        public static bool RunWithTimeout<T>(System.Func<T> action, int timeoutInMs, out T result)
        {
            T resultLast = default(T);
            System.Exception exception = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultLast = action();
                }
                catch (System.Exception e)
                {
                    exception = e;
                }
            });
            thread.Start();
            bool r = thread.Join(timeoutInMs);
            result = resultLast;
            if (r)
            {
                if (exception != null)
                {
                    throw exception;
                }
            }
            return r;
        }
    }
}
