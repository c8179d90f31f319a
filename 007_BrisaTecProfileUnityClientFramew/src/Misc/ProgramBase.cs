using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Diagnostics;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Framework.Misc
{
    /// <summary>
    /// Common entry point for console tools: it runs each startup stage in order, logs how long
    /// each took, and turns any exception into exit code 1.
    /// </summary>
    public abstract class ProgramBase
    {
        protected IKernel Kernel;

        /// <summary>
        ///     Derived type should return the name of the log file
        ///     that only exists when all configuration and logging has failed.
        ///     This is so that we can at least log something.
        /// </summary>
        protected abstract string LastChanceLogName { get; }

        /// <summary>
        ///     override this to process the passed arguments to this program.
        /// </summary>
        protected abstract void ArgsIntoSettings(string[] args);

        /// <summary>
        ///     override this to process the local config to this program.
        /// </summary>
        protected abstract void CommonConfigIntoSettings();

        /// <summary>
        ///     override this to obtain the ninject kernel, with all the implementation bound and initialise it.
        /// </summary>
        protected abstract void KernelStartup();

        /// <summary>
        ///     Logs the start of the application with all useful info.
        /// </summary>
        protected abstract void LogHeader(string[] args);

        /// <summary>
        ///     implement this to do your main work.
        /// </summary>
        protected abstract int Run(string[] args);

        public int Main(string[] args)
        {
            // wrap in try catch as we can't log ourselves
            try
            {
                // The timed lambda cannot return a value, so Run's exit code is captured into this
                // local.
                int result = default;
                DateTime start = DateTime.Now;
                // start the timer
                TimeSpan timeSpan = StopwatchTimer.TimeIt(() =>
                {
                    TimeSpan argProcessing = StopwatchTimer.TimeIt(() => ArgsIntoSettings(args));
                    TimeSpan configProcessing = StopwatchTimer.TimeIt(CommonConfigIntoSettings);
                    // The kernel is set by KernelStartup, so the log manager is only reachable
                    // after this stage; failures in the earlier stages fall through to the file
                    // log.
                    TimeSpan iocProcessing = StopwatchTimer.TimeIt(KernelStartup);
                    TimeSpan debugHeaderProcessing = StopwatchTimer.TimeIt(() => LogHeader(args));
                    TimeSpan runProcessing = StopwatchTimer.TimeIt(() => result = Run(args));
                    DateTime finish = DateTime.Now;
                    TimeSpan elapsed = finish.Subtract(start);

                    // The timing lines are written only when a kernel exists and a log manager
                    // resolves from it.
                    ILogManager logManager = Kernel?.Get<ILogManager>();
                    logManager?.WriteInfo($"start                   : {start}");
                    logManager?.WriteInfo($"finish                  : {finish}");
                    logManager?.WriteInfo($"elapsed                 : {elapsed}");
                    logManager?.WriteInfo($"  argProcessing         : {argProcessing}");
                    logManager?.WriteInfo($"  configProcessing      : {configProcessing}");
                    logManager?.WriteInfo($"  iocProcessing         : {iocProcessing}");
                    logManager?.WriteInfo($"  debugHeaderProcessing : {debugHeaderProcessing}");
                    logManager?.WriteInfo($"  runProcessing         : {runProcessing}");
                });

                Kernel?.Get<ILogManager>().WriteInfo($"  mainProcessing        : {timeSpan}");
                Kernel?.Get<ILogManager>().WriteInfo("exiting");

                return result;
            }
            catch (Exception e)
            {
                ILogManager logger = Kernel?.Get<ILogManager>();
                if (logger != null)
                {
                    logger.WriteFatal(e);
                    if (e.InnerException != null)
                    {
                        logger.WriteFatal(e.InnerException);
                    }
                }
                else
                {
                    // Used when no logger is available; if "temp" is unset the path becomes
                    // relative to the ProfileUnity folder, and the folder is created if it does
                    // not already exist.
                    string lastChanceFolder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "ProfileUnity");
                    System.IO.Directory.CreateDirectory(lastChanceFolder);
                    System.IO.File.WriteAllText(System.IO.Path.Combine(lastChanceFolder, LastChanceLogName),
                        e.ToString());
                }

                return 1;
            }
        }
    }
}
