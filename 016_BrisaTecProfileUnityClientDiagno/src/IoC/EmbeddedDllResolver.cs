/*
 * Forwards Add to the framework library's EmbeddedDllResolver.Add, with no logic of its own.
 */
namespace BrisaTec.ProfileUnity.Client.Diagnostic.IoC
{
    public static class EmbeddedDllResolver
    {
        public static void Add()
        {
            BrisaTec.ProfileUnity.Client.Framework.IoC.EmbeddedDllResolver.Add();
        }
    }
}
