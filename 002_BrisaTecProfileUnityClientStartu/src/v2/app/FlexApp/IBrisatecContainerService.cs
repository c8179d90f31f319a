/*
 * Install returns bool, Start takes a restart switch; Uninstall and IsInstalled.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    interface IBrisatecContainerService
    {
        bool Install();
        void Start(bool restart);
        void Uninstall();
        bool IsInstalled();
    }
}
