/*
 * Install and Uninstall pair, no arguments and no return value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    interface IBrisatecElevationService
    {
        void Install();
        void Uninstall();
    }
}
