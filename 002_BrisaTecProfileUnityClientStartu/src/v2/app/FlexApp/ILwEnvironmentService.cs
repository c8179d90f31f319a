/*
 * Two void operations, Install and Uninstall, with no parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface ILwEnvironmentService
    {
        void Install();
        void Uninstall();
    }
}
