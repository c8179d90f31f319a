using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    /// <summary>
    /// The user folders of portability rules: their path and archive name, and back from a name
    /// to the folder, as the classic translator maps them.
    /// </summary>
    internal class FolderPathTranslator : IFolderPathTranslator
    {
        public string ToPath(FilesystemFolderType filesystemFolderType)
        {
            return ClassicArchiveTranslator.ToPath(filesystemFolderType);
        }

        public string ToName(FilesystemFolderType filesystemFolderType)
        {
            return ClassicArchiveTranslator.ToName(filesystemFolderType);
        }

        public FilesystemFolderType ToFolder(string folderName)
        {
            return ClassicArchiveTranslator.ToFolder(folderName);
        }
    }
}
