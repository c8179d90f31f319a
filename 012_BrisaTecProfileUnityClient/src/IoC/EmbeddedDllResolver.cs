/*
 * Forwards embedded assembly resolver registration to the framework resolver.
 */
namespace BrisaTec.ProfileUnity.Client.IoC
{
    public static class EmbeddedDllResolver
    {
        public static void Add()
        {
            Framework.IoC.EmbeddedDllResolver.Add();
        }
    }
}
