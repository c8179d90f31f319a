/*
 * Decides at logon whether a user profile should be marked for cleanup, by writing or removing a
 * .DeleteMe marker file in the profile folder reported by the computer-info provider. Logon first
 * checks that at least one entry passes its filter, then processes each entry under the module
 * error handler, so one failing entry does not stop the others when errors are suppressed. Each
 * entry re-checks its filter, skips users whose SID has a key under either of two HKLM paths, and
 * evaluates its schedule. It then deletes any existing marker and writes a new one only when the
 * schedule matches today.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class ProfileCleanupModule : IProfileCleanupModule
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IDateTimeNowProvider _dateTimeNowProvider;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _registryManager;

        public ProfileCleanupModule(ILogManager logManager, IFilterModule filterModule,
            IComputerInfo computerInfo,
            IDateTimeNowProvider dateTimeNowProvider, IModuleErrorHandler moduleErrorHandler,
            IRegistryManager registryManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _computerInfo = computerInfo;
            _dateTimeNowProvider = dateTimeNowProvider;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
        }

        public virtual void Logon(IList<ProfileCleanup> profileCleanups)
        {
            if (ShouldLogonBePerformed(profileCleanups))
                ProcessLogon(profileCleanups);
        }

        private bool ShouldLogonBePerformed(IEnumerable<ProfileCleanup> profileCleanups)
        {
            // Any stops at the first entry whose filter passes; an empty list means nothing is
            // processed.
            return profileCleanups.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected void ProcessLogon(IList<ProfileCleanup> profileCleanups)
        {
            _logManager.WriteInfo("ProfileCleanupModule.ProcessLogon start");

            foreach (var cleanup in profileCleanups)
                _moduleErrorHandler.Handle(Model.Module.ProfileCleanup, () => ProcessLogon(cleanup));

            _logManager.WriteInfo("ProfileCleanupModule.ProcessLogon end");
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(ProfileCleanup profileCleanup)
        {
            // Now is read once, before any check, so every schedule test for this entry uses the
            // same moment.
            var now = _dateTimeNowProvider.Now;
            if (!_filterModule.Process(profileCleanup.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            var sid = _computerInfo.Sid;
            _logManager.WriteDebug("sid : " + sid);

            // Both the native and the Wow6432Node path are checked, so the key is found whichever
            // registry view it was written through; if either exists, the entry returns early and
            // leaves any existing marker as it is.
            var keysToCheck = new[]
            {
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileDisk\\" + sid,
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Renvetor Labs\\ProfileDisk\\" +
                sid
            };

            foreach (var key in keysToCheck)
            {
                if (_registryManager.HasKey(key, RegistryView.Default))
                {
                    _logManager.WriteDebug("'" + key + "' exists, will not process");
                    return;
                }

                _logManager.WriteDebug("'" + key + "' does not exist, continuing");
            }

            bool shouldDeleteProfile;
            switch (profileCleanup.Schedule)
            {
                case ProfileCleanupScheduleType.EveryLogoff:
                    shouldDeleteProfile = true;
                    _logManager.WriteDebug("ProfileCleanupScheduleType.EveryLogoff == true");
                    break;
                case ProfileCleanupScheduleType.WeeklyOn:
                    // The cast assumes the configured day uses System.DayOfWeek numbering, where
                    // Sunday is 0.
                    shouldDeleteProfile = now.DayOfWeek == (DayOfWeek) profileCleanup.DayOfWeek;

                    _logManager.WriteDebug(string.Format("ProfileCleanupScheduleType.WeeklyOn {0} == {1}",
                        profileCleanup.DayOfWeek,
                        shouldDeleteProfile));
                    break;
                case ProfileCleanupScheduleType.MonthlyOnDay:
                    // The entry matches when today's day number equals DayOfMonth, or when
                    // LastDayOfMonth is chosen and today is the final day; in a 30-day month that
                    // is day 30, and a configured 31 never matches there.
                    var lastDayOfMonth = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));

                    shouldDeleteProfile = now.Day == (int) profileCleanup.DayOfMonth ||
                                          (profileCleanup.DayOfMonth == ScheduleDayOfMonthType.LastDayOfMonth &&
                                           now.Day == lastDayOfMonth.Day);

                    _logManager.WriteDebug(string.Format("ProfileCleanupScheduleType.MonthlyOnDay {0} == {1}",
                        profileCleanup.DayOfMonth,
                        shouldDeleteProfile));
                    break;
                default:
                    // An unknown schedule throws; inside the Handle wrapper this becomes a
                    // recorded error when suppression is on, and the marker is left untouched.
                    throw new Exception("unexpected Schedule " + profileCleanup.Schedule);
            }

            var pathToDeleteFile = Path.Combine(_computerInfo.EnvironmentUserProfile, ".DeleteMe");

            // The old marker is removed before the decision is applied, so a day that no longer
            // matches leaves no marker; with several entries, the last one that passes its filter
            // and the key check decides whether the file exists.
            if (File.Exists(pathToDeleteFile))
            {
                _logManager.WriteDebug("deleted file:" + pathToDeleteFile);
                File.Delete(pathToDeleteFile);
            }

            if (shouldDeleteProfile)
            {
                File.WriteAllText(pathToDeleteFile, "[Profile Cleanup]\r\nEnabled=True");
                _logManager.WriteDebug("Wrote .DeleteMe file =" + pathToDeleteFile);
            }
            else
            {
                _logManager.WriteDebug("Did not write .DeleteMe file =" + pathToDeleteFile);
            }
        }
    }
}
