/*
 * Parameterless Install and its matching Uninstall, neither returning a result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IFlexAppSandboxInstall
    {
        void Install();
        void Uninstall();
    }
}
