/*
 * Install and Uninstall pair, no arguments and no return value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IChainLoader
    {
        void Install();
        void Uninstall();
    }
}
