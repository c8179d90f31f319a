/*
 * Parameterless Install and its matching Uninstall, neither returning a result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
    interface IProuNetCmdService
    {
        void Install();
        void Uninstall();
    }
}
