/*
 * Install and Uninstall pair taking no arguments, returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IBrisatecUserAppService
    {
        void Install();
        void Uninstall();
    }
}
