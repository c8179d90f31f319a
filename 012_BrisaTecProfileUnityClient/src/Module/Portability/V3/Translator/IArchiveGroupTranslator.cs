/*
 * Declares building an ArchiveGroup from a PortabilitySetting and a Configuration, listing
 * candidate file strings, and expanding custom filesystem rules held in a Configuration.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using BrisaTec.ProfileUnity.Client.TokenTranslator;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
   interface IArchiveGroupTranslator
   {
      /// <summary>
      /// The bool selects between translating for backup and translating otherwise, for the same
      /// setting and configuration.
      /// </summary>
      ArchiveGroup Translate(PortabilitySetting portabilitySetting, Configuration configuration, bool translateForBackup);
      List<string> PossibleFiles(Configuration configuration);
      /// <summary>
      /// Fills a list the caller supplies instead of returning a new one, so the results of several
      /// groups can be gathered into one list.
      /// </summary>
      void PossibleFiles(ArchiveGroup archiveGroup, List<string> output);
      List<string> PossibleFiles(PortabilitySetting portabilitySetting);
      /// <summary>
      /// Returns nothing, so any expansion shows up only as changes to the Configuration passed in.
      /// </summary>
      void ExpandCustomFilesystemRules(Configuration configuration);
   }
}
