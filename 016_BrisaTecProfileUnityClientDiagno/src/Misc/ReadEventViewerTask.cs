/*
 * Reports Error entries written to the local Application and System event logs during the last 24
 * hours, one TaskResult per log inside a single TaskGroup. ExecuteCheck walks the two log names,
 * labels each section and fills it from GetLogs. GetLogs filters, sorts and formats the entries as
 * HTML-encoded fields joined by <br /> tags. The group field is reused and cleared on each call,
 * and Utilities.TallyResults runs once both sections are added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
    public class ReadEventViewerTask : ITask
    {
        private readonly TaskGroup group;

        public ReadEventViewerTask()
        {
            TaskCategory = Category.DesktopHealth;
            group = new TaskGroup();
            Name = GetType().Name;
            group.Name = Name;
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        /// <returns>TaskGroup</returns>
        public TaskGroup ExecuteCheck()
        {
            // No try/catch surrounds GetLogs, so an exception while reading either log propagates
            // out of ExecuteCheck. The group then holds only the sections added before the
            // failure.
            group.Tasks.Clear();
            TaskResult tr = new TaskResult();
            foreach (string log in "application,system".Split(','))
            {

                tr = new TaskResult();
                string logSrc = string.Empty;
                if (log == "application")
                {
                    logSrc = "Application Event Viewer Errors";
                }
                else if (log == "system")
                {
                    logSrc = "System Event Viewer Errors";
                }
                else
                {
                    logSrc = log;
                }

                tr.Name = logSrc;
                tr.Description = "Logs - " + log;
                tr.Results = GetLogs(log);
                group.Tasks.Add(tr);
            }

            Utilities.TallyResults(group);
            return group;

        }

        private List<TaskItem> GetLogs(string log)
        {
            List<TaskItem> lstRtn = new List<TaskItem>();


            string hostname = Environment.MachineName;

            // Opens the named log on the local machine; every entry the log holds is then filtered
            // in memory.
            var eventLog = new EventLog(log, hostname);

            // Calculate the timestamp for 24 hours ago
            DateTime twentyFourHoursAgo = DateTime.Now.AddHours(-24);

            // Keep only the errors of the last 24 hours, newest first
            var filteredEntries = eventLog.Entries
                .Cast<EventLogEntry>()
                .Where(entry => entry.TimeWritten >= twentyFourHoursAgo && entry.EntryType == EventLogEntryType.Error)
                .OrderByDescending(entry => entry.TimeWritten)
                .ToList();

            string EntryType = string.Empty;
            string EventId = string.Empty;
            string TimeWritten = string.Empty;
            string MachineName = string.Empty;
            string Source = string.Empty;
            string Message = string.Empty;
            foreach (var entry in filteredEntries)
            {
                // An entry whose properties throw while being read or formatted is skipped, so the
                // result can hold fewer items than filteredEntries.
                try
                {
                    EntryType = entry.EntryType.ToString();
                    EventId = entry.InstanceId.ToString();
                    TimeWritten = entry.TimeWritten.ToString();
                    if (!string.IsNullOrEmpty(entry.MachineName))
                    {
                        MachineName = entry.MachineName;
                    }

                    if (!string.IsNullOrEmpty(entry.Source))
                    {
                        Source = entry.Source;
                    }

                    if (!string.IsNullOrEmpty(entry.Message))
                    {
                        Message = entry.Message;
                        // Characters with code 3 are removed from the message text before it is
                        // encoded.
                        Message = Message.Replace(((char)3).ToString(), "");
                    }

                    TaskItem t = new TaskItem();
                    t.Name = DiagToolResources.EntryName;

                    // Each field is HTML-encoded but the <br /> separators are not, so the value
                    // is meant to be rendered as HTML with one labelled field per line. The event
                    // id shown comes from InstanceId.
                    t.Value = "[EntryType] " + WebUtility.HtmlEncode(EntryType) + " <br />" + DiagToolResources.EventIDLabel + WebUtility.HtmlEncode(EventId) + "<br />" + DiagToolResources.TimeWrittenLabel + WebUtility.HtmlEncode(TimeWritten) + "<br />" + DiagToolResources.MachineNameLabel + WebUtility.HtmlEncode(MachineName) + "<br />" + DiagToolResources.SourceLabel + WebUtility.HtmlEncode(Source) + "<br />" + DiagToolResources.MessageLabel + WebUtility.HtmlEncode(Message);
                    lstRtn.Add(t);
                }
                catch
                {
                    continue;
                }

            }

            return lstRtn;

        }



        /// <summary>
        /// Maps a type name to EventLogEntryType case-insensitively. Any unrecognised name falls
        /// back to Error, and a null name throws at ToLower.
        /// </summary>
        private EventLogEntryType GetEntryType(string entryType)
        {
            switch (entryType.ToLower())
            {
                case "error":
                    return EventLogEntryType.Error;
                case "warning":
                    return EventLogEntryType.Warning;
                case "information":
                    return EventLogEntryType.Information;
                default:
                    return EventLogEntryType.Error;

            }
        }


    }
}
