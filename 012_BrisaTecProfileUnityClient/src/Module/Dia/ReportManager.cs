/*
 * Collects elapsed-time samples in a process-wide static list of named groups and writes them to a
 * log. TimeAction runs a delegate under a Stopwatch and appends the item name and milliseconds to
 * the named group, creating the group on first use. Report prints each group's sum, adds average,
 * range and variance only when a group has two or more items, then prints a grand total and the
 * raw samples. The static constructor creates the seven known groups first, so they always print
 * in that order, even when empty. Data is a plain List with no locking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia {

    internal static class ReportManager {

        public const string LoadPackages = "LoadPackages";
        public const string DownloadIcos = "DownloadIcos";
        public const string CreateShadows = "CreateShadows";
        public const string CreateChildren = "CreateChildren";
        public const string MountChildren = "MountChildren";
        public const string Replay = "Replay";
        public const string CreateUserToken = "CreateUserToken";

        private static readonly List<ReportGroup> Data;

        static ReportManager() {
            Data = new List<ReportGroup>();
            Clear();
        }

        public static void Report(ILogManager logManager) {
            logManager.WriteDebug("Summary:");
            // Accumulated in seconds, because Sum already divides milliseconds by 1000.
            float total = 0;
            foreach (var data in Data) {
                total += SummaryReport(data, logManager);
            }
            logManager.WriteDebug("--------------------");
            logManager.WriteDebug($"   total       : {total:0.000}s");
            logManager.WriteDebug("Raw:");
            foreach (var data in Data) {
                RawReport(data, logManager);
            }
        }

        /// <summary>
        /// If func throws, the exception propagates before the Add, so no item is recorded for a
        /// failed call.
        /// </summary>
        public static T TimeAction<T>(string group, string item, Func<T> func) {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var t = func.Invoke();
            stopWatch.Stop();
            var reportGroup = GetGroup(group);
            reportGroup.Items.Add(new ReportItem(item, stopWatch.ElapsedMilliseconds));
            return t;
        }

        public static void TimeAction(string group, string item, Action action) {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            action.Invoke();
            stopWatch.Stop();
            var reportGroup = GetGroup(group);
            reportGroup.Items.Add(new ReportItem(item, stopWatch.ElapsedMilliseconds));
        }

        private static float Sum(List<ReportItem> data) {
            // DefaultIfEmpty(0) makes an empty group sum to 0 instead of failing; items of 1200
            // and 800 ms give 2.000 s.
            return data.Select(x => x.Time).DefaultIfEmpty(0).Sum() / 1000;
        }

        private static float Average(List<ReportItem> data) {
            // Without DefaultIfEmpty, Average would throw on an empty group; 1200 and 800 ms
            // average to 1.000 s.
            return data.Select(x => x.Time).DefaultIfEmpty(0).Average() / 1000;
        }

        private static float Range(List<ReportItem> data) {
            // Max minus min in seconds; 1200 and 800 ms give 0.400 s.
            return (data.Select(x => x.Time).DefaultIfEmpty(0).Max() - data.Select(x => x.Time).DefaultIfEmpty(0).Min()) / 1000;
        }

        /// <summary>
        /// Range as a percentage of the average: 0.400 / 1.000 * 100 gives 40%.
        /// </summary>
        private static float Variance(float average, float range) {
            return range / average * 100;
        }

        private static float SummaryReport(ReportGroup reportGroup, ILogManager logManager) {
            var sum = Sum(reportGroup.Items);
            var avg = Average(reportGroup.Items);
            var range = Range(reportGroup.Items);
            var variance = Variance(avg, range);
            logManager.WriteDebug("   " + reportGroup.Group);
            logManager.WriteDebug($"      sum      : {sum:0.000}s");
            // Groups with fewer than two items print only their sum.
            if (reportGroup.Items.Count < 2) {
                return sum;
            }

            logManager.WriteDebug($"      average  : {avg:0.000}s");
            logManager.WriteDebug($"      range    : {range:0.000}s");
            logManager.WriteDebug($"      variance : {variance:0.000}%");
            return sum;
        }

        private static void RawReport(ReportGroup reportGroup, ILogManager logManager) {
            logManager.WriteDebug("   " + reportGroup.Group);
            foreach (var item in reportGroup.Items) {
                // Shows each raw sample converted from milliseconds to seconds.
                logManager.WriteDebug($"      {item.Time / 1000:0.000}s   {item.Item} ");
            }
        }

        private class ReportGroup {
            public readonly List<ReportItem> Items;
            public readonly string Group;

            public ReportGroup(string group) {
                Group = group;
                Items = new List<ReportItem>();
            }
        }

        private class ReportItem {
            public readonly string Item;
            public readonly float Time;

            public ReportItem(string item, float time) {
                Item = item;
                Time = time;
            }
        }

        /// <summary>
        /// Linear search with ordinal string equality; a new group is appended, so groups keep
        /// their order of first use.
        /// </summary>
        private static ReportGroup GetGroup(string group) {
            foreach (var reportGroup in Data) {
                if (reportGroup.Group == @group) {
                    return reportGroup;
                }
            }

            var t = new ReportGroup(@group);
            Data.Add(t);
            return t;
        }

        /// <summary>
        /// Private and called only from the static constructor, so data builds up for the whole
        /// process lifetime.
        /// </summary>
        private static void Clear() {
            Data.Clear();
            GetGroup(LoadPackages);
            GetGroup(DownloadIcos);
            GetGroup(CreateShadows);
            GetGroup(CreateChildren);
            GetGroup(MountChildren);
            GetGroup(Replay);
            GetGroup(CreateUserToken);
        }
    }
}
