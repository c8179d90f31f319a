/*
 * Passes the call straight through to the framework's EmbeddedDllResolver.Add, so startup code can
 * reach it from this namespace.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.IoC
{
    using Framework.IoC;

    /// <summary>
    ///     Embedded Dll Resolver
    /// </summary>
    public static class EmbeddedDllResolver
    {
        public static void Add()
        {
            Framework.IoC.EmbeddedDllResolver.Add();
        }
    }
}
