/*
 * Describes one portability setting as a single archive. It carries the archive's save location
 * and name, its Md5, flags for rules and save or restore behaviour, staging locations, and the
 * folder and registry parts with their ini counterparts. PortabilityModuleV2 creates an empty
 * instance and has the translator fill it in place. It then passes the instance to backup or
 * restore. After backup, a non-null Md5 keeps the archive in the written manifest.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class ClassicArchive
    {

        #region properties
        public string Path { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Plain settable value, not derived from Path and FileName as ArchiveLrts.File is; at
        /// logoff it is collected as a candidate file for deletion.
        /// </summary>
        public string File { get; set; }

        public string Uid { get; set; }

        public string Md5File { get; set; }

        public string RestoreMarkerFile { get; set; }

        public string Md5 { get; set; }

        public CompressionType Compression { get; set; }

        public PortabilityActionFlag Action { get; set; }

        public bool ApplyRegistryRules { get; set; }

        public bool ApplyFileSystemRules { get; set; }

        public bool SaveOnce { get; set; }

        public bool RestoreOnce { get; set; }

        public bool ApplyFilesystemRulesToLocalOnly { get; set; }

        public string StagingRootPath { get; set; }

        public string StagingPath { get; set; }

        public string StagingFile { get; set; }

        public string StagingLzoPath { get; set; }

        public List<FolderArchive> FolderArchives { get; set; }

        public FolderArchiveIni FolderArchiveIni { get; set; }

        public RegistryArchive RegistryArchive { get; set; }

        public RegistryArchiveIni RegistryArchiveIni { get; set; }
        #endregion properties
    }
}
