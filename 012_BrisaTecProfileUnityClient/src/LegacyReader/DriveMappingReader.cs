/*
 * Reads drive-mapping records from the scriptstart_drives section of a legacy configuration and
 * stores them on the shared Configuration. Parse builds one nested reader per known field layout
 * and asks each one whether the section carries that layout's field header. A matching reader
 * turns each record's field array into a DriveMapping through ArrayToObject. The layouts differ in
 * column count and position, so each reader walks its array with a running index that must stay in
 * step with its own header. Parse always ends by assigning a non-null list to
 * Configuration.DriveMappings and returning that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Holds no parsing logic of its own; it passes the ConfigFileLines and Configuration kept by
    /// ModuleReaderBase to each nested layout reader.
    /// </summary>
    internal class DriveMappingReader : ModuleReaderBase
    {
        public DriveMappingReader(string[] configFileLines, Configuration configuration)
            : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Checks the layouts in the order 685, 65, 60, 57, Pre57 with no else branches, so every
        /// reader is constructed and checked. A later match overwrites an earlier result: if two
        /// headers matched, the one further down this sequence would be returned.
        /// </summary>
        public List<DriveMapping> Parse()
        {
            List<DriveMapping> driveMappings = null;

            DriveMappingReader685 driveMappingReader685 = new DriveMappingReader685(ConfigFileLines, Configuration);
            if (driveMappingReader685.IsCorrectVersion())
            {
                driveMappings = driveMappingReader685.Parse();
            }

            DriveMappingReader65 driveMappingReader65 = new DriveMappingReader65(ConfigFileLines, Configuration);
            if (driveMappingReader65.IsCorrectVersion())
            {
                driveMappings = driveMappingReader65.Parse();
            }

            DriveMappingReader60 driveMappingReader60 = new DriveMappingReader60(ConfigFileLines, Configuration);
            if (driveMappingReader60.IsCorrectVersion())
            {
                driveMappings = driveMappingReader60.Parse();
            }

            DriveMappingReader57 driveMappingReader57 = new DriveMappingReader57(ConfigFileLines, Configuration);
            if (driveMappingReader57.IsCorrectVersion())
            {
                driveMappings = driveMappingReader57.Parse();
            }

            DriveMappingReaderPre57 driveMappingReaderPre57 = new DriveMappingReaderPre57(ConfigFileLines, Configuration);
            if (driveMappingReaderPre57.IsCorrectVersion())
            {
                driveMappings = driveMappingReaderPre57.Parse();
            }

            // When no header matches, the variable is still null here; replacing it with an empty
            // list means neither Configuration.DriveMappings nor the return value is null.
            if (driveMappings == null)
            {
                driveMappings = new List<DriveMapping>();
            }
            // Assigned here whatever the nested readers' AddToConfig overrides may have written,
            // so the list left on Configuration is the list returned.
            Configuration.DriveMappings = driveMappings;

            return driveMappings;
        }

        /// <summary>
        /// Nine-column layout that has process_action_post_login but skips the hide flag. The
        /// section name and a count of 9 go to the base, matching the nine names in FieldLine57.
        /// </summary>
        internal class DriveMappingReader57 : ModuleReaderSimpleBase<DriveMapping>
        {
            #region Fields
            /// <summary>
            /// Header line that identifies this layout. IsCorrectVersion compares against the whole
            /// string, so names, order, spacing and quoting must all match the file exactly.
            /// </summary>
            private const string FieldLine57 =
                "$scriptstart_drives_field = \"filter_id\", " +
                "\"drive_action\", " +
                "\"process_action_post_login\", " +
                "\"disconnect_first\", " +
                "\"drive_letter\", " +
                "\"map_persistent\", " +
                "\"hide_drive\", " +
                "\"unc_path\", " +
                "\"explorer_label\"";
            #endregion

            public DriveMappingReader57(string[] configFileLines, Configuration configuration)
                : base("scriptstart_drives", 9, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine57);
            }

            /// <summary>
            /// Trace for nine fields: x starts at -1 and each ++x pre-increments, so reads hit
            /// indices 0 to 5, index 6 (hide_drive) is stepped over, and indices 7 and 8 give the
            /// UNC path and label. HideDrive is never set from this layout.
            /// </summary>
            protected override DriveMapping ArrayToObject(string[] array)
            {
                DriveMapping driveMapping = new DriveMapping();

                int x = -1;
                driveMapping.Filter = GetFilter(array[++x]);
                driveMapping.Action = GetEnum<DriveMappingActionType>(array[++x]);
                driveMapping.ProcessActionPostLogin = GetBool(array[++x]);
                driveMapping.DisconnectBeforeMapping = GetBool(array[++x]);
                // Unlike the 60, 65 and 685 layouts, the letter column passes through GetEnum into
                // DriveLetterType, and the enum's name is stored rather than the raw column text.
                driveMapping.DriveLetter = GetEnum<DriveLetterType>(array[++x]).ToString();
                driveMapping.MapPersistent = GetBool(array[++x]);
                ++x;                    // skip "hide drive" field
                driveMapping.UncPath = array[++x];
                driveMapping.ExplorerLabel = array[++x];

                return driveMapping;
            }

            /// <summary>
            /// Replaces Configuration.DriveMappings with the given list rather than appending to
            /// it; the same holds for every AddToConfig override here.
            /// </summary>
            protected override void AddToConfig(List<DriveMapping> items)
            {
                Configuration.DriveMappings = items;
            }
        }

        /// <summary>
        /// Ten-column layout whose header names hide_drive twice, at positions 4 and 7; the count
        /// of 10 passed to the base counts both copies.
        /// </summary>
        internal class DriveMappingReader60 : ModuleReaderSimpleBase<DriveMapping>
        {
            #region Fields
            private const string FieldLine60 =
                "$scriptstart_drives_field = \"filter_id\", " +
                "\"drive_action\", " +
                "\"process_action_post_login\", " +
                "\"disconnect_first\", " +
                "\"hide_drive\", " +
                "\"drive_letter\", " +
                "\"map_persistent\", " +
                "\"hide_drive\", " +
                "\"unc_path\", " +
                "\"explorer_label\"";
            #endregion

            public DriveMappingReader60(string[] configFileLines, Configuration configuration)
                : base("scriptstart_drives", 10, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine60);
            }

            /// <summary>
            /// Index 4, the first hide_drive, fills HideDrive. The second copy at index 7 is
            /// skipped by the bare ++x, so the UNC path and label come from indices 8 and 9.
            /// </summary>
            protected override DriveMapping ArrayToObject(string[] array)
            {
                DriveMapping driveMapping = new DriveMapping();

                int x = -1;
                driveMapping.Filter = GetFilter(array[++x]);
                driveMapping.Action = GetEnum<DriveMappingActionType>(array[++x]);
                driveMapping.ProcessActionPostLogin = GetBool(array[++x]);
                driveMapping.DisconnectBeforeMapping = GetBool(array[++x]);
                driveMapping.HideDrive = GetBool(array[++x]);
                // Kept as the column text, with no enum conversion, as in the 65 and 685 layouts.
                driveMapping.DriveLetter = array[++x];
                driveMapping.MapPersistent = GetBool(array[++x]);
                ++x;                    // skip "hide drive" field
                driveMapping.UncPath = array[++x];
                driveMapping.ExplorerLabel = array[++x];

                return driveMapping;
            }

            protected override void AddToConfig(List<DriveMapping> items)
            {
                Configuration.DriveMappings = items;
            }
        }

        /// <summary>
        /// Nine columns, like the 57 layout, but hide_drive sits at index 4 and is read, so no
        /// column is skipped.
        /// </summary>
        internal class DriveMappingReader65 : ModuleReaderSimpleBase<DriveMapping>
        {
            #region Fields
            private const string FieldLine65 =
                "$scriptstart_drives_field = \"filter_id\", " +
                "\"drive_action\", " +
                "\"process_action_post_login\", " +
                "\"disconnect_first\", " +
                "\"hide_drive\", " +
                "\"drive_letter\", " +
                "\"map_persistent\", " +
                "\"unc_path\", " +
                "\"explorer_label\"";
            #endregion

            public DriveMappingReader65(string[] configFileLines, Configuration configuration)
                : base("scriptstart_drives", 9, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine65);
            }

            /// <summary>
            /// Reads indices 0 to 8 one after another in header order; DriveLetter keeps the raw
            /// text and HideDrive comes from index 4.
            /// </summary>
            protected override DriveMapping ArrayToObject(string[] array)
            {
                DriveMapping driveMapping = new DriveMapping();

                int x = -1;
                driveMapping.Filter = GetFilter(array[++x]);
                driveMapping.Action = GetEnum<DriveMappingActionType>(array[++x]);
                driveMapping.ProcessActionPostLogin = GetBool(array[++x]);
                driveMapping.DisconnectBeforeMapping = GetBool(array[++x]);
                driveMapping.HideDrive = GetBool(array[++x]);
                driveMapping.DriveLetter = array[++x];
                driveMapping.MapPersistent = GetBool(array[++x]);
                driveMapping.UncPath = array[++x];
                driveMapping.ExplorerLabel = array[++x];

                return driveMapping;
            }

            protected override void AddToConfig(List<DriveMapping> items)
            {
                Configuration.DriveMappings = items;
            }
        }

        /// <summary>
        /// Extends the 65 layout with username and password columns for 11 fields in all; its
        /// header constant lists those eleven names.
        /// </summary>
        internal class DriveMappingReader685 : ModuleReaderSimpleBase<DriveMapping>
        {
            #region Fields
            private const string FieldLine65 =
                "$scriptstart_drives_field = \"filter_id\", " +
                "\"drive_action\", " +
                "\"process_action_post_login\", " +
                "\"disconnect_first\", " +
                "\"hide_drive\", " +
                "\"drive_letter\", " +
                "\"map_persistent\", " +
                "\"unc_path\", " +
                "\"explorer_label\", " +
                "\"username\", " +
                "\"password\"";
            #endregion

            public DriveMappingReader685(string[] configFileLines, Configuration configuration)
                : base("scriptstart_drives", 11, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine65);
            }

            /// <summary>
            /// Indices 0 to 8 follow the 65 layout exactly. Index 9 then gives DriveUsername and
            /// index 10 gives DrivePassword, both taken as column text.
            /// </summary>
            protected override DriveMapping ArrayToObject(string[] array)
            {
                DriveMapping driveMapping = new DriveMapping();

                int x = -1;
                driveMapping.Filter = GetFilter(array[++x]);
                driveMapping.Action = GetEnum<DriveMappingActionType>(array[++x]);
                driveMapping.ProcessActionPostLogin = GetBool(array[++x]);
                driveMapping.DisconnectBeforeMapping = GetBool(array[++x]);
                driveMapping.HideDrive = GetBool(array[++x]);
                driveMapping.DriveLetter = array[++x];
                driveMapping.MapPersistent = GetBool(array[++x]);
                driveMapping.UncPath = array[++x];
                driveMapping.ExplorerLabel = array[++x];
                driveMapping.DriveUsername = array[++x];
                driveMapping.DrivePassword = array[++x];

                return driveMapping;
            }

            protected override void AddToConfig(List<DriveMapping> items)
            {
                Configuration.DriveMappings = items;
            }
        }

        /// <summary>
        /// Eight-column layout with no process_action_post_login column, so the count passed to the
        /// base is 8.
        /// </summary>
        internal class DriveMappingReaderPre57 : ModuleReaderSimpleBase<DriveMapping>
        {
            #region Fields
            /// <summary>
            /// Written as one literal; the eight names must appear in exactly this order and
            /// spacing for IsCorrectVersion to match.
            /// </summary>
            private const string FieldLinePre57 = "$scriptstart_drives_field = \"filter_id\", \"drive_action\", \"disconnect_first\", \"drive_letter\", \"map_persistent\", \"hide_drive\", \"unc_path\", \"explorer_label\"";
            #endregion

            public DriveMappingReaderPre57(string[] configFileLines, Configuration configuration)
                : base("scriptstart_drives", 8, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLinePre57);
            }

            /// <summary>
            /// Trace: 0 filter, 1 action, 2 disconnect flag, 3 drive letter through
            /// DriveLetterType, 4 persistent flag, 5 hide_drive skipped, 6 UNC path, 7 label.
            /// </summary>
            protected override DriveMapping ArrayToObject(string[] array)
            {
                DriveMapping driveMapping = new DriveMapping();

                int x = -1;
                driveMapping.Filter = GetFilter(array[++x]);
                driveMapping.Action = GetEnum<DriveMappingActionType>(array[++x]);
                // This layout has no column for the flag, so it is fixed to false and x is not
                // advanced.
                driveMapping.ProcessActionPostLogin = false;
                driveMapping.DisconnectBeforeMapping = GetBool(array[++x]);
                driveMapping.DriveLetter = GetEnum<DriveLetterType>(array[++x]).ToString();
                driveMapping.MapPersistent = GetBool(array[++x]);
                ++x;                    // skip "hide drive" field
                driveMapping.UncPath = array[++x];
                driveMapping.ExplorerLabel = array[++x];

                return driveMapping;
            }

            protected override void AddToConfig(List<DriveMapping> items)
            {
                Configuration.DriveMappings = items;
            }
        }
    }
}
