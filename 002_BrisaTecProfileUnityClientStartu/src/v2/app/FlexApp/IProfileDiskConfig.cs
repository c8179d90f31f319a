/*
 * Configure and IsConfigured return bool; Unconfigure takes nothing, returns nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IProfileDiskConfig
    {
        bool Configure();
        void Unconfigure();
        bool IsConfigured();
    }
}
