/*
 * Starts the external programs configured for one logon timing phase, letting each launcher
 * through only if it passes its filter, the schedule check and the run-frequency check. Logon
 * first asks whether any launcher both passes its filter and matches the requested timing, then
 * hands each launcher to the module error handler, which runs the per-launcher step. That step
 * repeats the filter and timing checks, starts the program either de-elevated through the trigger
 * command or directly through the command-line manager, and then writes a tracking file. When
 * called for the During phase with any After launcher present, it queues a post-flight entry so
 * the module runs again later with the same ini.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.Common;
using FrameworkCommon = BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class ApplicationLauncherModule : IApplicationLauncherModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IDateTimeNowProvider _dateTimeNowProvider;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IScheduleManager _scheduleManager;
        private readonly FrameworkCommon.ITriggerExeCommand _triggerExeCommand;

        public ApplicationLauncherModule(ILogManager logManager, IFilterModule filterModule,
            ICommandLineManager commandLineManager, IDateTimeNowProvider dateTimeNowProvider,
            IModuleErrorHandler moduleErrorHandler, IPostFlightManager postFlightManager,
            IScheduleManager scheduleManager, FrameworkCommon.ITriggerExeCommand triggerExeCommand)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _commandLineManager = commandLineManager;
            _dateTimeNowProvider = dateTimeNowProvider;
            _moduleErrorHandler = moduleErrorHandler;
            _postFlightManager = postFlightManager;
            _scheduleManager = scheduleManager;
            _triggerExeCommand = triggerExeCommand;
        }

        #region IApplicationLauncherModule

        /// <summary>
        /// Launching and post-flight queuing are independent: the After entry is queued even when
        /// no launcher ran in this During call.
        /// </summary>
        public virtual void Logon(IList<ApplicationLauncher> applicationLaunchers, AppLauncherTimingType timing,
            string ini)
        {
            if (ShouldLogonBePerformed(applicationLaunchers, timing))
                ProcessLogon(applicationLaunchers, timing);

            if (timing == AppLauncherTimingType.During)
            {
                // The check looks only at timing, not filters, so an After launcher whose filter
                // later fails still causes the post-flight entry.
                if (applicationLaunchers.Any(x => x.Timing == AppLauncherTimingType.After))
                    _postFlightManager.Add(Model.Module.ApplicationLauncher, PostFlightTiming.Early, true, ini, null);
            }
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Any stops at the first launcher that passes both tests; the filter is evaluated before
        /// the timing test, so launchers of other timings may still have their filters processed
        /// here.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<ApplicationLauncher> applicationLaunchers,
            AppLauncherTimingType timing)
        {
            return applicationLaunchers.Any(x => _filterModule.Process(x.Filter) && x.Timing == timing);
        }

        [Log(Level = MessageLevel.Info)]
        protected void ProcessLogon(IList<ApplicationLauncher> applicationLaunchers, AppLauncherTimingType timing)
        {
            // Every launcher in the list is passed on, including ones of other timings or with
            // failing filters, because the per-launcher method drops those itself.
            foreach (var launcher in applicationLaunchers)
            {
                _moduleErrorHandler.Handle(Model.Module.ApplicationLauncher,
                    () => { ProcessLogon(launcher, timing); });
            }
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(ApplicationLauncher applicationLauncher, AppLauncherTimingType timing)
        {
            // Read once so the schedule check, the frequency check and the tracking file all use
            // the same instant.
            var nowDateTime = _dateTimeNowProvider.Now;

            _logManager.WriteDebug("Filespec     : " + applicationLauncher.Filespec);
            _logManager.WriteDebug("Arguments    : " + applicationLauncher.Arguments);
            _logManager.WriteDebug(string.Format("Timing       : {0}", applicationLauncher.Timing));
            _logManager.WriteDebug(string.Format("HideProgress : {0}", applicationLauncher.HideProgress));
            _logManager.WriteDebug(string.Format("RunAsync     : {0}", applicationLauncher.RunAsync));
            _logManager.WriteDebug(string.Format("Schedule     : {0}", applicationLauncher.Schedule));
            _logManager.WriteDebug(string.Format("DayOfWeek    : {0}", applicationLauncher.DayOfWeek));
            _logManager.WriteDebug(string.Format("DayOfMonth   : {0}", applicationLauncher.DayOfMonth));
            // When SpecificDate is null the null-conditional yields null and the line logs only
            // the label.
            _logManager.WriteDebug("SpecificDate : " + applicationLauncher.SpecificDate?.ToString("MM/dd/yyyy", new CultureInfo("en-US")));
            _logManager.WriteDebug("nowDateTime  : " + nowDateTime.ToString("MM/dd/yyyy", new CultureInfo("en-US")));
            _logManager.WriteDebug(string.Format("Frequency    : {0}", applicationLauncher.Frequency));
            _logManager.WriteDebug("Uid          : " + applicationLauncher.Uid);
            _logManager.WriteDebug("TrackingPath : " + applicationLauncher.TrackingPath);
            _logManager.WriteDebug(string.Format("Deelevate    : {0}", applicationLauncher.Deelevate));

            // Re-evaluated per launcher because the outer check proved only that at least one
            // launcher passed.
            if (!_filterModule.Process(applicationLauncher.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            if (applicationLauncher.Timing != timing)
            {
                _logManager.WriteDebug(string.Format("skipping, timing != {0}", timing));
                return;
            }

            // Both results are computed before either is tested, so FrequencySaysRun is called
            // even when the schedule already says no.
            var scheduleSaysRun = _scheduleManager.ScheduleSaysRun(applicationLauncher.Schedule,
                applicationLauncher.DayOfWeek,
                applicationLauncher.DayOfMonth,
                applicationLauncher.SpecificDate,
                nowDateTime);
            var frequencySaysRun = _scheduleManager.FrequencySaysRun(applicationLauncher.Frequency,
                applicationLauncher.TrackingPath,
                applicationLauncher.Uid,
                nowDateTime);

            if (scheduleSaysRun && frequencySaysRun)
            {
                _logManager.WriteDebug("scheduleSaysRun == true, frequencySaysRun == true, running...");

                var filespec = applicationLauncher.Filespec;
                var arguments = applicationLauncher.Arguments;
                // The de-elevated path receives Filespec exactly as configured, without the
                // quoting applied below.
                if (applicationLauncher.Deelevate)
                {
                    _logManager.WriteDebug("Deelevate == true...");
                    if (applicationLauncher.RunAsync)
                        _triggerExeCommand.RunDeelevatedAsync(filespec, arguments, false);
                    else
                        _triggerExeCommand.RunDeelevated(filespec, arguments);
                }
                else
                {
                    _logManager.WriteDebug("Deelevate == false...");
                    // Wraps the path in quotes only where missing, e.g. C:\Program Files\app.exe
                    // becomes "C:\Program Files\app.exe" while an already quoted path is left
                    // unchanged.
                    if (!filespec.StartsWith("\""))
                        filespec = "\"" + filespec;
                    if (!filespec.EndsWith("\""))
                        filespec = filespec + "\"";
                    // Mono's process start keeps the quotes as part of the file name (Windows strips them).
                    if (Type.GetType("Mono.Runtime") != null)
                        filespec = filespec.Trim('"');

                    if (applicationLauncher.RunAsync)
                        _commandLineManager.RunAsync(filespec, arguments);
                    else
                        _commandLineManager.Run(filespec, arguments, ProcessPriorityClass.Normal);
                }

                // Reached only when both checks passed and after the start call has returned;
                // EveryLogon launchers write no record, while other frequencies pass the same
                // frequency, path, Uid and time that FrequencySaysRun was given.
                if (applicationLauncher.Frequency != RunTimeFrequencyType.EveryLogon)
                    _scheduleManager.WriteTrackingFile(applicationLauncher.Frequency,
                        applicationLauncher.TrackingPath,
                        applicationLauncher.Uid,
                        nowDateTime);
            }
            else
                _logManager.WriteDebug(string.Format("scheduleSaysRun == {0}, frequencySaysRun == {1}, will not run",
                    scheduleSaysRun, frequencySaysRun));
        }

        #endregion
    }
}
