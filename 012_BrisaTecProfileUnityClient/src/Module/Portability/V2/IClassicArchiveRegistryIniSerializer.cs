/*
 * Declares a two-way mapping for RegistryArchiveIni objects. Deserialize builds one from a file
 * string. Serialize takes no path argument, so the caller does not choose where it writes.
 */
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Framework;


namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal interface IClassicArchiveRegistryIniSerializer
    {
        RegistryArchiveIni Deserialize(string file);
        void Serialize(RegistryArchiveIni registryArchiveIni);
    }
}
