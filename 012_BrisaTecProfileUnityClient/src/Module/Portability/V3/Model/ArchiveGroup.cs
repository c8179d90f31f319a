using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// The archives of one portability rule: its folder and registry archives under one save
    /// path, with the rule's switches.
    /// </summary>
    public class ArchiveGroup
    {
        public ArchiveGroup(string savePath, string uid, CompressionType compressionType, PortabilityActionFlag action,
            bool applyRegistryRules, bool applyFileSystemRules, bool saveOnce, bool restoreOnce,
            string restoreOnceTrackingPath, bool applyFileSystemRulesToLocalOnly,
            IEnumerable<FolderArchive> folderArchives, IEnumerable<RegistryArchive> registryArchives)
        {
            SavePath = savePath;
            // Always a one-item list holding SavePath. Both are set only here, so they stay in
            // step.
            Path = new List<string> { savePath };
            Uid = uid;
            CompressionType = compressionType;
            // The cast goes through int, so it is only right while PortabilityActionFlag keeps the
            // same bit values (Save 1, Restore 2). Other bits are carried over but match neither
            // name.
            Action = (PortabilityOperationType)(int)action;
            ApplyRegistryRules = applyRegistryRules;
            ApplyFileSystemRules = applyFileSystemRules;
            SaveOnce = saveOnce;
            RestoreOnce = restoreOnce;
            RestoreOnceTrackingPath = restoreOnceTrackingPath;
            ApplyFileSystemRulesToLocalOnly = applyFileSystemRulesToLocalOnly;
            // Both lists are copies, so later changes to the caller's sequences do not reach the
            // group. A null sequence throws ArgumentNullException.
            FolderArchives = new List<FolderArchive>(folderArchives);
            RegistryArchives = new List<RegistryArchive>(registryArchives);
        }

        public string SavePath { get; private set; }

        /// <summary>
        /// The save path as the manifest lookups take it (a list of paths).
        /// </summary>
        public List<string> Path { get; private set; }

        public string Uid { get; private set; }
        public CompressionType CompressionType { get; private set; }
        public PortabilityOperationType Action { get; private set; }
        public bool ApplyRegistryRules { get; private set; }
        public bool ApplyFileSystemRules { get; private set; }
        public bool SaveOnce { get; private set; }
        public bool RestoreOnce { get; private set; }
        public string RestoreOnceTrackingPath { get; private set; }
        public bool ApplyFileSystemRulesToLocalOnly { get; private set; }
        public List<FolderArchive> FolderArchives { get; private set; }
        public List<RegistryArchive> RegistryArchives { get; private set; }
    }
}
