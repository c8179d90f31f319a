/*
 * Declares reading a FolderArchiveIni from a file and serializing one, with no target file passed
 * to Serialize.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal interface IClassicArchiveFolderIniSerializer
    {
        FolderArchiveIni Deserialize(string file);
        void Serialize(FolderArchiveIni registryArchiveIni);
    }
}
