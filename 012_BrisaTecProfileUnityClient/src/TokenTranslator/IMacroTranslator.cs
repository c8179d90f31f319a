using BrisaTec.ProfileUnity.Client.Framework.KnownFolder;
using BrisaTec.ProfileUnity.Client.Framework.Macro;
using BrisaTec.ProfileUnity.Client.Framework.ShellFolders;

namespace BrisaTec.ProfileUnity.Client.TokenTranslator
{
   public interface IMacroTranslator
   {
      /// <summary>
      /// Returns the input with its macros replaced by their values.
      /// </summary>
      string Replace(string inputString);
   }
}
