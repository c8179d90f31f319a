/*
 * Declares one backup call that takes a ClassicArchive and an ArchiveLrts and returns a bool
 * result.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup
{
    internal interface IClassicArchiveBackup
    {
        bool Create(ClassicArchive classicArchive, ArchiveLrts archiveLrts);
    }
}
