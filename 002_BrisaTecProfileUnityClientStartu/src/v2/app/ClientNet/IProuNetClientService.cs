/*
 * Two void operations, Install and Uninstall, with no parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
    interface IProuNetClientService
    {
        void Install();
        void Uninstall();
    }
}
