/*
 * Declares a PCoIP manager with only Load and Unload lifecycle calls.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IPcoIpManager
    {
        void Load();
        void Unload();
    }
}
