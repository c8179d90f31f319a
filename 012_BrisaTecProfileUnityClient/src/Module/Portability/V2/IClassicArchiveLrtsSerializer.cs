/*
 * Declares reading and writing ArchiveLrts and translating a ClassicArchive list into one;
 * Serialize takes no file argument.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal interface IClassicArchiveLrtsSerializer
    {
        ArchiveLrts Deserialize(string file);
        void Serialize(ArchiveLrts archiveLrts);
        ArchiveLrts Translate(List<ClassicArchive> classicArchives);
    }
}
