/*
 * Configure and Unconfigure pair, both parameterless and returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IBrisatecProcInfoService
    {
        void Configure();
        void Unconfigure();
    }
}
