/*
 * Holds one package's resolved paths and flags, as built by PackageManager.TranslateP from a DIA
 * link entry and its FlexApp package. The folder, icon, download and cleanup methods there read
 * these values. The constructor copies each argument into the field of the same meaning.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    internal class Package
    {
        /// <summary>
        /// Bulk mount folder, FlexAppDiaTempVhdMount\&lt;ini hash&gt;\&lt;group number&gt;, where
        /// the group number changes every ten packages and after each link.
        /// </summary>
        public readonly string BulkMountDir;
        /// <summary>
        /// This is the only field without readonly. TranslateP fills it with
        /// FlexAppDiaTempVhdMount\&lt;parent hash&gt;, or with the text of ChildMountDirFile when
        /// that file exists.
        /// </summary>
        public string ChildMountDir;
        public readonly string ChildMountDirFile;
        public readonly string ChildVhdFile;
        public readonly string IcoFileLocal;
        public readonly string IcoFileRemote;
        public readonly bool IsCloud;
        public readonly bool IsLwCloud;
        public readonly PackageXml PackageXml;
        /// <summary>
        /// Hash of the resolved remote parent VHD path; it names both the child VHD folder and the
        /// default mount folder.
        /// </summary>
        public readonly string ParentVhdFileHash;
        public readonly string ParentVhdFileLocal;
        public readonly string ParentVhdFileRemote;
        public readonly bool UseCacheMode;
        public readonly bool PredictiveBlockCaching;
        /// <summary>
        /// JIT flag after CalculateJit has checked the package.xml; UseJitRaw is the unchecked flag
        /// from the link entry.
        /// </summary>
        public readonly bool UseJitCalculated;
        /// <summary>
        /// Reason text for a false UseJitCalculated; it is null when JIT is used.
        /// </summary>
        public readonly string UseJitCalculatedMessage;
        public readonly bool UseJitRaw;
        public readonly string UserTokenFile;
        public readonly string XmlFileLocal;
        public readonly string XmlFileRemote;

        public Package(string bulkMountDir,
            string childMountDir,
            string childMountDirFile,
            string childVhdFile,
            string icoFileLocal,
            string icoFileRemote,
            bool isCloud,
            bool isLwCloud,
            PackageXml packageXml,
            string parentVhdFileHash,
            string parentVhdFileLocal,
            string parentVhdFileRemote,
            bool useCacheMode,
            bool predictiveBlockCaching,
            bool useJitCalculated,
            string useJitCalculatedMessage,
            bool useJitRaw,
            string userTokenFile,
            string xmlFileLocal,
            string xmlFileRemote)
        {
            BulkMountDir = bulkMountDir;
            ChildMountDir = childMountDir;
            ChildMountDirFile = childMountDirFile;
            ChildMountDir = childMountDir;
            ChildVhdFile = childVhdFile;
            IcoFileLocal = icoFileLocal;
            IcoFileRemote = icoFileRemote;
            IsCloud = isCloud;
            IsLwCloud = isLwCloud;
            PackageXml = packageXml;
            ParentVhdFileHash = parentVhdFileHash;
            ParentVhdFileLocal = parentVhdFileLocal;
            ParentVhdFileRemote = parentVhdFileRemote;
            UseCacheMode = useCacheMode;
            PredictiveBlockCaching = predictiveBlockCaching;
            UseJitCalculated = useJitCalculated;
            UseJitCalculatedMessage = useJitCalculatedMessage;
            UseJitRaw = useJitRaw;
            UserTokenFile = userTokenFile;
            XmlFileLocal = xmlFileLocal;
            XmlFileRemote = xmlFileRemote;
        }
    }
}
