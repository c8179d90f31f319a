/*
 * Exposes the framework IoC EmbeddedDllResolver.Add under the service's own namespace by
 * forwarding the call unchanged.
 */
using BrisaTec.ProfileUnity.Client.Framework;

namespace BrisaTec.ProfileUnity.Client.Service.IoC
{
    public static class EmbeddedDllResolver
    {
        public static void Add()
        {
            BrisaTec.ProfileUnity.Client.Framework.IoC.EmbeddedDllResolver.Add();
        }
    }
}
