
/*
 * Declares a single parameterless Run entry point for the logoff shutdown action.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface ILogoffShutdown
    {
        void Run();
    }
}
