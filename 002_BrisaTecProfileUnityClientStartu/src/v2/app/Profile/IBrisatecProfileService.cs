/*
 * Two void operations, Install and Uninstall, with no parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Profile
{
    interface IBrisatecProfileService
    {
        void Install();
        void Uninstall();
    }
}
