
/*
 * Declares one Replace call that maps an input string to an output string.
 */
namespace BrisaTec.ProfileUnity.Client.TokenTranslator
{
   public interface IMacroTranslator
   {
      string Replace(string inputString);
   }
}
