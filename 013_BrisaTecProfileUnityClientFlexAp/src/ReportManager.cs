/*
 * Collects wall-clock timings of named steps in process-wide static state and writes them to the
 * log as a summary followed by a raw list. TimeAction finds or creates the group for a step name
 * and appends an item for the thing being timed. It then runs the delegate with the item's
 * stopwatch running and moves the group's end time forward. Clear empties the groups and restarts
 * the overall timer, and Report stops that timer before logging per-group statistics and every
 * item's duration. Without a prior Clear the overall timer never started, and the total reads
 * 0.000s.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public static class ReportManager
    {
        public const string LoadPackages = "LoadPackages";
        public const string DownloadIcos = "DownloadIcos";
        public const string CreateShadows = "CreateShadows";
        public const string CreateChildren = "CreateChildren";
        public const string MountChildren = "MountChildren";
        public const string ReplayNonJitCut = "ReplayNonJitCut";
        public const string ReplayJitCut = "ReplayJitCut";
        public const string CreateUserToken = "CreateUserToken";
        public const string GetCacheBlocks = "GetCacheBlocks";
        public const string PostAssociations = "PostAssociations";

        /// <summary>
        /// Groups keep first-use order, which is the order both report sections print in.
        /// </summary>
        readonly static List<ReportGroup> Data = new List<ReportGroup>();
        static Stopwatch Timer = new Stopwatch();

        public static void Report(ILogManager logManager)
        {
            // Stopping here freezes the total, so a second Report without Clear prints the same
            // total.
            Timer.Stop();

            logManager.WriteDebug("Summary:");
            foreach (var reportGroup in Data)
            {
                SummaryReport(reportGroup, logManager);
            }
            logManager.WriteDebug("--------------------");
            // Milliseconds are shown as seconds with three decimals; 1234 ms prints as 1.234s.
            logManager.WriteDebug($"   total       : {Timer.ElapsedMilliseconds/1000f:0.000}s");

            logManager.WriteDebug("Raw:");
            foreach (var reportGroup in Data)
            {
                RawReport(reportGroup, logManager);
            }
        }

        /// <summary>
        /// The item is added before the delegate runs. If the delegate throws, the item's stopwatch
        /// keeps running and the group's end time is not updated, but the item stays in the report.
        /// </summary>
        public static T TimeAction<T>(string group, string item, Func<T> func)
        {
            var reportGroup = GetGroup(group);
            var reportItem = new ReportItem(item);

            reportGroup.Items.Add(reportItem);
            // Start records only the first start, so a group spans from its first item's start to
            // its last item's end, including gaps; items at 0–2s and 5–6s give a group time of 6s
            // from 3s of item time.
            reportGroup.Start();

            reportItem.Stopwatch.Start();
            var result = func.Invoke();
            reportItem.Stopwatch.Stop();
            
            reportGroup.Stop();

            return result;
        }

        public static void TimeAction(string group, string item, Action action)
        {
            var reportGroup = GetGroup(group);
            var reportItem = new ReportItem(item);

            reportGroup.Items.Add(reportItem);
            reportGroup.Start();

            reportItem.Stopwatch.Start();
            action.Invoke();
            reportItem.Stopwatch.Stop();

            reportGroup.Stop();
        }

        static void SummaryReport(ReportGroup reportGroup, ILogManager logManager)
        {
            var duration = reportGroup.Time/1000f;
            var count = reportGroup.Items.Count;
            // DefaultIfEmpty(0) makes Max, Min and Average of an empty group 0 instead of
            // throwing.
            var max = reportGroup.Items.Select(x => x.Time).DefaultIfEmpty(0).Max()/1000f;
            var min = reportGroup.Items.Select(x => x.Time).DefaultIfEmpty(0).Min()/1000f;
            var average = reportGroup.Items.Select(x => x.Time).DefaultIfEmpty(0).Average()/1000f;
            var range = (reportGroup.Items.Select(x => x.Time).DefaultIfEmpty(0).Max() - reportGroup.Items.Select(x => x.Time).DefaultIfEmpty(0).Min())/1000f;
            // For items of 1s and 3s the range is 2s, the average 2s and this value 100%; when
            // every item is under 1 ms, range and average are both 0 and float division gives NaN.
            var variance = range/average*100f;

            logManager.WriteDebug($"   { reportGroup.Group }");
            logManager.WriteDebug($"      duration : {duration:0.000}s");
            // A single item's statistics would all equal its own time, so only the group duration
            // is printed.
            if(reportGroup.Items.Count <= 1)
                return;

            logManager.WriteDebug($"      count    : {count}");
            logManager.WriteDebug($"      max      : {max:0.000}s");
            logManager.WriteDebug($"      min      : {min:0.000}s");
            logManager.WriteDebug($"      average  : {average:0.000}s");
            logManager.WriteDebug($"      range    : {range:0.000}s");
            logManager.WriteDebug($"      variance : {variance:0.000}%");
        }

        static void RawReport(ReportGroup reportGroup, ILogManager logManager)
        {
            logManager.WriteDebug($"   { reportGroup.Group }");
            foreach (var item in reportGroup.Items)
            {
                var duration = item.Time/1000f;
                // ElapsedMilliseconds is whole milliseconds, so items under 1 ms print as 0.000s.
                logManager.WriteDebug($"      {duration:0.000}s   {item.Item} ");
            }
        }

        static ReportGroup GetGroup(string group)
        {
            foreach (var reportGroup in Data)
            {
                // String equality here is ordinal and case-sensitive, so names differing in case
                // form separate groups.
                if (reportGroup.Group == group)
                    return reportGroup;
            }

            var reportGroup2 = new ReportGroup(group);
            Data.Add(reportGroup2);
            return reportGroup2;
        }

        public static void Clear()
        {
            Data.Clear();
            // Reset followed by Start restarts the overall timer from zero at the moment of
            // clearing.
            Timer.Reset();
            Timer.Start();
        }

        class ReportGroup
        {
            public readonly string Group;
            public readonly List<ReportItem> Items;

            /// <summary>
            /// The default DateTime.MinValue serves as the "not started" marker checked in Start.
            /// </summary>
            public DateTime _start;
            public DateTime _end;

            public void Start()
            {
                if (_start == DateTime.MinValue)
                {
                    _start = DateTime.Now;
                }
            }
            public void Stop()
            {
                _end = DateTime.Now;
            }
            public float Time 
            {
                get 
                {
                    // Uses DateTime.Now wall-clock times. If no timed delegate in the group has
                    // completed, _end is still DateTime.MinValue and the result is negative.
                    return (float)(_end - _start).TotalMilliseconds;
                }
            }

            public ReportGroup(string group)
            {
                Group = group;
                Items = new List<ReportItem>();
            }
        }

        class ReportItem
        {
            public readonly string Item;
            public readonly Stopwatch Stopwatch;

            public float Time
            {
                // Reads the live stopwatch, so an item whose delegate threw keeps growing until it
                // is read.
                get { return Stopwatch.ElapsedMilliseconds; }
            }

            public ReportItem(string item)
            {
                Item = item;
                Stopwatch = new Stopwatch();
            }
        }
    }
}
