/*
 * Reads FlexApp rows from a legacy configuration file into Configuration.FlexAppUias, choosing
 * among three row layouts by the field-header line in the "scriptstart_flexapp" section. Parse
 * tries the 5.2, 5.5.1637 and 6.5 readers in that order and stops at the first whose header is
 * present. The 5.2 layout carries a logging column that is skipped, and 5.5.1637 drops that
 * column. The 6.5 layout adds mount-location and mount-path columns, which the older readers fill
 * with a drive-letter default and null. With no matching header the result is an empty list, which
 * is stored and returned.
 */
using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class FlexAppUiaReader : ModuleReaderBase
    {
        public FlexAppUiaReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration) { }

        /// <summary>
        /// The checks are nested in else branches, so at most one reader's Parse runs and an
        /// earlier match wins.
        /// </summary>
        public System.Collections.Generic.List<FlexAppUia> Parse()
        {
            System.Collections.Generic.List<FlexAppUia> flexApps = null;

            // v5.2
            var reader52 = new FlexAppUiaReader52(ConfigFileLines, Configuration);
            if (reader52.IsCorrectVersion())
            {
                flexApps = reader52.Parse();
            }
            else
            {
                // v5.5 1637 
                var readereL5516 = new FlexAppUiaReader551637(ConfigFileLines, Configuration);
                if (readereL5516.IsCorrectVersion())
                {
                    flexApps = readereL5516.Parse();
                }
                else
                {
                    // v6.5
                    var reader65 = new FlexAppUiaReader65(ConfigFileLines, Configuration);
                    if (reader65.IsCorrectVersion())
                    {
                        flexApps = reader65.Parse();
                    }
                }
            }

            // Reached with null when none of the three headers is present; substituting an empty
            // list keeps Configuration.FlexAppUias non-null after this call.
            if (flexApps == null)
            {
                flexApps = new System.Collections.Generic.List<FlexAppUia>();
            }

            Configuration.FlexAppUias = flexApps;

            return flexApps;
        }

        #region 5.2

        internal class FlexAppUiaReader52 : ModuleReaderSimpleBase<FlexAppUia>
        {
            /// <summary>
            /// Thirteen equals the field names in FieldLine52, including flexapp_logging.
            /// </summary>
            public FlexAppUiaReader52(string[] configFileLines, Configuration configuration) : base("scriptstart_flexapp", 13, configFileLines, configuration) { }

            private const string FieldLine52 = @"$scriptstart_flexapp_field = ""filter_id"", ""flexapp_storage_type"", ""flexapp_drive_letter"", ""flexapp_root_folder"", ""flexapp_playback"", ""flexapp_logging"", ""flexapp_vhd_path"", ""vhd_max_size"", ""vhd_compression"", ""vhd_type"", ""report_stats"", ""stats_tkey"", ""stats_server_url""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine52);                
            }

            /// <summary>
            /// Indices run filter 0, storage type 1, drive letter 2, root folder 3, playback 4,
            /// logging 5 (not read), VHD path 6 through VHD type 9, and report-stats 10.
            /// </summary>
            protected override FlexAppUia ArrayToObject(string[] array)
            {
                var obj = new FlexAppUia();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.StorageType = GetEnum<FlexAppStorageType>(array[++offset]);

                // The 5.2 header has no mount-location or mount-path column, so every row is set
                // to mount by drive letter with no path.
                obj.MountLocation = DiskMountLocationType.DriveLetter; // default
                obj.DriveLetter = GetEnum<DriveLetterType>(array[++offset]);
                obj.MountPath = null; // default

                obj.RootFolder = array[++offset];
                obj.Playback = GetEnum<FlexAppPlaybackType>(array[++offset]);

            // Advancing past index 5 without reading it keeps VhdPath on index 6; without this
            // line every later field would be read one column early.
            offset++; //skip logging

                obj.VhdPath = array[++offset];
                obj.VhdSizeInGb = GetInt32(array[++offset]);
                obj.EnableVhdCompression = GetBool(array[++offset]);
                obj.VhdType = GetEnum<VirtualDiskType>(array[++offset]);

                obj.ReportAnonymousStats = GetBool(array[++offset]);

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<FlexAppUia> items)
            {
                Configuration.FlexAppUias = items;
            }

        }

        #endregion

         #region 5.5.1637
        internal class FlexAppUiaReader551637 : ModuleReaderSimpleBase<FlexAppUia>
        {
            /// <summary>
            /// Twelve is the 5.2 count minus the logging column.
            /// </summary>
            public FlexAppUiaReader551637(string[] configFileLines, Configuration configuration) : base("scriptstart_flexapp", 12, configFileLines, configuration) { }

            private const string FieldLine52 = @"$scriptstart_flexapp_field = ""filter_id"", ""flexapp_storage_type"", ""flexapp_drive_letter"", ""flexapp_root_folder"", ""flexapp_playback"", ""flexapp_vhd_path"", ""vhd_max_size"", ""vhd_compression"", ""vhd_type"", ""report_stats"", ""stats_tkey"", ""stats_server_url""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine52);
            }

            /// <summary>
            /// Same field order as 5.2 but without the skip, so VhdPath is read from index 5 and
            /// report-stats from index 9.
            /// </summary>
            protected override FlexAppUia ArrayToObject(string[] array)
            {
                var obj = new FlexAppUia();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.StorageType = GetEnum<FlexAppStorageType>(array[++offset]);

                obj.MountLocation = DiskMountLocationType.DriveLetter; // default
                obj.DriveLetter = GetEnum<DriveLetterType>(array[++offset]);
                obj.MountPath = null; // default

                obj.RootFolder = array[++offset];
                obj.Playback = GetEnum<FlexAppPlaybackType>(array[++offset]);
                
                obj.VhdPath = array[++offset];
                obj.VhdSizeInGb = GetInt32(array[++offset]);
                obj.EnableVhdCompression = GetBool(array[++offset]);
                obj.VhdType = GetEnum<VirtualDiskType>(array[++offset]);

                obj.ReportAnonymousStats = GetBool(array[++offset]);

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<FlexAppUia> items)
            {
                Configuration.FlexAppUias = items;
            }
        }


        #endregion

        #region 6.5
        internal class FlexAppUiaReader65 : ModuleReaderSimpleBase<FlexAppUia>
        {
            /// <summary>
            /// Fourteen: the 5.5.1637 columns plus mount location and mount path.
            /// </summary>
            public FlexAppUiaReader65(string[] configFileLines, Configuration configuration) : base("scriptstart_flexapp", 14, configFileLines, configuration) { }

            private const string FieldLine65 = @"$scriptstart_flexapp_field = ""filter_id"", ""flexapp_storage_type"", ""flexapp_mount_location"", ""flexapp_drive_letter"", ""flexapp_mount_path"", ""flexapp_root_folder"", ""flexapp_playback"", ""flexapp_vhd_path"", ""vhd_max_size"", ""vhd_compression"", ""vhd_type"", ""report_stats"", ""stats_tkey"", ""stats_server_url""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine65);
            }

            /// <summary>
            /// Mount location, drive letter and mount path come from indices 2 to 4. That moves
            /// root folder to index 5 and report-stats to index 11.
            /// </summary>
            protected override FlexAppUia ArrayToObject(string[] array)
            {
                var obj = new FlexAppUia();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.StorageType = GetEnum<FlexAppStorageType>(array[++offset]);

                obj.MountLocation = GetEnum<DiskMountLocationType>(array[++offset]);
                obj.DriveLetter = GetEnum<DriveLetterType>(array[++offset]);
                obj.MountPath = array[++offset];

                obj.RootFolder = array[++offset];
                obj.Playback = GetEnum<FlexAppPlaybackType>(array[++offset]);
                obj.VhdPath = array[++offset];
                obj.VhdSizeInGb = GetInt32(array[++offset]);
                obj.EnableVhdCompression = GetBool(array[++offset]);
                obj.VhdType = GetEnum<VirtualDiskType>(array[++offset]);

                obj.ReportAnonymousStats = GetBool(array[++offset]);

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<FlexAppUia> items)
            {
                Configuration.FlexAppUias = items;
            }
        }

        #endregion

    }
}
