/*
 * Install and Uninstall pair, no arguments and no return value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IFlexAppZip
    {
        void Install();
        void Uninstall();
    }
}
