/*
 * Holds what is known about one package: remote and local paths of its parent disk, icon and XML
 * files, the child disk and mount folders, caching, isolation and JIT flags, and its package XML.
 * Instances are written as JSON by /List and read back from /File, and Json.NET serializes the
 * public fields directly. The constructor copies each argument into the field of the same name.
 */
using Newtonsoft.Json;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{ 
    public class PuncPackage
    {   
        public string ChildMountDir;
        public string BulkMountDir;
        public string ChildMountDirFile;
        public string ChildVhdFile;
        public string IcoFileLocal;
        public string IcoFileRemote; 
        public bool IsCloud;
        public bool IsLwCloud;    
        public bool IsVhdxO;
        /// <summary>
        /// Declared as the base PackageXml type; PrintManager casts it to PackageXmlV2 to read
        /// PreCacheBlocks.
        /// </summary>
        public PackageXml PackageXml;
        public string ParentDiskFileHash;
        public string ParentDiskFileLocal;
        public string ParentDiskFileRemote;
        public bool UseCacheMode;
        public bool PredictiveBlockCaching;
        public bool UseCacheAllMode;
        public bool Isolation;
        public bool IsolationPrewarm;
        public bool UseJitCalculated;
        public string UseJitCalculatedMessage;
        public bool UseJitRaw;
        public string UserTokenFile;
        public string XmlFileLocal;
        public string XmlFileRemote;
        public string AltDataFileName;
        public bool EnableCloaking;
        public bool EnableCacheThrottle;
        public int FlexAppVhdMountTimeoutMs;
        /// <summary>
        /// Not a constructor parameter, so it starts at 0 and changes only by later assignment or
        /// from JSON.
        /// </summary>
        public double ProgressPercent;
        public string DiskShadowHashKey;

        /// <summary>
        /// Excluded from JSON in both directions, so it never appears in serialized output and is
        /// null on packages deserialized from JSON.
        /// </summary>
        [JsonIgnore]
        public string ExceptionMessage;

        /// <summary>
        /// The class has no parameterless constructor, so Json.NET can deserialize through this
        /// one, matching parameters to JSON properties by name. Parameter order differs from field
        /// order and includes long runs of bool parameters, so positional callers must follow this
        /// signature exactly.
        /// </summary>
        public PuncPackage(string bulkMountDir, string childMountDir, string childMountDirFile, string childVhdFile, string icoFileLocal, string icoFileRemote, bool isCloud, bool isLwCloud, bool isVhdxO, PackageXml packageXml, string parentDiskFileHash, string parentDiskFileLocal, string parentDiskFileRemote, bool useCacheMode, bool predictiveBlockCaching, bool useJitCalculated, string useJitCalculatedMessage, bool useJitRaw, string userTokenFile, string xmlFileLocal, string xmlFileRemote, bool useCacheAllMode, bool isolation, bool isolationPrewarm, string altDataFileName, bool enableCloaking, bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, string diskShadowHashKey)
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
            IsVhdxO = isVhdxO;
            PackageXml = packageXml;
            ParentDiskFileHash = parentDiskFileHash;
            ParentDiskFileLocal = parentDiskFileLocal;
            ParentDiskFileRemote = parentDiskFileRemote;
            UseCacheMode = useCacheMode;
            PredictiveBlockCaching = predictiveBlockCaching;
            UseJitCalculated = useJitCalculated;
            UseJitCalculatedMessage = useJitCalculatedMessage;
            UseJitRaw = useJitRaw;
            UserTokenFile = userTokenFile;
            XmlFileLocal = xmlFileLocal;
            XmlFileRemote = xmlFileRemote;
            UseCacheAllMode = useCacheAllMode;
            Isolation = isolation;
            IsolationPrewarm = isolationPrewarm;
            AltDataFileName = altDataFileName;
            EnableCloaking = enableCloaking;
            EnableCacheThrottle = enableCacheThrottle;
            FlexAppVhdMountTimeoutMs = flexAppVhdMountTimeoutMs;
            DiskShadowHashKey = diskShadowHashKey;
        }
    }
}
