/*
 * Decides whether a scheduled item should run today, first by a calendar rule and then by how
 * often it may run, and keeps a small tracking file holding the date of the last run.
 * ScheduleSaysRun looks only at today's date. FrequencySaysRun gets the last run date from
 * ReadTrackingFile and compares it with today. WriteTrackingFile records today's date at the path
 * that TrackingFileNameAndPath builds from the tracking folder, the uid and the machine or user
 * name. The once-per-day and one-time answers change only after WriteTrackingFile has recorded a
 * run, and both sides use the en-US MM/dd/yyyy date text.
 */
using System;
using System.Globalization;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using PathUtil = BrisaTec.ProfileUnity.Client.Framework.Sys.Io.PathUtil;

namespace BrisaTec.ProfileUnity.Client.Module.Common
{
    internal class ScheduleManager : IScheduleManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;

        public ScheduleManager(ILogManager logManager, IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _computerInfo = computerInfo;
        }
        
        [Log]
        public virtual bool ScheduleSaysRun(ScheduleType schedule, ScheduleDayOfWeekType dayOfWeek, ScheduleDayOfMonthType dayOfMonth, DateTime? scheduleDateTime, DateTime nowDateTime)
        {
            // Only the date parts are used, so the time of day never affects the result; a null
            // scheduleDateTime gives a null scheduleDate.
            var scheduleDate = scheduleDateTime?.Date;
            var nowDate = nowDateTime.Date;

            _logManager.WriteDebug($"schedule     : {schedule}");
            _logManager.WriteDebug($"dayOfWeek    : {dayOfWeek}");
            _logManager.WriteDebug($"dayOfMonth   : {dayOfMonth}");
            _logManager.WriteDebug($"scheduleDate : {scheduleDate?.ToString("MM/dd/yyyy", new CultureInfo("en-US"))}");
            _logManager.WriteDebug($"nowDate      : {nowDate.ToString("MM/dd/yyyy", new CultureInfo("en-US"))}");

            bool returnValue;
            switch (schedule)
            {
                case ScheduleType.Everyday:
                    returnValue = true;
                    break;

                case ScheduleType.WeeklyOn:
                    // The two enums are compared by their numbers, so ScheduleDayOfWeekType must
                    // number the days as System.DayOfWeek does, with Sunday as 0.
                    returnValue = (int)nowDate.DayOfWeek == (int)dayOfWeek;
                    break;

                case ScheduleType.MonthlyOnDay:
                    // The date of the current month's last day; in a 30-day month its Day is 30.
                    var daysInMonth = new DateTime(nowDate.Year, nowDate.Month, DateTime.DaysInMonth(nowDate.Year, nowDate.Month));
                    // True when today's day number equals the dayOfMonth value, or when
                    // LastDayOfMonth is chosen and today is the last day; in a 28-day month with
                    // LastDayOfMonth, day 28 gives true.
                    returnValue = nowDate.Day == (int)dayOfMonth || (dayOfMonth == ScheduleDayOfMonthType.LastDayOfMonth && nowDate.Day == daysInMonth.Day);
                    break;

                case ScheduleType.SpecificDate:
                    // Compares with a nullable date, so a SpecificDate schedule without a date
                    // never runs.
                    returnValue = nowDate.Equals(scheduleDate);
                    break;

                default:
                    // An unknown schedule value throws rather than falling back to running.
                    throw new Exception($"unexpected schedule {schedule}");
            }

            _logManager.WriteDebug($"result : {returnValue}");
            return returnValue;
        }

        [Log]
        public virtual bool FrequencySaysRun(RunTimeFrequencyType frequency, string trackingPath, string uid, DateTime nowDateTime)
        {
            var nowDate = nowDateTime.Date;

            _logManager.WriteDebug($"frequency    : {frequency}");
            _logManager.WriteDebug("trackingPath : " + trackingPath);
            _logManager.WriteDebug("uid          : " + uid);
            _logManager.WriteDebug("nowDate      : " + nowDate.ToString("MM/dd/yyyy", new CultureInfo("en-US")));

            // For EveryLogon the path is null, so this yields null; the value matters only for the
            // once-per-day and one-time cases.
            DateTime? lastRunDateTime = ReadTrackingFile(frequency, trackingPath, uid);
            var lastRunDate = lastRunDateTime?.Date;
            var lastRunDateString = lastRunDate?.ToString("MM/dd/yyyy", new CultureInfo("en-US")) ?? "<null>";
            _logManager.WriteDebug("lastRunDateString : " + lastRunDateString);

            bool returnValue;
            switch (frequency)
            {
                case RunTimeFrequencyType.EveryLogon:
                    returnValue = true;
                    break;

                case RunTimeFrequencyType.UserOncePerDay:
                case RunTimeFrequencyType.ComputerOncePerDay:
                    // True when no run is recorded or the recorded date is not today; a last run
                    // on the 3rd checked on the 4th gives true, and so does a recorded date later
                    // than today.
                    returnValue = !nowDate.Equals(lastRunDate);
                    break;

                case RunTimeFrequencyType.UserOneTime:
                case RunTimeFrequencyType.ComputerOneTime:
                    // True only when no readable date is recorded, so a missing or unparsable
                    // tracking file lets a one-time item run again.
                    returnValue = lastRunDate.Equals(null);
                    break;

                default:
                    throw new Exception($"unexpected frequency {frequency}");
            }

            _logManager.WriteDebug($"result : {returnValue}");
            return returnValue;
        }

