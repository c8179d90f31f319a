/*
 * Install and Uninstall both take a WinAddRemoveProgramsData argument.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    interface IWinAddRemovePrograms
    {
        void Install(WinAddRemoveProgramsData data);
        void Uninstall(WinAddRemoveProgramsData data);
    }
}
