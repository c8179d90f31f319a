/*
 * Declares turning a PortabilitySetting and a Configuration into a sequence of FolderArchive
 * items. A bool selects backup or non-backup translation.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
   interface IFolderArchiveTranslator
    {
        IEnumerable<FolderArchive> Translate(PortabilitySetting portabilitySetting, Configuration configuration, bool translateForBackup);
   }
}
