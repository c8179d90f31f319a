/*
 * Install and Uninstall pair taking no arguments, returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IAddAppAttachToRegistry
    {
        void Install();
        void Uninstall();
    }
}
