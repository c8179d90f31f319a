using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// One archive of registry keys: the keys that must, may and must not be saved (user hive,
    /// user classes and machine classes), the archive file and its formats.
    /// </summary>
    public class RegistryArchive
    {
        /// <summary>
        /// Three sets of three lists (required, included, excluded), each for the user hive, user
        /// classes and machine classes. They are kept by reference, not copied.
        /// </summary>
        public RegistryArchive(
            IList<string> keysRequired, IList<string> keysRequiredClasses, IList<string> keysRequiredMachineClasses,
            IList<string> keysIncluded, IList<string> keysIncludedClasses, IList<string> keysIncludedMachineClasses,
            IList<string> keysExcluded, IList<string> keysExcludedClasses, IList<string> keysExcludedMachineClasses,
            string path, string file, string fileName, string shortFileName,
            CompressionLevel compressionLevel, ArchiveFormat archiveFormat, Format regFormat,
            bool forceSave, bool forceRestore)
        {
            KeysRequired = keysRequired;
            KeysRequiredClasses = keysRequiredClasses;
            KeysRequiredMachineClasses = keysRequiredMachineClasses;
            KeysIncluded = keysIncluded;
            KeysIncludedClasses = keysIncludedClasses;
            KeysIncludedMachineClasses = keysIncludedMachineClasses;
            KeysExcluded = keysExcluded;
            KeysExcludedClasses = keysExcludedClasses;
            KeysExcludedMachineClasses = keysExcludedMachineClasses;
            Path = path;
            File = file;
            FileName = fileName;
            // Given by the caller, not derived from FileName here, so the caller keeps the two
            // names in step.
            ShortFileName = shortFileName;
            CompressionLevel = compressionLevel;
            ArchiveFormat = archiveFormat;
            RegFormat = regFormat;
            ForceSave = forceSave;
            ForceRestore = forceRestore;
        }

        public IList<string> KeysRequired { get; private set; }
        public IList<string> KeysRequiredClasses { get; private set; }
        public IList<string> KeysRequiredMachineClasses { get; private set; }
        public IList<string> KeysIncluded { get; private set; }
        public IList<string> KeysIncludedClasses { get; private set; }
        public IList<string> KeysIncludedMachineClasses { get; private set; }
        public IList<string> KeysExcluded { get; private set; }
        public IList<string> KeysExcludedClasses { get; private set; }
        public IList<string> KeysExcludedMachineClasses { get; private set; }
        public string Path { get; private set; }
        public string File { get; private set; }
        public string FileName { get; private set; }

        /// <summary>
        /// The file name without the compression extension (the registry file inside).
        /// </summary>
        public string ShortFileName { get; private set; }

        public CompressionLevel CompressionLevel { get; private set; }
        public ArchiveFormat ArchiveFormat { get; private set; }
        /// <summary>
        /// ArchiveFormat is the compressed container. RegFormat is the form of the registry file
        /// inside it.
        /// </summary>
        public Format RegFormat { get; private set; }
        public bool ForceSave { get; private set; }
        /// <summary>
        /// When true, ArchiveRegistryRestore restores even when the manifest hashes match. The
        /// global PortabilityForceRestore setting does the same for every archive.
        /// </summary>
        public bool ForceRestore { get; private set; }
    }
}