        [Log]
        public virtual DateTime? ReadTrackingFile(RunTimeFrequencyType frequency, string trackingPath, string uid)
        {

            _logManager.WriteDebug($"frequency    : {frequency}");
            _logManager.WriteDebug("trackingPath : " + trackingPath);
            _logManager.WriteDebug("uid          : " + uid);

            var file = TrackingFileNameAndPath(frequency, trackingPath, uid);
            _logManager.WriteDebug("file         : " + file);
            // A missing file, including a null path, counts as no recorded run.
            if (!System.IO.File.Exists(file)) return null;

            var data = System.IO.File.ReadAllText(file);
            _logManager.WriteDebug("data         : " + file);

            // Expects exactly the two lines that WriteTrackingFile writes; removing empty entries
            // drops the final line break, so "[Tracking]", CRLF, "Date=...", CRLF gives two lines.
            // Any other layout returns null.
            var lines = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length != 2) return null;
            if (!lines[0].Equals("[Tracking]")) return null;
            if (!lines[1].StartsWith("Date=")) return null;

            var dateText = lines[1].Replace("Date=", "");
            _logManager.WriteDebug("found date " + dateText + ", attempting parse");
            try
            {
                // The first attempt uses the same en-US culture as the writer; if it fails, the
                // code retries with the current culture and then returns null, so a bad date never
                // throws out of this method.
                var dateTime = DateTime.ParseExact(dateText, "MM/dd/yyyy", new CultureInfo("en-US"));
                return dateTime;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"error parsing date {e.GetType().Name} {e.Message}, trying again with cultue {CultureInfo.CurrentCulture}");
                try
                {
                    var dateTime = DateTime.ParseExact(dateText, "MM/dd/yyyy", CultureInfo.CurrentCulture);
                    _logManager.WriteDebug("second parse attempt succeeded");
                    return dateTime;
                }
                catch (Exception e2)
                {
                    _logManager.WriteWarning("error parsing date " + e2.GetType().Name + " " + e2.Message + ", giving up");
                }
            }
            return null;
        }

        [Log]
        public virtual void WriteTrackingFile(RunTimeFrequencyType frequency, string trackingPath, string uid, DateTime nowDateTime)
        {
            var nowDate = nowDateTime.Date;

            _logManager.WriteDebug($"frequency    : {frequency}");
            _logManager.WriteDebug("trackingPath : " + trackingPath);
            _logManager.WriteDebug("uid          : " + uid);
            _logManager.WriteDebug("nowDate      : " + nowDate.ToString("MM/dd/yyyy", new CultureInfo("en-US")));

            var file = TrackingFileNameAndPath(frequency, trackingPath, uid);
            _logManager.WriteDebug("file         : " + file);

            // Creates the uid folder the first time a file is written to it.
            var path = System.IO.Path.GetDirectoryName(file) ?? "";
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            // Stores only the date, in the en-US MM/dd/yyyy form that the first parse in
            // ReadTrackingFile expects.
            var dateTime = nowDate.ToString("MM/dd/yyyy", new CultureInfo("en-US"));

            var data = new StringBuilder();
            data.AppendLine("[Tracking]");
            data.AppendLine("Date=" + dateTime);
            var dataText = data.ToString();
            _logManager.WriteDebug("data         : " + dataText);
            // Replaces any earlier content, so the file always holds just the latest run date.
            System.IO.File.WriteAllText(file, dataText);
        }

        internal string TrackingFileNameAndPath(RunTimeFrequencyType frequency, string trackingPath, string uid)
        {
            if (string.IsNullOrEmpty(trackingPath)) return null;
            if (string.IsNullOrEmpty(uid)) return null;

            var combinedPath = System.IO.Path.Combine(trackingPath, uid);

            string fileName;
            switch (frequency)
            {
                case RunTimeFrequencyType.ComputerOncePerDay:
                case RunTimeFrequencyType.ComputerOneTime:
                    fileName = _computerInfo.EnvironmentMachineName;
                    break;

                case RunTimeFrequencyType.UserOncePerDay:
                case RunTimeFrequencyType.UserOneTime:
                    fileName = _computerInfo.EnvironmentUserName;
                    break;

                default:
                    return null;
            }

            return System.IO.Path.Combine(
                PathUtil.SanitizePath(combinedPath),
                PathUtil.SanitizeFileName(fileName)
            );
        }
    }
}
