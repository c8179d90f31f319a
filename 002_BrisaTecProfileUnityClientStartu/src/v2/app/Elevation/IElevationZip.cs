/*
 * Two void operations, Install and Uninstall, with no parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    interface IElevationZip
    {
        void Install();
        void Uninstall();
    }
}
