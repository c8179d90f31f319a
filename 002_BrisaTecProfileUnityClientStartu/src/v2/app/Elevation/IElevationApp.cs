/*
 * Parameterless Install and Uninstall, both returning nothing to the caller.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    interface IElevationApp 
    {
        void Install();
        void Uninstall();
    }
}
