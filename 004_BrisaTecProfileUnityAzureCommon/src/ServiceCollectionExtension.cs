/*
 * Registers AzureCommon as one shared IAzureCommon; the container must also provide ILogManager
 * and ICommandLineManager to build it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddInternalServices(this IServiceCollection services)
        {
            return services.AddSingleton<IAzureCommon, AzureCommon>();
        }
    }
}
