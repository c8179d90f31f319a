/*
 * Parameterless Install and its matching Uninstall, neither returning a result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IAddMiscToRegistry
    {
        void Install();
        void Uninstall();
    }
}
