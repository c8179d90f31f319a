using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
   /// <summary>
   /// This interface and its implementation provides a method of translating ProfileUnity's in-memory configuration settings to the configuration's of the Lou archive system.
   /// </summary>
   interface IArchiveCompressionInfoTranslator
   {
      /// <summary>
      /// All three values are returned through out parameters, so the caller needs no separate
      /// lookups.
      /// </summary>
      void Translate(Configuration configuration, out CompressionLevel compressionLevel, out ArchiveFormat archiveFormat, out string fileExtention);
      /// <summary>
      /// Returns other names the archive may be stored under, for example with a different
      /// extension.
      /// </summary>
      List<string> AlternativeFiles(string file);
   }
}
