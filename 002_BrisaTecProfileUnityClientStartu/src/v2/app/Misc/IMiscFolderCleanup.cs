/*
 * Two void operations, Install and Uninstall, with no parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IMiscFolderCleanup
    {
        void Install();
        void Uninstall();
    }
}
