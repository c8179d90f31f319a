/*
 * Ensures the staging folder exists and has the folder INI serializer write the archive's
 * FolderArchiveIni, a step ClassicArchiveBackup.Create runs right after the filesystem backup.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup {
    using System.IO;
    using Framework.Logging;

    internal class ClassicArchiveFileSystemIniBackup : IClassicArchiveFileSystemIniBackup {
        readonly IClassicArchiveFolderIniSerializer _classicArchiveFolderIniSerializer;
        readonly ILogManager _logManager;

        public ClassicArchiveFileSystemIniBackup(IClassicArchiveFolderIniSerializer classicArchiveFolderIniSerializer, ILogManager logManager) {
            _classicArchiveFolderIniSerializer = classicArchiveFolderIniSerializer;
            _logManager = logManager;
        }

        [Log]
        public virtual void Create(ClassicArchive classicArchive) {
            // Creating StagingPath here as well keeps this step from depending on the filesystem
            // backup having run first.
            if ( ! Directory.Exists(classicArchive.StagingPath) )
                Directory.CreateDirectory(classicArchive.StagingPath);
            _classicArchiveFolderIniSerializer.Serialize(classicArchive.FolderArchiveIni);
        }
    }
}
