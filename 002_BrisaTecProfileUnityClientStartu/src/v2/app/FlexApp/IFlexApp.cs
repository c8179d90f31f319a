/*
 * Install and Uninstall each receive the caller's isClientServiceInstalled bool.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IFlexApp
    {
        void Install(bool isClientServiceInstalled);
        void Uninstall(bool isClientServiceInstalled);
    }
}
