/*
 * Declares translation of a PortabilitySetting and Configuration into a ClassicArchive, plus
 * helpers that return lists of candidate file strings for a file, a Configuration or a
 * PortabilitySetting.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.TokenTranslator;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
   internal interface IClassicArchiveTranslator
   {
      /// <summary>
      /// Returns nothing, so the translation reaches the caller only through changes to the
      /// ClassicArchive it passes in.
      /// </summary>
      void Translate(PortabilitySetting fromPortabilitySetting, Configuration fromConfiguration,
         ClassicArchive toClassicArchive);

      List<string> AlternativeFiles(string file);
      List<string> PossibleFiles(Configuration configuration);
      List<string> PossibleFiles(PortabilitySetting portabilitySetting);
      /// <summary>
      /// Changes the given archive in place using one file string, such as an entry from the list
      /// AlternativeFiles returns.
      /// </summary>
      void ChangeFileData(ClassicArchive toClassicArchive, string alternativeFile);
   }
}
