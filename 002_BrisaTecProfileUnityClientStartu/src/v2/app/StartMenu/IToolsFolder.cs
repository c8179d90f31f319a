/*
 * Parameterless Install and Uninstall, both returning nothing to the caller.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
    interface IToolsFolder
    {
        void Install();
        void Uninstall();
    }
}
