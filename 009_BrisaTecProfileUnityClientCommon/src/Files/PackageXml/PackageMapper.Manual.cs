using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    /// <summary>
    /// These are hand-written conversions between package file formats 1 and 2 and the working
    /// PackageXml type.
    /// </summary>
    internal static class PackageMapper
    {
        /// <summary>
        /// Copies each field one by one from the format 2 type to the working type. A property
        /// added to PackageXmlV2 must also be added to both V2 mappings, or it is silently dropped.
        /// </summary>
        public static PackageXml Map(PackageXmlV2 source)
        {
            // This is a plain property copy with no checks, so null fields in the source stay
            // null.
            return new PackageXml
            {
                Id = source.Id,
                Uuid = source.Uuid,

                DisplayName = source.DisplayName,
                PackageType = source.PackageType,

                History = source.History,
                Installers = source.Installers,

                FilePath = source.FilePath,
                FileName = source.FileName,
                Compression = source.Compression,
                VirtualDiskType = source.VirtualDiskType,
                SizeInGb = source.SizeInGb,

                ActualSizeInBytes = source.ActualSizeInBytes,
                Icon = source.Icon,

                DateCreated = source.DateCreated,
                DateModified = source.DateModified,

                MountPath = source.MountPath,
                IsChildMount = source.IsChildMount,

                FlexDiskId = source.FlexDiskId,
                CapMetadataId = source.CapMetadataId,

                DependencyIdList = source.DependencyIdList,
                DependencyNameList = source.DependencyNameList,

                Links = source.Links,

                FileAssociations = source.FileAssociations,

                PreCacheBlocks = source.PreCacheBlocks,
                MemoryCacheSizeMiB = source.MemoryCacheSizeMiB,
                PrePlayBlocks = source.PrePlayBlocks,
                AltDataFileName = source.AltDataFileName
            };
        }

        /// <summary>
        /// Mirror of the mapping above, used before writing, so a file is always saved in format 2.
        /// </summary>
        public static PackageXmlV2 Map(PackageXml source)
        {
            // This mapping has no format 1 input. A package loaded from format 1 and saved again
            // goes out in format 2 without VhdVolumnId.
            return new PackageXmlV2
            {
                Id = source.Id,
                Uuid = source.Uuid,

                DisplayName = source.DisplayName,
                PackageType = source.PackageType,

                History = source.History,
                Installers = source.Installers,

                FilePath = source.FilePath,
                FileName = source.FileName,
                Compression = source.Compression,
                VirtualDiskType = source.VirtualDiskType,
                SizeInGb = source.SizeInGb,

                ActualSizeInBytes = source.ActualSizeInBytes,
                Icon = source.Icon,

                DateCreated = source.DateCreated,
                DateModified = source.DateModified,

                MountPath = source.MountPath,
                IsChildMount = source.IsChildMount,

                FlexDiskId = source.FlexDiskId,
                CapMetadataId = source.CapMetadataId,

                DependencyIdList = source.DependencyIdList,
                DependencyNameList = source.DependencyNameList,

                Links = source.Links,

                FileAssociations = source.FileAssociations,

                PreCacheBlocks = source.PreCacheBlocks,
                MemoryCacheSizeMiB = source.MemoryCacheSizeMiB,
                PrePlayBlocks = source.PrePlayBlocks,
                AltDataFileName = source.AltDataFileName
            };
        }

        /// <summary>
        /// Upgrades a format 1 package. Flex disk id, CAP metadata, dependencies, links and
        /// pre-cache blocks have no format 1 source, so they keep the defaults from the
        /// PackageXmlV2 constructor. VhdVolumnId is not carried over.
        /// </summary>
        public static PackageXmlV2 Map(PackageXmlV1 source)
        {
            return new PackageXmlV2
            {
                Id = source.Id,
                Uuid = source.Uuid,

                DisplayName = source.Name,
                PackageType = source.BasicPackageCreationMode ? PackageType.Vhd : PackageType.LocalDisk,

                History = source.History,
                Installers = source.InstallerNamesAndPaths,

                FilePath = source.VhdPath,
                FileName = source.VhdName,
                Compression = source.VhdCompression,
                VirtualDiskType = source.VhdFormat == 0 ? VirtualDiskType.Fixed : VirtualDiskType.Expandable,
                SizeInGb = source.VhdSizeInGb,

                ActualSizeInBytes = source.SizeOfPackageInBytes,
                Icon = source.IconBitmapAsBytes,

                DateCreated = source.DateCreated,
                DateModified = source.DateModified,

                MountPath = source.TempVhdMountPath,
                IsChildMount = source.TempIsChildMount
            };
        }
    }
}
