/*
 * Converts between the package XML classes using a private Mapster configuration that is built
 * once in the static constructor. The two file versions are mapped member by member because their
 * names differ. PackageXml and PackageXmlV2 rely on Mapster's matching by name. Loading a version
 * 1 file goes V1 to V2 to PackageXml, while saving goes from PackageXml to V2 only.
 */
using Mapster;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    internal static class PackageMapper
    {
        #region private fields

        /// <summary>
        /// Kept apart from Mapster's global settings, so these rules apply only to calls made
        /// through Map.
        /// </summary>
        private static readonly TypeAdapterConfig Config;

        #endregion

        #region constructors

        static PackageMapper()
        {
            Config = new TypeAdapterConfig();
            
            // The boolean flag becomes the enum: true gives Vhd and false gives LocalDisk. The int
            // VhdFormat is cast straight to VirtualDiskType, so a number with no named member is
            // kept as that number.
            Config.NewConfig<PackageXmlV1, PackageXmlV2>()
                .Map(d => d.Id, s => s.Id)
                .Map(d => d.Uuid, s => s.Uuid)
                .Map(d => d.DisplayName, s => s.Name)
                .Map(d => d.PackageType, s => s.BasicPackageCreationMode ? PackageType.Vhd : PackageType.LocalDisk)
                .Map(d => d.History, s => s.History)
                .Map(d => d.Installers, s => s.InstallerNamesAndPaths)
                .Map(d => d.FilePath, s => s.VhdPath)
                .Map(d => d.FileName, s => s.VhdName)
                .Map(d => d.Compression, s => s.VhdCompression)
                .Map(d => d.VirtualDiskType, s => (VirtualDiskType)s.VhdFormat)
                .Map(d => d.SizeInGb, s => s.VhdSizeInGb)
                .Map(d => d.ActualSizeInBytes, s => s.SizeOfPackageInBytes)
                .Map(d => d.Icon, s => s.IconBitmapAsBytes)
                .Map(d => d.DateCreated, s => s.DateCreated)
                .Map(d => d.DateModified, s => s.DateModified)
                .Map(d => d.MountPath, s => s.TempVhdMountPath)
                .Map(d => d.IsChildMount, s => s.TempIsChildMount);

            // Only PackageType.Vhd gives true here, so any other type comes back as LocalDisk
            // after a round trip. V1's VhdVolumnId has no counterpart in this mapping and is left
            // at its default.
            Config.NewConfig<PackageXmlV2, PackageXmlV1>()
                .Map(d => d.Id, s => s.Id)
                .Map(d => d.Uuid, s => s.Uuid)
                .Map(d => d.Name, s => s.DisplayName)
                .Map(d => d.BasicPackageCreationMode, s => s.PackageType == PackageType.Vhd)
                .Map(d => d.History, s => s.History)
                .Map(d => d.InstallerNamesAndPaths, s => s.Installers)
                .Map(d => d.VhdPath, s => s.FilePath)
                .Map(d => d.VhdName, s => s.FileName)
                .Map(d => d.VhdCompression, s => s.Compression)
                .Map(d => d.VhdFormat, s => (int)s.VirtualDiskType)
                .Map(d => d.VhdSizeInGb, s => s.SizeInGb)
                .Map(d => d.SizeOfPackageInBytes, s => s.ActualSizeInBytes)
                .Map(d => d.IconBitmapAsBytes, s => s.Icon)
                .Map(d => d.DateCreated, s => s.DateCreated)
                .Map(d => d.DateModified, s => s.DateModified)
                .Map(d => d.TempVhdMountPath, s => s.MountPath)
                .Map(d => d.TempIsChildMount, s => s.IsChildMount);

            // With no explicit rules, members are copied by matching name, and every member lines
            // up because PackageXml derives from PackageXmlV2.
            Config.NewConfig<PackageXmlV2, PackageXml>();
            Config.NewConfig<PackageXml, PackageXmlV2>();

            // Compiles all registered mappings up front with fail-fast on. A bad mapping throws
            // from the static constructor, which surfaces as a TypeInitializationException the
            // first time the class is used.
            Config.Compile(true);
        }

        #endregion
        
        /// <summary>
        /// Creates a new TDestination from source using only the mappings registered above.
        /// </summary>
        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            return source.Adapt<TSource, TDestination>(Config);
        }
    }
}
