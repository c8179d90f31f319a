/*
 * Install and Uninstall pair taking no arguments, returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
    interface IProuNetClientLicenseService
    {
        void Install();
        void Uninstall();
    }
}
