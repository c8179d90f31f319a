/*
 * Parameterless Install and its matching Uninstall, neither returning a result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Profile
{
    interface IProfSvcZip
    {
        void Install();
        void Uninstall();
    }
}
