/*
 * Two string-to-string members, the second named as the unlogged variant of the first.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public interface IEnvironmentVariableTranslator
    {
        string Replace(string inputString);
        string ReplaceWithoutLogging(string inputString);
    }
}
