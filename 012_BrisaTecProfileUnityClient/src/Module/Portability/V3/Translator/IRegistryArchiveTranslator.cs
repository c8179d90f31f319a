/*
 * Declares two ways of turning a PortabilitySetting and a Configuration into a sequence of
 * RegistryArchive items.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
    interface IRegistryArchiveTranslator
    {
        IEnumerable<RegistryArchive> Translate(PortabilitySetting portabilitySetting, Configuration configuration, bool translateForBackup);
        /// <summary>
        /// Takes a file sub-name and a HashSet of sub-names that the caller owns. Because the
        /// caller passes the set in, the same set can be shared across several calls.
        /// </summary>
        IEnumerable<RegistryArchive> Translate(PortabilitySetting portabilitySetting, Configuration configuration, string fileSubName, HashSet<string> uniqueFileSubNames);
    }
}
