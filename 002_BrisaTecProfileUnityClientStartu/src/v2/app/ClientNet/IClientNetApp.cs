/*
 * Install and Uninstall pair, no arguments and no return value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
    interface IClientNetApp 
    {
        void Install();
        void Uninstall();
    }
}
