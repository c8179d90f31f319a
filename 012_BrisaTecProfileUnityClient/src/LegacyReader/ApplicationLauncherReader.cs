using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class ApplicationLauncherReader : ModuleReaderBase
    {
        public ApplicationLauncherReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration) { }

        public System.Collections.Generic.List<ApplicationLauncher> Parse()
        {
            System.Collections.Generic.List<ApplicationLauncher> apps = null;

            // latest
            var reader683 = new ApplicationLauncherReader683(ConfigFileLines, Configuration);
            if (reader683.IsCorrectVersion())
            {
                apps = reader683.Parse();
            }

            // pre 6.8.3.1
            var readerPre683 = new ApplicationLauncherReaderPre683(ConfigFileLines, Configuration);
            if (readerPre683.IsCorrectVersion())
            {
                apps = readerPre683.Parse();
            }

            // Neither header matched, so an empty list is used instead; after this call the
            // configuration never holds null for this module.
            if (apps == null)
            {
                apps = new System.Collections.Generic.List<ApplicationLauncher>();
            }

            Configuration.ApplicationLaunchers = apps;

            return apps;
        }

        #region 6.8.3

        internal class ApplicationLauncherReader683 : ModuleReaderSimpleBase<ApplicationLauncher>
        {
            /// <summary>
            /// Fourteen here equals the number of field names in FieldLine683.
            /// </summary>
            public ApplicationLauncherReader683(string[] configFileLines, Configuration configuration) : base("scriptstart_app", 14, configFileLines, configuration) { }

            private const string FieldLine683 = @"$scriptstart_app_field = ""filter_id"", ""app_filespec"", ""app_arguments"", ""app_timing"", ""app_hide"", ""app_async"", ""app_schedule"", ""app_weekly"", ""app_monthly"", ""app_date"", ""app_frequency"", ""app_uid"", ""app_tracking"", ""deelevate""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine683);
            }

            /// <summary>
            /// Maps one row's columns by position. offset starts at -1 and is pre-incremented, so
            /// the filter comes from index 0 and Deelevate from index 13, matching the header
            /// order. An array shorter than 14 items throws IndexOutOfRangeException.
            /// </summary>
            protected override ApplicationLauncher ArrayToObject(string[] array)
            {
                var obj = new ApplicationLauncher();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.Filespec = array[++offset];
                obj.Arguments = array[++offset];
                obj.Timing = GetEnum<AppLauncherTimingType>(array[++offset]);
                obj.HideProgress = GetBool(array[++offset]);
                obj.RunAsync = GetBool(array[++offset]);
                obj.Schedule = GetEnum<ScheduleType>(array[++offset]);
                obj.DayOfWeek = GetEnum<ScheduleDayOfWeekType>(array[++offset]);
                obj.DayOfMonth = GetEnum<ScheduleDayOfMonthType>(array[++offset]);
                obj.SpecificDate = GetDateTimeNullable(array[++offset]);
                obj.Frequency = GetEnum<RunTimeFrequencyType>(array[++offset]);
                obj.Uid = array[++offset];
                obj.TrackingPath = array[++offset];
                obj.Deelevate = GetBool(array[++offset]);

                return obj;
            }

            /// <summary>
            /// Replaces the whole list on the configuration rather than appending to it.
            /// </summary>
            protected override void AddToConfig(System.Collections.Generic.List<ApplicationLauncher> items)
            {
                Configuration.ApplicationLaunchers = items;
            }
        }

        #endregion

        #region 6.8.3 and below

        internal class ApplicationLauncherReaderPre683 : ModuleReaderSimpleBase<ApplicationLauncher>
        {
            private const string FieldLinePre683 = @"$scriptstart_app_field = ""filter_id"", ""app_filespec"", ""app_arguments"", ""app_timing"", ""app_hide"", ""app_async"", ""app_schedule"", ""app_weekly"", ""app_monthly"", ""app_date"", ""app_frequency"", ""app_uid"", ""app_tracking""";

            /// <summary>
            /// Thirteen matches the field names in FieldLinePre683, one fewer than the newer
            /// layout.
            /// </summary>
            public ApplicationLauncherReaderPre683(string[] configFileLines, Configuration configuration) : base("scriptstart_app", 13, configFileLines, configuration) { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLinePre683);
            }

            protected override ApplicationLauncher ArrayToObject(string[] array)
            {
                var obj = new ApplicationLauncher();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.Filespec = array[++offset];
                obj.Arguments = array[++offset];
                obj.Timing = GetEnum<AppLauncherTimingType>(array[++offset]);
                obj.HideProgress = GetBool(array[++offset]);
                obj.RunAsync = GetBool(array[++offset]);
                obj.Schedule = GetEnum<ScheduleType>(array[++offset]);
                obj.DayOfWeek = GetEnum<ScheduleDayOfWeekType>(array[++offset]);
                obj.DayOfMonth = GetEnum<ScheduleDayOfMonthType>(array[++offset]);
                obj.SpecificDate = GetDateTimeNullable(array[++offset]);
                obj.Frequency = GetEnum<RunTimeFrequencyType>(array[++offset]);
                obj.Uid = array[++offset];
                obj.TrackingPath = array[++offset];

                // new in 6.8.3.1 - but we have a reader for pre 683 so we need to set the default
                obj.Deelevate = false;

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<ApplicationLauncher> items)
            {
                Configuration.ApplicationLaunchers = items;
            }
        }

        #endregion
    }
}
