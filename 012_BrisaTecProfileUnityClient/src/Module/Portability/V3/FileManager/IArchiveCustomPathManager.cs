/*
 * Declares storage of an ArchiveCustomPath for each archive, keyed by the archive file string. It
 * covers load, save and delete. CustomPathFile returns the path string associated with an archive
 * file.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    interface IArchiveCustomPathManager
    {
        ArchiveCustomPath LoadForArchive(string archiveFile);
        void SaveForArchive(string archiveFile, ArchiveCustomPath archiveCustomPath);
        void DeleteForArchive(string archiveFile);
        string CustomPathFile(string archiveFile);
    }
}
