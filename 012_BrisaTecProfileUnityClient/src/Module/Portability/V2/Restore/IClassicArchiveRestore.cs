/*
 * Declares restoring a ClassicArchive with the user profile's ArchiveLrts passed in. It returns
 * nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
    internal interface IClassicArchiveRestore
    {
        void Restore(ClassicArchive classicArchive, ArchiveLrts userProfileArchiveLrts);
    }
}
