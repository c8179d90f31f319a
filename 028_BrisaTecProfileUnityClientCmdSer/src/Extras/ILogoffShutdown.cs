using BrisaTec.ProfileUnity.Client.Framework.Interop;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface ILogoffShutdown
    {
        void Run();
    }
}
