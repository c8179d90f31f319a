/*
 * Reads virtual-disk rows from a legacy configuration file into Configuration.VirtualDisks,
 * choosing a row layout by the field-header line in the "scriptstart_virtual_disk" section. Parse
 * checks the nine-column 6.8.0 layout first and falls back to the eleven-column 6.8.4 layout only
 * when the first is absent. The newer layout appends multisession and label columns, and both
 * readers read the other nine columns the same way. When neither header is present, an empty list
 * is stored and returned.
 */
using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class VirtualDiskReader : ModuleReaderBase
    {
        public VirtualDiskReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration) { }

        /// <summary>
        /// The else branch makes the checks exclusive: once the 6.8.0 header matches, the 6.8.4
        /// reader is never constructed.
        /// </summary>
        public System.Collections.Generic.List<VirtualDisk> Parse()
        {
            System.Collections.Generic.List<VirtualDisk> flexApps = null;

            // 6.8.0
            var reader680 = new VirtualDiskReader680(ConfigFileLines, Configuration);
            if (reader680.IsCorrectVersion())
            {
                flexApps = reader680.Parse();
            }
            else
            {
                // 6.8.4
                var reader675 = new VirtualDiskReader684(ConfigFileLines, Configuration);
                if (reader675.IsCorrectVersion())
                {
                    flexApps = reader675.Parse();
                }
            }

            // Null here means neither header was found; the empty list keeps the configuration
            // from holding null.
            if (flexApps == null)
            {
                flexApps = new System.Collections.Generic.List<VirtualDisk>();
            }

            Configuration.VirtualDisks = flexApps;

            return flexApps;
        }

        #region 6.8.0

        internal class VirtualDiskReader680 : ModuleReaderSimpleBase<VirtualDisk>
        {
            /// <summary>
            /// Nine equals the field names in FieldLine680.
            /// </summary>
            public VirtualDiskReader680(string[] configFileLines, Configuration configuration) : base("scriptstart_virtual_disk", 9, configFileLines, configuration) { }

            private const string FieldLine680 = @"$scriptstart_virtual_disk_field = ""filter_id"", ""virtual_disk_mount_location"", ""virtual_disk_drive_letter"", ""virtual_disk_mount_path"", ""virtual_disk_storage_type"", ""virtual_disk_path"", ""virtual_disk_max_size"", ""virtual_disk_compression"", ""virtual_disk_type""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine680);
            }

            /// <summary>
            /// Indices: filter 0, mount location 1, drive letter 2, mount path 3, storage type 4,
            /// path 5, size in GB 6, compression 7, disk type 8. Multisession and Label are not
            /// assigned from this layout.
            /// </summary>
            protected override VirtualDisk ArrayToObject(string[] array)
            {
                var obj = new VirtualDisk();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.MountLocation = GetEnum<DiskMountLocationType>(array[++offset]);
                obj.DriveLetter = GetEnum<DriveLetterType>(array[++offset]);
                obj.MountPath = array[++offset];
                obj.StorageType = GetEnum<VirtualDiskStorageType>(array[++offset]);
                obj.Path = array[++offset];
                obj.SizeInGb = GetInt32(array[++offset]);
                obj.EnableCompression = GetBool(array[++offset]);
                obj.Type = GetEnum<VirtualDiskType>(array[++offset]);

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<VirtualDisk> items)
            {
                Configuration.VirtualDisks = items;
            }
        }

        #endregion

        #region 6.8.4
        internal class VirtualDiskReader684 : ModuleReaderSimpleBase<VirtualDisk>
        {
            /// <summary>
            /// Identical to the 6.8.0 header up to virtual_disk_type, followed by two more columns.
            /// </summary>
            private const string FieldLine685 = @"$scriptstart_virtual_disk_field = ""filter_id"", ""virtual_disk_mount_location"", ""virtual_disk_drive_letter"", ""virtual_disk_mount_path"", ""virtual_disk_storage_type"", ""virtual_disk_path"", ""virtual_disk_max_size"", ""virtual_disk_compression"", ""virtual_disk_type"", ""virtual_disk_multisession"", ""virtual_disk_label""";

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine685);
            }

            /// <summary>
            /// Eleven: the nine 6.8.0 columns plus multisession and label.
            /// </summary>
            public VirtualDiskReader684(string[] configFileLines, Configuration configuration) : base ("scriptstart_virtual_disk", 11, configFileLines, configuration) { }

            protected override VirtualDisk ArrayToObject(string[] array)
            {
                var obj = new VirtualDisk();

                var offset = -1;

                obj.Filter = GetFilter(array[++offset]);
                obj.MountLocation = GetEnum<DiskMountLocationType>(array[++offset]);
                obj.DriveLetter = GetEnum<DriveLetterType>(array[++offset]);
                obj.MountPath = array[++offset];
                obj.StorageType = GetEnum<VirtualDiskStorageType>(array[++offset]);
                obj.Path = array[++offset];
                obj.SizeInGb = GetInt32(array[++offset]);
                obj.EnableCompression = GetBool(array[++offset]);
                obj.Type = GetEnum<VirtualDiskType>(array[++offset]);
                // Indices 9 and 10 exist only in this layout. The first nine reads mirror
                // VirtualDiskReader680, so shared columns land on the same properties.
                obj.Multisession = GetBool(array[++offset]);
                obj.Label = array[++offset];                

                return obj;
            }

            protected override void AddToConfig(System.Collections.Generic.List<VirtualDisk> items)
            {
                Configuration.VirtualDisks = items;
            }
        }
        #endregion

    }
}
